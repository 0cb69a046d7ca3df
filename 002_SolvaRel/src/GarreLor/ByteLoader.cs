/*
 * Tags ResLoader's byte loading as Buffer; the result is the raw file bytes.
 */
namespace GarreLor
{
    /// <summary>
    /// 二进制 资源类型加载器
    /// </summary>
    internal class ByteLoader : ResLoader
    {
        public override LoaderResType GetResType()
        {
            return LoaderResType.Buffer;
        }
    }
}
