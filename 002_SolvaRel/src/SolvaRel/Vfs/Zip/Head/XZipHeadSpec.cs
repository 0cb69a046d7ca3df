/*
 * The in-memory form of an XZip head and its binary layout: signature, version, name, chunk size,
 * head length and head chunk list, then the entry count and each entry's record. TryReadHead reads
 * up to the head chunk list and ReadCentral continues with the entries, so they must run in that
 * order on one reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvaRel.Vfs.Zip.Common;

namespace SolvaRel.Vfs.Zip.Head;

internal class XZipHeadSpec
{
    /// <summary>
    /// The four characters of "XZip" packed into the uint that opens every serialized head.
    /// </summary>
    private static readonly uint Signature = XZipHelper.CalcSignature("XZip");

    private int Version { get; set; }
    public string Name { get; set; } = string.Empty;
    public int ChunkSize { get; set; }
    public List<int> HeadChunks { get;} = new();
    public long HeadLength { get; set; }
    public List<XZipEntryHeadSpec> Entries { get; private set; } = new();

    public bool Equals(XZipHeadSpec other)
    {
        // Compares the head chunk lists element by element, then the scalar fields; Entries are
        // not compared.
        if (HeadChunks.Count != other.HeadChunks.Count)
        {
            return false;
        }

        if (HeadChunks.Where((t, i) => t != other.HeadChunks[i]).Any())
        {
            return false;
        }
        return Version == other.Version && 
               Name == other.Name && 
               HeadLength == other.HeadLength && 
               ChunkSize == other.ChunkSize;
    }

    public void Serialize(BinaryWriter writer)
    {
        writer.Write(Signature);
        writer.Write(Version);
        writer.Write(Name);
        writer.Write(ChunkSize);
        writer.Write(HeadLength);
        writer.Write(HeadChunks);
        writer.Write(Entries.Count);
        foreach (var xZipEntryHeadSpec in Entries)
            xZipEntryHeadSpec.Write(writer);
    }

    public bool TryReadHead(BinaryReader reader)
    {
        // Returns false on a wrong signature or on any exception, such as the stream ending early.
        // Fields read before the failure keep their new values.
        try
        {
            //签名不匹配就不读了
            if (reader.ReadUInt32() != Signature)
                return false;
            Version = reader.ReadInt32();
            Name = reader.ReadString();
            ChunkSize = reader.ReadInt32();
            HeadLength = reader.ReadInt64();
            HeadChunks.Clear();
            // AddRange enumerates the lazy ReadInt32S at once, so the reader is past the chunk
            // list when this returns.
            HeadChunks.AddRange(reader.ReadInt32S());
        }
        catch (Exception)
        {
            return false;
        }

        return true;
    }

    public void ReadCentral(BinaryReader reader)
    {
        // Entries are read into a separate list and swapped in at the end, so a read that throws
        // leaves the previous Entries untouched.
        var temp = new List<XZipEntryHeadSpec>();
        var count = reader.ReadInt32();
        for (var i = 0; i < count; i++)
        {
            var xZipEntryHeadSpec = new XZipEntryHeadSpec();
            xZipEntryHeadSpec.Read(reader);
            temp.Add(xZipEntryHeadSpec);
        }
            
        Entries = temp;
    }
}
