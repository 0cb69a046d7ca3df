using System.Collections.Generic;
using SolvaRel.Vfs.Zip.Entry;

namespace SolvaRel.Vfs.Zip
{
    /// <summary>
    /// One packed archive that holds many small files as entries.
    /// </summary>
    public interface IXZip
    {
        /// <summary>
        /// 文件包名字
        /// </summary>
        string Name { get; }

        /// <summary>
        /// zip 文件 长度
        /// </summary>
        long Length { get; }

        /// <summary>
        /// 所有的ZIP条目
        /// </summary>
        IEnumerable<IXZipEntry> Entries { get; }

        /// <summary>
        /// 初始化ZIP对象
        /// </summary>
        /// <returns>当前Zip文件是否存在</returns>
        bool Initialize();

        /// <summary>
        /// Entry names are paths relative to the archive.
        /// </summary>
        IXZipEntry CreateEntry(string entryName);
        void DeleteEntry(string entryName);
        void MoveEntry(string entryName, string newEntryName);
        /// <summary>
        /// Looks up an entry by its relative path.
        /// </summary>
        IXZipEntry FindEntry(string entryName);

        /// <summary>
        /// 当合并文件移动存储文件的位置会影响后续查找文件位置，
        /// 这时必须清理缓存重新构建
        /// </summary>
        void Flush();

        /// <summary>
        /// Releases the archive's underlying file.
        /// </summary>
        void Close();
    }
}
