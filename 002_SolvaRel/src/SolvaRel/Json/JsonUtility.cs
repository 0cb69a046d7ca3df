/*
 * Static JSON entry points: ToJson and FromJson forward to one shared NewtonsoftJson instance,
 * while ReadObject uses the built-in DataContractJsonSerializer, so the two paths may read the
 * same text differently.
 */
using System.IO;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SolvaRel.Json
{
    static class JsonUtility
    {
        private static readonly NewtonsoftJson Json = new NewtonsoftJson();

        public static string ToJson(object value)
        {
            return Json.ToJson(value);
        }

        public static T FromJson<T>(string json)
        {
            return Json.FromJson<T>(json);
        }

        public static T ReadObject<T>(string jsonString)
        {
            // UseSimpleDictionaryFormat reads dictionaries as plain JSON objects rather than as
            // arrays of key/value entries.
            var ds = new DataContractJsonSerializer(typeof(T), new DataContractJsonSerializerSettings { UseSimpleDictionaryFormat = true });
            var ms = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
            return (T)ds.ReadObject(ms);
        }
    }
}
