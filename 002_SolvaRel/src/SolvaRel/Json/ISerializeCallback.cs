namespace SolvaRel.Json
{
    /// <summary>
    /// 该接口适用于需要在对象序列化前后做同一资源释放或扩展的场景类
    /// </summary>
    public interface ISerializeCallback
    {
        /// <summary>
        /// 序列化回调
        /// </summary>
        void OnSerialize();

        /// <summary>
        /// 反序列化回调
        /// </summary>
        void OnDeserialized();
    }
}
