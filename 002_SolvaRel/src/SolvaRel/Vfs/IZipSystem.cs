/*
 * A virtual file system over zip packs. Paths are listed, tested, created, opened as streams,
 * deleted and moved inside the archive instead of on disk.
 */
using System.Collections.Generic;
using System.IO;
using SolvaRel.Vfs.Zip;
using SolvaRel.Vfs.Zip.Entry;

namespace SolvaRel.Vfs
{
   /// <summary>
   /// 虚文件系统
   /// </summary>
   public interface IZipSystem
   {
       IEnumerable<string> GetFiles(string path);

       bool Exists(string path);
       
       
       /// <summary>
       /// 创建文件流（此文件流并没有数据）
       /// </summary>
       Stream CreateFileInZip(string path);

       /// <summary>
       /// 打开的文件流只处理文件内部的数据
       /// 读写进入时会重新生成
       /// </summary>
       Stream OpenFile(string path, FileAccess access = FileAccess.Read);

       void DeleteFileFromZip(string path);
       
       void MoveFile(string path, string newPath);
   }
}
