/*
 * Pairs a loaded object of any type with its load status.
 */
namespace GarreLor
{
    internal class LoadObject
    {
        /// <summary>
        /// 加载工作状态类型
        /// </summary>
        public object LoadObj;
        public LoadStatus LoadStatus;
    }
}
