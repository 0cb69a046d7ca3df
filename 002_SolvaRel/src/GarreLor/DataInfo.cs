/*
 * Describes the result for one resource: its id, where it was stored locally, and an error message
 * and code.
 */
namespace GarreLor
{
    /// <summary>
    /// 下载返回数据信息
    /// </summary>
    public class DataInfo
    {
        /// <summary>
        /// Both constructors start ErrorCode at NONE, so a failure has to set it explicitly.
        /// </summary>
        public DataInfo()
        {
            ErrorCode = ResFactoryErrorCode.NONE;
        }

        public DataInfo(string resourceID, string localPath, string errMsg)
        {
            this.ResourceID = resourceID;
            this.LocalPath = localPath;
            this.ErrorMsg = errMsg;
            ErrorCode = ResFactoryErrorCode.NONE;
        }
        /// <summary>
        /// 资源ID
        /// </summary>
        public string ResourceID { get; set; }
        /// <summary>
        /// 本地路径
        /// </summary>
        public string LocalPath { get; set; }

        /// <summary>
        /// 错误信息
        /// </summary>
        public string ErrorMsg { get; set; }
        /// <summary>
        /// 错误码
        /// </summary>
        public ResFactoryErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Internal id that the public constructors leave unset.
        /// </summary>
        internal string Id { get; set; }

    }
}
