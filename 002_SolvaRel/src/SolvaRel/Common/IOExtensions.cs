using Cysharp.Threading.Tasks;
using System;
using System.IO;
using System.Text;


namespace SolvaRel.Common
{
    public static class IOExtensions
    {
        /// <summary>
        /// A path with no extension counts as an asset bundle; null or empty does not.
        /// </summary>
        public static bool IsAssetBundle(this string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return false;

            if (!Path.HasExtension(filePath))
                return true;

            string extension = Path.GetExtension(filePath);
            return extension == ".assetbundle" || extension == ".unityscene" || extension == ".ab";
        }

        /// <summary>
        /// True only for a .unityscene asset bundle whose eight characters starting 23 bytes before
        /// the end read PriviZo. A file under 23 bytes, a missing file or any read error gives
        /// false.
        /// </summary>
        public static bool IsNDScene(this string filePath)
        {
            //首先必须是assetbundle文件
            if (!IsAssetBundle(filePath))
                return false;
            //Android的scene文件是assetbundle文件的子集，所以判断该类型，没其他原因
            if (!IsScene(filePath))
                return false;
            //最后检测标记
            try
            {
                //判断是否是nd文件
                using (FileStream stream = File.OpenRead(filePath))
                {
                    //先把偏移量移到读取的开始位置
                    stream.Seek(-23, SeekOrigin.End);
                    using (BinaryReader reader = new BinaryReader(stream))
                    {
                        char[] cs = reader.ReadChars("PriviZo".Length);
                        string s = new string(cs);
                        return "PriviZo".Equals(s);
                    }
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        private static bool IsScene(string filePath)
        {
            string extension = Path.GetExtension(filePath);
            return extension == ".unityscene";
        }

        /// <summary>
        /// Throws ArgumentException, not FileNotFoundException, when the file is missing.
        /// </summary>
        public static long GetFileLength(this string filePath)
        {
            if (!File.Exists(filePath))
                throw new System.ArgumentException($"File not exit on path: {filePath} ");

            return new FileInfo(filePath).Length;
        }

        public static void MakeSureDirExist(this string dir)
        {
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
        }

        public static void DeleteFile(this string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        public static void DeleteDir(this string dir)
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// 删除指定目录下所有的空文件夹
        /// </summary>
        /// <param name="dir"></param>
        public static void DeleteEmptyDir(string dir)
        {
            if (!Directory.Exists(dir))
                return;

            // All subfolders are listed before any deletion. A folder counts as empty when no file
            // lies anywhere below it, so a tree of empty folders goes in one recursive delete, and
            // the Exists check, which asks the disk again, skips its children still in the list.
            // The root folder itself is never removed.
            DirectoryInfo di = new DirectoryInfo(dir);
            var diarr = di.GetDirectories("*", SearchOption.AllDirectories);

            foreach (var d in diarr)
            {
                if (Directory.Exists(d.FullName) && d.GetFiles("*.*", SearchOption.AllDirectories).Length == 0)
                {
                    DeleteDir(d.FullName);
                }
            }
        }

        public static async UniTask CopyFileAsync(string sourceFile, string destinationFile)
        {
            // Overwrites any existing destination; a missing source throws before the destination
            // is touched.
            using (Stream source = File.Open(sourceFile, FileMode.Open))
            {
                using (Stream destination = File.Open(destinationFile, FileMode.Create))
                {
                    await source.CopyToAsync(destination);
                }
            }
        }
        public static async UniTask CopyFileAsync(string sourceFile, Stream destinationFile)
        {
            using (Stream source = File.Open(sourceFile, FileMode.Open))
            {
                // The caller's stream is disposed when the copy ends.
                using (Stream destination = destinationFile)
                {
                    await source.CopyToAsync(destination);
                }
            }
        }
        internal static Stream OpenSharedStream(this string filePath)
        {
            // Creates an empty file when none exists, and lets other handles read and write it at
            // the same time.
            return new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
        }

        /// <summary>
        /// 编码为utf-8，会生成BOM文件头
        /// </summary>
        public static void WriteAllText(System.IO.Stream stream, string contents)
        {
            using (var writer = new StreamWriter(stream, Encoding.UTF8))
            {
                writer.Write(contents);
            }
        }

        /// <summary>
        /// 编码为utf-8，的文本
        /// </summary>
        public static string ReadAllText(System.IO.Stream stream)
        {
            // A byte order mark, if present, overrides UTF-8.
            using (var reader = new StreamReader(stream, Encoding.UTF8, true))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// 文件是否被占用
        /// </summary>
        public static bool IsFileInUse(string filePath)
        {
            // A missing file throws FileNotFoundException, a kind of IOException, so it also
            // returns true. Other exceptions are not caught.
            try
            {
                // 尝试以独占模式打开文件
                using (FileStream stream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    stream.Close();
                }
            }
            catch (IOException)
            {
                // 如果出现异常，则说明文件被占用
                return true;
            }
            return false; // 文件未被占用
        }
    }
}
