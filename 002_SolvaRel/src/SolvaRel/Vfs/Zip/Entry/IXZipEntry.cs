using System.IO;

namespace SolvaRel.Vfs.Zip.Entry
{
    /// <summary>
    /// One file stored inside an IXZip archive.
    /// </summary>
    public interface IXZipEntry
    {
        /// <summary>
        /// 文件名字(文件路径)
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 文件长度
        /// </summary>
        long Length { get; }

        /// <summary>
        /// 打开文件流
        /// </summary>
        Stream Open();
    }
}
