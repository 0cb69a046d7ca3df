namespace SolvaRel.Vfs.Zip.Common
{
    internal static class XZipConst
    {
        /// <summary>
        /// The smallest chunk a pack may use, in bytes: one disk page.
        /// </summary>
        public const int MinChunkSize = 4096;
    }
}
