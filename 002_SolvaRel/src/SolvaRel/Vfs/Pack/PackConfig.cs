/*
 * Immutable packing settings: the source and output directories, the size at which a new container
 * is started, and the largest single file accepted.
 */
namespace SolvaRel.Vfs.Pack
{
    /// <summary>
    /// 打包相关配置
    /// </summary>
    public readonly struct PackConfig
    {
        /// <summary>
        /// Defaults: 512 &lt;&lt; 20 is 536870912 bytes (512 MiB) per container, and 16 &lt;&lt; 20
        /// is 16777216 bytes (16 MiB) per file.
        /// </summary>
        public PackConfig(string fileDir, string packedDir, long zipMaxSize = 512 << 20, int fileMaxLength = 16 << 20)
        {
            FileDir = fileDir;
            PackedDir = packedDir;
            ZipMaxSize = zipMaxSize;
            FileMaxLength = fileMaxLength;
        }
        
        


        public string FileDir { get; }
        public string PackedDir { get; }
        /// <summary>
        ///   单个zip文件的最大大小，超出大小将生成一个新的zip
        /// </summary>
        public long ZipMaxSize { get; }

        /// <summary>
        ///作为检查项，为了最大限度削减匹配文件，应该避免较大的文件
        /// </summary>
        public int FileMaxLength { get; }
    }
}
