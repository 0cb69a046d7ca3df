/*
 * Static helpers for reading and writing files from Unity code: synchronous whole-file text and
 * binary reads, a background read that fills a ReadFileResult for callers to poll, and writes that
 * place bytes at a file offset, either directly or through BeginWrite with a completion callback.
 * The read helpers catch exceptions, log them through Unity and return empty or null. Both writers
 * create missing directories and cut the file to end right after the written range.
 */
using System;
using System.IO;
using UnityEngine;

namespace nd
{
    /// <summary>
    /// 文件帮助类
    /// </summary>
    public class FileUtil
    {
        /// <summary>
        /// 按照编码方式读取文本文件
        /// </summary>		
        public static string ReadTextFile(string filePath)
        {
            // A null or empty path, a missing file, an empty file and a failed read all return an
            // empty string, so callers cannot tell them apart.
            if (string.IsNullOrEmpty(filePath))
                return string.Empty;

            string ret = string.Empty;
            try
            {
                FileInfo fileInfo = new FileInfo(filePath);
                if (!fileInfo.Exists || fileInfo.Length == 0)
                {
                    return string.Empty;
                }

                ret = string.Empty;
                // File.OpenText decodes the file as UTF-8.
                StreamReader reader = File.OpenText(filePath);
                ret = reader.ReadToEnd();
                reader.Close();
                reader.Dispose();

                return ret;
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to read text file.");
                Debug.LogException(e);
            }

            return string.Empty;
        }


        /// <summary>
        /// 读取Binery文件
        /// </summary>
        public static byte[] ReadBineryFile(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            byte[] ret = null;
            try
            {
                FileInfo file = new FileInfo(filePath);
                // Returns null for a missing or zero-length file, the same as for an error.
                if (!file.Exists || file.Length == 0)
                    return null;

                FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 1024 * 4);
                ret = new byte[fs.Length];
                fs.Read(ret, 0, (int)fs.Length);
                fs.Close();
                fs.Dispose();

                return ret;
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to read text file.");
                Debug.LogException(e);
            }
            return null;
        }

        /// <summary>
        /// Shared between ReadAsync and a caller polling isReadComplete; readedBytes is allocated
        /// at the file's length before the read starts, and isError marks a failed read.
        /// </summary>
        public class ReadFileResult
        {
            public bool isReadComplete { get; set; }
            public long fileLength = 0;
            public byte[] readedBytes = null;
            public System.IAsyncResult m_asyncResult;
            public bool isError = false;
        }
        // 异步读取文件 Read On New Thread. 
        public static ReadFileResult ReadFileAsync(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return null;

            try
            {
                FileInfo file = new FileInfo(filePath);
                // Returns null for a missing, empty or unreadable file; otherwise the result comes
                // back at once while the read continues.
                if (file.Exists && file.Length > 0)
                {
                    if (file != null)
                    {
                        ReadFileResult result = new ReadFileResult();
                        result.readedBytes = new byte[file.Length];
                        result.fileLength = file.Length;
                        // ReadAsync is async void, so no task is returned, and completion shows
                        // only through the flags on result.
                        ReadAsync(filePath, result);
                        return result;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError("Failed to Read File Async: " + filePath);
                Debug.LogException(e);
            }

            return null;
        }

        static async void ReadAsync(string filename, ReadFileResult result)
        {
            try
            {
                using (var SourceStream = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    await SourceStream.ReadAsync(result.readedBytes, 0, (int)SourceStream.Length);
                }
            }
            catch(Exception ex)
            {
                result.isError = true;
                Debug.LogError("Failed to Read Async: " + filename);
                Debug.LogException(ex);
            }
            // Set after success and after failure alike, so pollers must check isError as well.
            result.isReadComplete = true;
        }

        /// <summary>
        /// 写入文件 按照编码方式
        /// </summary>
        public static bool WriteTextFileAsync(string filePath, string data, WriteCallBack writeCallBack = null)
        {
            // An empty string returns false, so an empty text file cannot be written this way.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(data))
                return false;

            System.Text.Encoding encoding = System.Text.Encoding.UTF8;
            // GetBytes emits no byte-order mark, so the file holds only the encoded text.
            byte[] bytes = encoding.GetBytes(data);
            return WriteFileAsync(filePath, bytes, 0, bytes.Length, 0, writeCallBack);
        }
        /// <summary>
        /// Invoked with no arguments after an asynchronous write has been ended and its stream
        /// closed.
        /// </summary>
        public delegate void WriteCallBack();
        
        public static bool WriteFileAsync(string filePath, byte[] data, int offset, int numBytes, int fileOffest = 0, WriteCallBack writeCallBack = null)
        {
            if (string.IsNullOrEmpty(filePath) || data == null)
                return false;

            try
            {
                // Make Sure Directory exist;
                string dir = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(dir))
                    Directory.CreateDirectory(dir);

                // The final argument opens the stream for asynchronous I/O, which BeginWrite
                // relies on.
                FileStream writeStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write, 1024 * 4, true);
                writeStream.Seek(fileOffest, SeekOrigin.Begin);
                // Truncates or sizes the file to end right after the written range; for example, a
                // 100-byte file written at offset 10 with 20 bytes ends up 30 bytes long.
                writeStream.SetLength(fileOffest + numBytes);

                WriteAsyncState state = new WriteAsyncState();
                state.fileStream = writeStream;
                state.callback = writeCallBack;
                // Returns true once the write is started, not when it finishes, and
                // WriteAsyncCallback closes the stream.
                writeStream.BeginWrite(data, offset, numBytes, WriteAsyncCallback, state);
            }
            catch (Exception e)
            {
                NDLog.Error("Failed to write file", "FileUtil", "WriteFileAsync");
                Debug.LogException(e);
                return false;
            }
           
            return true;
        }

        /// <summary>
        /// May run on a worker thread rather than the Unity main thread, so the user callback must
        /// not assume the main thread.
        /// </summary>
        static void WriteAsyncCallback(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                WriteAsyncState state = ar.AsyncState as WriteAsyncState;
                if (state != null)
                {
                    if (state.fileStream != null)
                    {
                        state.fileStream.EndWrite(ar);
                        state.fileStream.Flush();
                        state.fileStream.Close();
                        state.fileStream.Dispose();
                    }
                    if (state.callback != null)
                        state.callback();
                }
            }
        }
        static void ReadAsyncCallback(IAsyncResult ar)
        {
            if (ar.IsCompleted)
            {
                FileStream state = ar.AsyncState as FileStream;
                if (state != null)
                {
                    state.EndRead(ar);
                    state.Close();
                    state.Dispose();
                    state = null;
                }
            }
        }

        /// <summary>
        /// Carries the open stream and the user callback from WriteFileAsync to WriteAsyncCallback.
        /// </summary>
        private class WriteAsyncState
        {
            public FileStream fileStream;
            public WriteCallBack callback;
        }

        /// <summary>
        /// The synchronous form: exceptions reach the caller, and disposing the stream at the end
        /// of the using block flushes the data.
        /// </summary>
        public static bool WriteFile(string filePath, byte[] data, int offset, int numBytes, int fileOffest = 0)
        {
            if (string.IsNullOrEmpty(filePath) || data == null)
                return false;
            // Make Sure Directory exist;
            string dir = Path.GetDirectoryName(filePath);
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            using (FileStream writeStream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.Write, FileShare.Write, 1024 * 4))
            {
                writeStream.Seek(fileOffest, SeekOrigin.Begin);
                writeStream.SetLength(fileOffest + numBytes);
                writeStream.Write(data, offset, numBytes);
            }
            return true;
        }

        /// <summary>
        /// Returns 0 for a null or empty path or a missing file, the same as for an empty file.
        /// </summary>
        public static long GetFileLength(string filePath)
        {
            if (string.IsNullOrEmpty(filePath))
                return 0;

            if(File.Exists(filePath))
            {
                FileInfo file = new FileInfo(filePath);
                if (file != null)
                {
                    return file.Length;
                }
            }

            return 0;
        }
        public static void RenameFile(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath) || string.IsNullOrEmpty(toPath))
                return;

            // 如果目标文件已存在，则先删除
            if (File.Exists(toPath))
                File.Delete(toPath);

            // MoveTo does not overwrite an existing file, so the target is deleted first.
            FileInfo file = new FileInfo(fromPath);
            if (file != null)
                file.MoveTo(toPath);
        }
    }
}
