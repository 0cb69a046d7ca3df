/*
 * Reports download sizes: a total in bytes with an error text, plus one SingleModelSize entry per
 * resource.
 */
using System.Collections.Generic;

namespace GarreLor
{
    /// <summary>
    /// 文件大小
    /// </summary>
    public class FilesByteSize
    {
        /// <summary>
        /// The list reference is stored as passed, so later changes by the caller show through
        /// listModels.
        /// </summary>
        public FilesByteSize(double totalBytesSize, string error, List<SingleModelSize> models)
        {
            TotalBytesSize = totalBytesSize;
            ErrorMsg = error;
            listModels = models;
        }

        public List<SingleModelSize> listModels { get; set; }

        public string ErrorMsg { get; set; }

        public double TotalBytesSize { get; set; }
    }

    /// <summary>
    /// 单个模型文件大小
    /// </summary>
    public class SingleModelSize
    {
        /// <summary>
        /// Size and error for a single resource id; the error text is stored as given.
        /// </summary>
        public SingleModelSize(string resourceID, double bytes, string error)
        {
            ResourceID = resourceID;
            Bytes = bytes;
            Error = error;
        }

        public double Bytes { get; set; }

        public string ResourceID { get; set; }

        public string Error { get; set; }
    }
}
