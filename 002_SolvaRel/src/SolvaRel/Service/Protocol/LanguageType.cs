/*
 * Locale codes as string constants; Preserve keeps the class from Unity's code stripping.
 */
using UnityEngine.Scripting;

namespace SolvaRel.Service.Protocol
{
    [Preserve]
    public class LanguageType
    {
        public const string ZhCn = "zh-CN";
        public const string ZhHk = "zh-HK";
        public const string ZhTw = "zh-TW";
        public const string EnUs = "en-US";
        public const string JaJp = "ja-JP";
    }
}
