namespace SolvaRel.Json
{
    /// <summary>
    /// JSON wrapper that keeps callers independent of the serializer library.
    /// </summary>
    internal interface IJson
    {
        /// <summary>
        /// 将c#对象转成序列化对象
        /// </summary>
        /// <param name="value">c#对象</param>
        /// <returns>json序列化对象</returns>
        string ToJson(object value);

        /// <summary>
        /// Deserializes JSON text into an object of type T.
        /// </summary>
        T FromJson<T>(string json);
    }
}
