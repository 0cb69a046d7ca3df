/*
 * Small arithmetic and file checks used by the XZip code: chunk counts, power-of-two tests, and
 * detection of files that start with an XZip head.
 */
using System.IO;
using System.Text;
using SolvaRel.Common;
using SolvaRel.Vfs.Zip.Head;

namespace SolvaRel.Vfs.Zip.Common;

internal static class ZipUtils
{
    /// <summary>
    /// 块计算
    /// </summary>
    /// <param name="size"></param>
    /// <param name="chunkSize"></param>
    /// <returns></returns>
    public static int CalcChunkCount(long size, int chunkSize)
    {
        // Rounds up: 100 bytes in 32-byte chunks gives (100 + 31) / 32 = 4, and 0 bytes gives 0.
        return (int)((size + (chunkSize - 1)) / chunkSize);
    }

    /// <summary>
    /// 检查值是否是2的幂
    /// </summary>
    /// <param name="x"></param>
    /// <returns></returns>
    public static bool IsPowerOfTwo(int x)
    {
        // A power of two has a single set bit, which x - 1 clears: 8 & 7 is 0, while 6 & 5 is 4.
        return x != 0 && (x & (x - 1)) == 0;
    }

    /// <summary>
    /// 该文件是否是zip 文件
    /// </summary>
    /// <param name="zipPath"></param>
    /// <returns></returns>
    public static bool IsZipFile(this string zipPath)
    {
        // Missing or empty files return false before any read. Otherwise the result is true only
        // when the signature and the fixed head fields parse.
        if (!File.Exists(zipPath)) return false;
        if (zipPath.GetFileLength() == 0) return false;
        using var reader = new BinaryReader(zipPath.OpenSharedStream(), Encoding.Default);
        var fileHead = new XZipHeadSpec();
        if (!fileHead.TryReadHead(reader)) return false;
        return true;
    }
}
