/*
 * Applies a repeating-key XOR in place, so running it twice with the same key and offset restores
 * the data, and one method serves both directions.
 */
namespace nd
{
    public static class FastEncrypt
    {
        public static bool EncryptDecrypt(byte[] data, byte[] key, int offset = 0, int stride = 8)
        {
            if (data == null || key == null || key.Length == 0)
                return false;

            int keyIndex = 0;
            int keyLength = key.Length;
            // For offset 7 and a 2000-byte buffer, i runs through 0 to 1023 one step at a time,
            // then 1024, 1032 and so on while below 1992. The final byte is never changed, and the
            // key index advances once per changed byte.
            for (int i = 0; i < (data.Length - offset - 1); i += (i < 1024 ? 1 : stride))
            {
                data[i + offset] ^= key[keyIndex];
                keyIndex++;
                if (keyIndex >= keyLength)
                    keyIndex = 0;
            }

            return true;
        }
    }

}
