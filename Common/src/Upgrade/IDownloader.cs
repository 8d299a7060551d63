using System;

namespace Common.Upgrade
{
    /// <summary>
    /// 定义了一个下载器。
    /// </summary>
    public interface IDownloader
    {
        /// <summary>
        /// 开始下载。
        /// </summary>
        void Start();

        /// <summary>
        /// 暂停下载。
        /// </summary>
        void Pause();

        /// <summary>
        /// 继续下载。
        /// </summary>
        void Continue();

        /// <summary>
        /// 停止下载。
        /// </summary>
        void Stop();

        /// <summary>
        /// 验证已下载文件的有效性。
        /// </summary>
        /// <returns><b>true</b> 表示已验证通过，<b>false</b>表示未通过。</returns>
        bool Verify();

        /// <summary>
        /// 下载器的下载进度。
        /// </summary>
        float Progress { get; }

        /// <summary>
        /// 设置下载器要下载的信息。
        /// </summary>
        /// <param name="savePath">要下载的文件的本地保存路径。</param>
        /// <param name="version">要下载的版本的信息。</param>
        void SetDownloadInfo(string savePath, VersionInformation version);
    }
}
