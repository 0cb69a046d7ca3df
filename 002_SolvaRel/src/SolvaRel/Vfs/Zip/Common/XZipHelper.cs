/*
 * Binary helpers for the XZip head: a uint signature built from characters, and int lists written
 * with a leading count.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SolvaRel.Vfs.Zip.Common;

internal static class XZipHelper
{
    /// <summary>
    /// 头结构之 签名
    /// </summary>
    public static uint CalcSignature(string signature)
    {
        // Each character is ORed into the next byte, first character lowest: "AB" gives 0x41 |
        // 0x42 << 8 = 0x4241.
        var result = 0;
        for (var i = 0; i < signature.Length; i++)
            result |= signature[i] << (i * 8);
        return (uint)result;
    }

    public static void Write(this BinaryWriter writer, IEnumerable<int> intCollection)
    {
        // The count is written first so ReadInt32S knows how many values follow; the collection is
        // enumerated twice.
        writer.Write(intCollection.Count());
        foreach (var i in intCollection)
            writer.Write(i);
    }

    public static IEnumerable<int> ReadInt32S(this BinaryReader reader)
    {
        // The reads are lazy: nothing past the count is read until the result is enumerated, so
        // callers must consume it before reading anything else from the same reader.
        var count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
            yield return reader.ReadInt32();
    }
}
