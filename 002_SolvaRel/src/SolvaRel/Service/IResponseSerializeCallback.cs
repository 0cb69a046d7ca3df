/*
 * A hook that a response type can implement to run code after it is deserialized.
 */
namespace SolvaRel.Service
{
    internal interface IResponseSerializeCallback
    {
        /// <summary>
        /// 反序列化回调
        /// </summary>
        void OnDeserialized();
    }
}
