using System.Text.RegularExpressions;

namespace SolvaRel.Common
{
    internal static class StringExtension
    {
        private static Regex _regex;

        /// <summary>
        /// 判断字符串是否为ResourceId
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static bool IsResourceId(this string str)
        {
            return GetGuidRegex().IsMatch(str);
        }

        /// <summary>
        /// Built lazily on first use and reused afterwards.
        /// </summary>
        private static Regex GetGuidRegex()
        {
            if (_regex != null) return _regex;
            // Anchored at both ends, so only a whole string of GUID shape matches.
            _regex = new Regex(@"^[0-9a-f]{8}(-[0-9a-f]{4}){3}-[0-9a-f]{12}$", RegexOptions.IgnoreCase);
            return _regex;
        }

        /// <summary>
        /// Checks only the outer brackets, not that the text parses.
        /// </summary>
        public static bool IsJson(this string json)
        {
            if (string.IsNullOrEmpty(json)) return false;

            // Only carriage returns, newlines and spaces are trimmed; tabs are kept and make the
            // check fail.
            json = json.Trim('\r', '\n', ' ');
            // A single character cannot be both the opening and the closing bracket.
            if (json.Length <= 1) return false;

            char start = json[0];
            char end = json[json.Length - 1];

            return (start == '{' && end == '}') //For object
                || (start == '[' && end == ']'); //For List
        }
    }
}
