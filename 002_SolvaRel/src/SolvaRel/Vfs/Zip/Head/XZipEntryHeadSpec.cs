/*
 * One entry's record in the head: name, length and chunk list. Read takes the fields in the same
 * order Write emits them, so the two must change together.
 */
using System.IO;
using System.Linq;
using SolvaRel.Vfs.Zip.Common;
using System.Collections.Generic;
namespace SolvaRel.Vfs.Zip.Head;
internal class XZipEntryHeadSpec
{
    public string Name { get; set; }=  string.Empty;
    public long Length { get; set; }
    public List<int> Chunks { get; set; } = new();


    public void Write(BinaryWriter writer)
    {
        writer.Write(Name);
        writer.Write(Length);
        writer.Write(Chunks);
    }

    public void Read(BinaryReader reader)
    {
        Name = reader.ReadString();
        Length = reader.ReadInt64();
        Chunks = reader.ReadInt32S().ToList();
    }
}
