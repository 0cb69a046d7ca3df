namespace SolvaRel.Vfs.Pack
{
    /// <summary>
    /// 路径转换接口
    /// </summary>
    internal interface IPathTransfer
    {
        /// <summary>
        /// 查找文件的根目录
        /// </summary>
        string BaseDir { get; set; }

        /// <summary>
        /// 转相对路径
        /// </summary>
        string GetRelativePath(string filePath);

        /// <summary>
        /// 转绝对路径
        /// </summary>
        string GetAbsolutePath(string filePath);
        
        /// <summary>
        /// 规范化文件夹路径
        /// </summary>
        /// <param name="folderPath">文件夹路径</param>
        /// <returns>规范化后的文件夹路径</returns>
        string NormalizeDir(string folderPath);
    }
}
