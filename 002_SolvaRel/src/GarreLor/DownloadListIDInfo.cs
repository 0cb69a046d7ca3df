using System.Collections.Generic;

namespace GarreLor
{
    /// <summary>
    /// 资源ID请求信息
    /// </summary>
    public class DownloadListIDInfo
    {
        /// <summary>
        /// 信息内容
        /// </summary>
        internal List<DownloadModel> ListID = new List<DownloadModel>();
        /// <summary>
        /// 是否请求成功
        /// </summary>
        public bool isSuccess { get; set; }
    }

}
