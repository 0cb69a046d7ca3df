/*
 * Uses the same queue-and-decode scheme as DecryptCor, but on one background thread that polls
 * every 10 ms. DecryptAsync starts the thread on first use, then adds the item under m_locker. The
 * thread decodes the key from the Base64 string given to SetGlobalKey and exits if the key is
 * missing or fails. Otherwise it loops until Stop, taking the oldest item, XOR-decoding it in
 * place and restoring the k_fileHeader bytes. The DecryptInfo flags are written on the worker
 * thread and read by pollers on other threads.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace nd
{
    public static class DecryptThread
    {
        private struct DecryptHeader
        {
            public byte company1;
            public byte company2;
            public byte version;
            public byte algorithm;
            public byte replace;
            public byte reserve1;
            public byte reserve2;
        }

        /// <summary>
        /// Shared between callers and the worker; every access goes through m_locker.
        /// </summary>
        static List<DecryptInfo> m_decryptList = new List<DecryptInfo>();
        static object m_locker = new object();
        /// <summary>
        /// Not locked; DecryptAsync and Stop set it, and the worker clears it on a key failure.
        /// </summary>
        static bool m_isRunning = false;
        private static string m_originalKey;
        private static byte[] m_key;

        static byte[] k_fileHeader = new byte[] { (byte)'U', (byte)'n', (byte)'i', (byte)'t', (byte)'y', (byte)'F', (byte)'S' };   // 文件头。 Unity File SDK
        static byte[] k_tag = new byte[] { (byte)'N', (byte)'D' };                                                                 // 文件头。 Unity File SDK

        public static void Stop()
        {
            m_isRunning = false;
        }
        // 异步解密。主线程启动单线程解密线程法
        public static DecryptInfo DecryptAsync(byte[] dataToDecrypt)
        {
            if (dataToDecrypt == null)
                return null;

            // The thread starts before the item is queued, and the worker picks the item up on a
            // later pass.
            if (!m_isRunning)
            {
                m_isRunning = true;
                // 开启长运行解密线程
                NDLog.Log("Decrypt thread start to running.", "DecryptThread", "DecryptAsync");
                // A Thread created this way is a foreground thread, so it keeps running until Stop
                // clears m_isRunning.
                Thread decryptThread = new Thread(ThreadFunc);
                decryptThread.Start();
            }

            DecryptInfo item = new DecryptInfo();
            item.data = dataToDecrypt;
            lock (m_locker)
            {
                m_decryptList.Add(item);
            }

            return item;
        }

        public static void SetGlobalKey(string key)
        {
            // Logs only the length, not the key text.
            NDLog.Log("Key string length: " + (key == null ? 0 : key.Length), "DecryptThread", "SetGlobalKey");
            m_originalKey = key;
        }

        static void ThreadFunc()
        {
            // 初始化解密秘钥
            try
            {
                // The key is decoded once per process, so a thread restarted after Stop reuses
                // m_key and ignores later SetGlobalKey calls.
                if (m_key == null && !string.IsNullOrEmpty(m_originalKey))
                    m_key = AESUtil.AesDecrypt(Convert.FromBase64String(m_originalKey), 0, 0);
            }
            catch(Exception e)
            {
                NDLog.Error("Key decrypt error: " + e.ToString(), "DecryptThread", "ThreadFunc");
                m_isRunning = false;        // 结束解密线程
                return;
            }
            // With no usable key the thread exits, and queued items stay in the list until a later
            // DecryptAsync starts a new thread.
            if (m_key == null || m_key.Length == 0)
            {
                NDLog.Error("Decrypt Key parse error.", "DecryptThread", "ThreadFunc");
                m_isRunning = false;
                return;
            }

            NDLog.Log("Decrypt Key length: " + m_key.Length, "DecryptThread", "ThreadFunc");

            while (m_isRunning)
            {
                DecryptInfo curInfo = null;
                
                // The lock is held only for the dequeue, so callers adding items do not wait
                // during a decode.
                lock (m_locker)
                {
                    if (m_decryptList.Count > 0)
                    {
                        curInfo = m_decryptList[0];
                        m_decryptList.RemoveAt(0);
                    }
                }

                if (curInfo != null)
                {
                    NDLog.Log("Exec Decryption. Data length: " + curInfo.data.Length, "DecryptThread", "ThreadFunc");

                    curInfo.isSuccess = false;

                    // Buffers shorter than seven bytes are marked done with isSuccess left false.
                    if (curInfo.data != null && curInfo.data.Length >= k_fileHeader.Length)
                    {
                        // Unity FS File Format:
                        // Company1		1byte
                        // Company2		1byte
                        // Version		1byte
                        // Algorithm	1byte
                        // Replace		1byte
                        // Reserve1		1byte
                        // Reserve2		1byte
                        DecryptHeader header = GetDataHeader(curInfo.data);
                        if (ExecDecryptData(ref curInfo.data, header))
                        {
                            // Unlike the coroutine version, neither success nor failure stops the
                            // loop; the thread keeps polling until Stop.
                            if (header.replace == (byte)'1')
                            {
                                k_fileHeader.CopyTo(curInfo.data, 0);
                                curInfo.isSuccess = true;
                            }
                            else
                            {
                                Console.WriteLine("[EncryptThread]Unknown File Header.");
                                NDLog.Log("Unknown File Header.", "DecryptThread", "ThreadFunc");
                            }
                        }
                    }
                    curInfo.isDone = true;
                    NDLog.Log("Exec Decryption done. isSuccess: " + curInfo.isSuccess, "DecryptThread", "ThreadFunc");
                }

                // The sleep follows every pass, including passes that decoded an item, which keeps
                // throughput near 100 items per second at most.
                Thread.Sleep(10);
            }
        }


        /// <summary>
        /// True when the first two bytes equal k_tag; a null array throws on the Length read.
        /// </summary>
        public static bool IsNeedDecrypt(byte[] data)
        {
            if (data.Length < k_tag.Length)
                return false;

            return (data[0] == k_tag[0] && data[1] == k_tag[1]);
        }
        /// <summary>
        /// Returns an all-zero header for input under seven bytes, and that header matches no
        /// algorithm.
        /// </summary>
        static DecryptHeader GetDataHeader(byte[] data)
        {
            DecryptHeader header = new DecryptHeader();
            if(data.Length >= k_fileHeader.Length)
            {
                header.company1 = data[0];
                header.company2 = data[1];
                header.version = data[2];
                header.algorithm = data[3];
                header.replace = data[4];
                header.reserve1 = data[5];
                header.reserve2 = data[6];
            }
            
            return header;
        }
        /// <summary>
        /// Only algorithm '1' is handled; any other value logs and returns false, so the item is
        /// marked done and unsuccessful.
        /// </summary>
        static bool ExecDecryptData(ref byte[] data, DecryptHeader header)
        {
            switch (header.algorithm)
            {
                case (byte)'1':
                    {
                        return FastEncrypt.EncryptDecrypt(data, m_key, k_fileHeader.Length, 8);
                    }
            }

            NDLog.Log("Unknown algorithm Type.", "DecryptThread", "ExecDecryptData");
            Console.WriteLine("[EncryptThread]Unknown algorithm Type.");
            return false;
        }
    }
}
