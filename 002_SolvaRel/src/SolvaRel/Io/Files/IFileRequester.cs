using SolvaRel.Service;

namespace SolvaRel.Io.Files
{
    /// <summary>
    /// 文件请求者
    /// </summary>
    public interface IFileRequester
    {
        /// <summary>
        /// 设置下载线程池最大数量
        /// </summary>
        void SetDownloadThreadMax(int value);

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="request">资源请求</param>
        /// <returns>下载信息</returns>
        IDownload RequestAsync(ResourceRequest request);
    }
}
