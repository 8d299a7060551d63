namespace Common.Upgrade
{
    /// <summary>
    /// 升级方案的用户界面实现接口。
    /// </summary>
    public interface IUpdateUIHelper
    {
        /// <summary>
        /// 设置用户界面的版本信息。
        /// </summary>
        /// <param name="version">版本信息。</param>
        void SetVersionInfo(VersionInformation version);

        /// <summary>
        /// 开始下载。
        /// </summary>
        void StartDownload();

        /// <summary>
        /// 完成下载。
        /// </summary>
        void Finish();
    }
}
