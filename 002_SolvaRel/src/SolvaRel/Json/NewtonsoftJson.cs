/*
 * Converts objects to and from JSON with Json.NET, using one shared settings object that writes
 * dates in ISO form. Objects implementing ISerializeCallback get OnSerialize before they are
 * written and OnDeserialized after they are read. FormatJson re-indents existing JSON text.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using SolvaRel.Common;

namespace SolvaRel.Json
{
    //// 通用：负责JSON与对象互相转换
    class NewtonsoftJson : IJson
    {
        /// <summary>
        /// FFF leaves out the fraction of a second when it is zero, and K appends the time zone
        /// offset, or Z for UTC values.
        /// </summary>
        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            Converters = new[] { new IsoDateTimeConverter { DateTimeFormat = "yyyy'-'MM'-'dd'T'HH':'mm':'ss.FFFK" } }
        };

        /// <summary>
        /// 序列化
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public string ToJson(object value)
        {
            // A null value gives an empty string rather than the JSON text null.
            if (value == null) return string.Empty;
            if (value is ISerializeCallback serCallback)
                serCallback.OnSerialize();
            return JsonConvert.SerializeObject(value, Formatting.None, Settings);
        }

        /// <summary>
        /// 反序列化
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="json">JSON字符串</param>
        /// <returns></returns>
        public T FromJson<T>(string json)
        {
            // When IsJson rejects the text, default(T) is returned and Json.NET is not called, so
            // this is null for reference types.
            if (!json.IsJson()) return default(T);
            var obj = JsonConvert.DeserializeObject<T>(json, Settings);
            if (obj is ISerializeCallback deserCallback)
                deserCallback.OnDeserialized();
            return obj;
        }

        /// <summary>
        /// 格式化json
        /// </summary>
        public static string FormatJson(string json)
        {
            var ser = new JsonSerializer();
            var obj = ser.Deserialize(new JsonTextReader(new StringReader(json)));
            // The text is parsed into an untyped token tree and written back with four-space
            // indents; if it parses to null, the input is returned unchanged.
            if (obj == null) return json;
            var stringWriter = new StringWriter();
            var jsonTextWriter = new JsonTextWriter(stringWriter)
            {
                Formatting = Formatting.Indented,
                Indentation = 4,
                IndentChar = ' '
            };
            ser.Serialize(jsonTextWriter, obj);
            return stringWriter.ToString();
        }
    }
}
