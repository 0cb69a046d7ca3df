/*
 * Wraps AES-128 in ECB mode with ANSI X9.23 padding and a fixed built-in key, for encrypting
 * strings or byte arrays and decrypting byte arrays. Both directions push the input through a
 * CryptoStream into a MemoryStream and return the stream's whole contents. The decryption thread
 * and coroutine use AesDecrypt to turn the Base64-decoded global key into the key they pass to
 * FastEncrypt.
 */
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace nd
{
    public static class AESUtil
    {
        /// <summary>
        /// The UTF-8 bytes of this string become the AES key, so it must encode to exactly 16 bytes
        /// to match KeySize 128.
        /// </summary>
        const string key = "AES_KEY_16_BYTES";
        public static byte[] AesEncrypt(string data, int offset = 0, int reserve = 0)
        {
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(data);

            // offset skips leading input bytes, and reserve is passed through unchanged.
            byte[] resultArray = AesEncrypt(toEncryptArray, offset, reserve);
            return resultArray;
        }

        public static byte[] AesEncrypt(byte[] data, int offset = 0, int reserve = 0)
        {
            AesManaged aes = new System.Security.Cryptography.AesManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.ANSIX923;
            aes.Key = Encoding.UTF8.GetBytes(key);

            using (MemoryStream mStream = new MemoryStream())
            {
                // Starting the write at position reserve leaves that many zero bytes before the
                // output; for example, reserve 4 with a 16-byte result gives a 20-byte array.
                mStream.Seek(reserve, SeekOrigin.Begin);
                var trans = aes.CreateEncryptor();

                using (CryptoStream encryptStream = new CryptoStream(mStream, trans, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    // A 20-byte input with offset 0 pads to 32 bytes of ciphertext, and a 16-byte
                    // input also grows to 32 because this padding always adds at least one byte.
                    encryptStream.Write(data, offset, data.Length - offset);
                    // Closing the CryptoStream writes the final padded block before ToArray reads
                    // the buffer, and ToArray still works after the MemoryStream has been closed
                    // with it.
                    encryptStream.Close();
                    return mStream.ToArray();
                }
            }
        }
        /// <summary>
        /// The bytes after offset must form whole 16-byte blocks with valid padding, or decryption
        /// throws when the stream is closed.
        /// </summary>
        public static byte[] AesDecrypt(byte[] data, int offset = 0, int reserve = 0)
        {
            AesManaged aes = new System.Security.Cryptography.AesManaged();
            aes.BlockSize = 128;
            aes.KeySize = 128;
            aes.Mode = CipherMode.ECB;
            aes.Padding = PaddingMode.ANSIX923;
            aes.Key = Encoding.UTF8.GetBytes(key);
            using (MemoryStream mStream = new MemoryStream())
            {
                mStream.Seek(reserve, SeekOrigin.Begin);
                var trans = aes.CreateDecryptor();

                using (CryptoStream encryptStream = new CryptoStream(mStream, trans, System.Security.Cryptography.CryptoStreamMode.Write))
                {
                    encryptStream.Write(data, offset, data.Length - offset);
                    encryptStream.Close();
                    return mStream.ToArray();
                }
            }
        }
    }
}
