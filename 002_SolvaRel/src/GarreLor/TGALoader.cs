using System;
using System.IO;
using UnityEngine;

namespace GarreLor
{
    /// <summary>
    /// Reads only uncompressed true-colour TGA: 24 or 32 bits per pixel with no colour map.
    /// </summary>
    internal static class TGALoader
    {
        public static Texture2D LoadTGA(string fileName)
        {

            // The file stays open only while the image is decoded.
            using (var imageFile = File.OpenRead(fileName))
            {
                return LoadTGA(imageFile);
            }
        }

        public static Stream BytesToStream(byte[] bytes)
        {
            return new MemoryStream(bytes);
        }
        public static Texture2D LoadTGA(byte[] bytes)
        {
            return LoadTGA(BytesToStream(bytes));
        }

        public static Texture2D LoadTGA(Stream TGAStream)
        {

            using (BinaryReader r = new BinaryReader(TGAStream))
            {
                // The first header byte is the length of the image ID field before the pixels.
                r.BaseStream.Seek(0, SeekOrigin.Begin);
                int idLength = r.ReadByte();
                // Skip some header info we don't care about.
                // Even if we did care, we have to move the stream seek point to the beginning,
                // as the previous method in the workflow left it at the end.
                r.BaseStream.Seek(12, SeekOrigin.Begin);

                // Width and height are little-endian 16-bit values at bytes 12 to 15.
                short width = r.ReadInt16();
                short height = r.ReadInt16();
                int bitDepth = r.ReadByte();

                // Skip a byte of header information we don't care about, and the image ID field.
                r.BaseStream.Seek(1 + idLength, SeekOrigin.Current);

                Texture2D tex = new Texture2D(width, height);
                // One entry per pixel, e.g. 256x128 gives 32768 colours.
                Color32[] pulledColors = new Color32[width * height];

                // Any other depth throws, including 8 or 16 bit and RLE data decoded as raw.
                if (bitDepth == 32)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte red = r.ReadByte();
                        byte green = r.ReadByte();
                        byte blue = r.ReadByte();
                        byte alpha = r.ReadByte();

                        // TGA stores pixels as BGR(A), so the bytes read as red and blue really
                        // hold blue and red and are swapped back here.
                        pulledColors[i] = new Color32(blue, green, red, alpha);
                    }
                }
                else if (bitDepth == 24)
                {
                    for (int i = 0; i < width * height; i++)
                    {
                        byte red = r.ReadByte();
                        byte green = r.ReadByte();
                        byte blue = r.ReadByte();

                        pulledColors[i] = new Color32(blue, green, red, 255);
                    }
                }
                else
                {
                    throw new Exception("TGA texture had non 32/24 bit depth.");
                }

                // Rows go in file order; TGA's usual bottom-up order matches Unity's bottom-left
                // texture origin, and the descriptor flag that marks top-down images is skipped
                // unread.
                tex.SetPixels32(pulledColors);
                tex.Apply();

                return tex;
            }
        }
    }
}
