using System.Collections.Generic;
using SolvaRel.Vfs.Zip;

namespace SolvaRel.Vfs.Pack
{
    /// <summary>
    /// Zip包管理器
    /// </summary>
    public interface IPackManager
    {
        /// <summary>
        /// 初始化文件包管理器
        /// </summary>
        void Initialize(PackConfig packConfig);

        /// <summary>
        /// 小文件获取Zip对象
        /// 大文件获取单一压缩包对象
        /// </summary>
        /// <param name="fileSize">文件大小 字节</param>
        IXZip GetZip(long fileSize);

        /// <summary>
        /// 查询文件Zip对象
        /// </summary>
        /// <param name="packedFilePath">本地相对路径
        /// 请不要传绝对路径
        /// </param>
        /// <returns>Zip对象</returns>
        IXZip FindZip(string packedFilePath);

        /// <summary>
        /// 关闭合并包系统(档案系统)
        /// </summary>
        void Close();

        /// <summary>
        /// 获取指定目录下的文件列表
        /// </summary>
        /// <returns>压缩包下的文件路径必须存储为相对路径isRelative</returns>
        IEnumerable<string> GetFiles(string dirPath);

        /// <summary>
        /// 文件镜像最大值，大于这个值不存镜像
        /// </summary>
        int FileMaxLength { get;}
    }
}
