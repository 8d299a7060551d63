namespace Common.Upgrade
{
    /// <summary>
    /// 定义了一个用来获取新版本的服务接口。
    /// </summary>
    public interface IVersionChecker
    {
        /// <summary>
        /// 检查新版本。
        /// </summary>
        /// <param name="id">客户端ID。</param>
        /// <param name="version">版本信息。如果服务器上没有新版本，则此参数为 <b>null</b> 。</param>
        /// <returns>存在新版本则为 <b>true</b> ，否则为 <b>false</b> 。</returns>
        bool GetNewVersionInfo(int id, out VersionInformation version);
    }
}
