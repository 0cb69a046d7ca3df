/*
 * Queues byte arrays for in-place decryption on the Unity main thread through a coroutine that
 * handles one item per 0.2-second step. DecryptAsync adds a DecryptInfo to a static queue and
 * starts the coroutine if it is not running. The coroutine derives the working key from the Base64
 * string given to SetGlobalKey via AESUtil, takes the oldest item, reads a seven-byte header and
 * XOR-decodes the rest with FastEncrypt. On success it overwrites the header with the k_fileHeader
 * bytes, and callers poll isDone and isSuccess on the returned object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace nd
{
    public class DecryptCor : MonoBehaviour
    {
        /// <summary>
        /// Mirrors the first seven bytes of an encrypted buffer; only algorithm and replace affect
        /// the outcome.
        /// </summary>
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

        private static MonoBehaviour _monoBehaviour = new MonoBehaviour();
        static List<DecryptInfo> m_decryptList = new List<DecryptInfo>();
        static object m_locker = new object();
        /// <summary>
        /// True while the coroutine loop should continue; it is cleared by Stop, by a key error, or
        /// when a successful item leaves the queue empty.
        /// </summary>
        private static bool m_isRunning = false;
        public static DecryptCor m_Instance;
        /// <summary>
        /// Holds the Base64 text from SetGlobalKey, while m_key holds its AES-decrypted form, which
        /// is computed once and reused.
        /// </summary>
        private static string m_originalKey;
        private static byte[] m_key;

        /// <summary>
        /// Seven bytes, the same length as the header, written over it after a successful decode.
        /// </summary>
        static byte[] k_fileHeader = new byte[] { (byte)'U', (byte)'n', (byte)'i', (byte)'t', (byte)'y', (byte)'F', (byte)'S' };   // 文件头。 Unity File SDK
        /// <summary>
        /// The two-byte prefix that IsNeedDecrypt compares against.
        /// </summary>
        static byte[] k_tag = new byte[] { (byte)'N', (byte)'D' };                                                                 // 文件头。 Unity File SDK

        /// <summary>
        /// Keeps the first DecryptCor as m_Instance across scene loads and destroys the GameObject
        /// of any later one.
        /// </summary>
        private void InitialzeInstance()
        {
            if (m_Instance != null && m_Instance == this)
                return;

            if (m_Instance == null)
            {
                m_Instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public static void Stop()
        {
            m_isRunning = false;
        }

        // 异步解密。使用同一个调用线程。（使用StartCoroutine调用）
        public DecryptInfo DecryptAsync(byte[] dataToDecrypt)
        {
            if (dataToDecrypt == null)
                return null;
            DecryptInfo item = new DecryptInfo();
            item.data = dataToDecrypt;
            // The same array passed twice is queued as two separate items.
            m_decryptList.Add(item);
            if (!m_isRunning)
            {
                m_isRunning = true;
                // 开始解密协程。解密成功且队列已空时中断协程
                StartCoroutine(DecryptCoroutine());
            }

            return item;
        }

        /// <summary>
        /// Only stores the string; it is decoded inside the coroutine.
        /// </summary>
        public static void SetGlobalKey(string key)
        {
            m_originalKey = key;
        }
        static IEnumerator DecryptCoroutine()
        {
            while (m_isRunning)
            {
                // 初始化解密秘钥
                try
                {
                    // Decoded only while m_key is null, so SetGlobalKey calls after the first
                    // successful decode have no effect.
                    if (m_key == null && !string.IsNullOrEmpty(m_originalKey))
                        m_key = AESUtil.AesDecrypt(Convert.FromBase64String(m_originalKey), 0, 0);
                }
                catch (Exception)
                {
                    // The exception is rethrown after the flag is cleared, which ends this
                    // coroutine.
                    m_isRunning = false;        // 结束解密协程，下次 DecryptAsync 重新开始
                    throw;
                }

                DecryptInfo curInfo = null;

                // Items are taken oldest first, and an empty queue just waits for the next step.
                if (m_decryptList.Count > 0)
                {
                    curInfo = m_decryptList[0];
                    m_decryptList.RemoveAt(0);
                }

                if (curInfo != null)
                {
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
                            // A replace byte other than '1' leaves the data XOR-decoded but
                            // reports failure.
                            if (header.replace == (byte)'1')
                            {
                                k_fileHeader.CopyTo(curInfo.data, 0);
                                curInfo.isSuccess = true;
                                // Only a successful item can end the loop, so after a failure the
                                // coroutine keeps polling even with an empty queue.
                                m_isRunning = m_decryptList.Count > 0;
                            }
                            else
                            {
                                Console.WriteLine("[EncryptThread]Unknown File Header.");
                            }
                        }
                    }
                    curInfo.isDone = true;
                }
                curInfo = null;
                // Handling one item per wait means n queued items take at least about 0.2 times n
                // seconds; for example, five items take about one second.
                yield return new WaitForSeconds(0.2f);
            }
        }

        /// <summary>
        /// True when the first two bytes equal k_tag; a null array throws on the Length read.
        /// </summary>
        public bool IsNeedDecrypt(byte[] data)
        {
            if (data.Length < k_tag.Length)
                return false;

            return (data[0] == k_tag[0] && data[1] == k_tag[1]);
        }
        /// <summary>
        /// Returns an all-zero header for buffers under seven bytes, and its algorithm byte then
        /// matches no case.
        /// </summary>
        static DecryptHeader GetDataHeader(byte[] data)
        {
            DecryptHeader header = new DecryptHeader();
            if (data.Length >= k_fileHeader.Length)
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
        /// Only algorithm '1' is handled: an XOR with m_key starting after the seven header bytes.
        /// FastEncrypt returns false when m_key is null or empty.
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

            Console.WriteLine("[EncryptThread]Unknown algorithm Type.");
            return false;
        }

        private void Awake()
        {
            InitialzeInstance();
        }
    }
}
