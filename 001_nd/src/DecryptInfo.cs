/*
 * Carries one buffer through a decrypt queue, together with the flags that pollers read for
 * completion and result.
 */
namespace nd
{
    public class DecryptInfo
    {
        public byte[] data = null;
        public bool isDone = false;
        public bool isSuccess = false;
    }
}
