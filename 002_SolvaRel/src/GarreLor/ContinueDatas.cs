/*
 * Holds a batch of DataInfo results plus one error text for the batch; the list starts empty.
 */
using System.Collections.Generic;

namespace GarreLor
{
    public class ContinueDatas
    {
        public List<DataInfo> DataInfos = new List<DataInfo>();

        /// <summary>
        /// 错误描述
        /// </summary>
        public string Error { get; set; }
    }
}
