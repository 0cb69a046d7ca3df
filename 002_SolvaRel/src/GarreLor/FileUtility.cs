namespace GarreLor
{
    /// <summary>
    /// 文件路径工具
    /// </summary>
    internal static class FileUtility
    {
        /// <summary>
        /// 获取相对路径：rootPath 下的路径去掉 rootPath，例如 "&lt;data&gt;/cache/file/a.bin" 变为 "cache/file/a.bin"；
        /// 不在 rootPath 下的路径原样返回。
        /// </summary>
        public static string GeRelativeFilePath(string rootPath, string filePath)
        {
            if (string.IsNullOrEmpty(rootPath) || string.IsNullOrEmpty(filePath) || !filePath.StartsWith(rootPath))
            {
                return filePath;
            }
            return filePath.Substring(rootPath.Length).TrimStart('/', '\\');
        }
    }
}
