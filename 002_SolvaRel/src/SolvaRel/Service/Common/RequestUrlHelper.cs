/*
 * Builds a System.Uri from a base address, a function segment and key/value query parameters.
 * SetFunName and AddParam may be called in any order before GetUri, and parameters pile up in the
 * order they were added.
 */
namespace SolvaRel.Service.Common
{
    internal class RequestUrlHelper
    {
        /// <summary>
        /// 请求地址
        /// </summary>
        private readonly string _mStrRequestUrl;

        /// <summary>
        /// 请求方法
        /// </summary>
        private string _mStrRequestFun = "";

        /// <summary>
        /// 请求参数
        /// </summary>
        private readonly System.Collections.Generic.List<string> _mListParam = new System.Collections.Generic.List<string>();

        public RequestUrlHelper(string baseUrl)
        {
            _mStrRequestUrl = CheckUrl(baseUrl);
        }

        ~RequestUrlHelper()
        {

        }

        public void SetFunName(string funName)
        {
            _mStrRequestFun = funName;
        }

        public void AddParam(string key, string value)
        {
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(value))
                return;
            // Each pair carries a leading "&" so GetUri can join them directly. Pairs with an
            // empty or null key or value are dropped.
            _mListParam.Add("&" + key + "=" + value);
        }

        public System.Uri GetUri()
        {
            var param = System.Linq.Enumerable.Aggregate(_mListParam, "", (current, next) => current + next);
            // Only the first "&" turns into "?". For example, a=1 and b=2 give "?a=1&b=2", and
            // with no pairs no "?" is added.
            if (param.StartsWith("&"))
                param = "?" + param.Substring(1);

            return new System.Uri(_mStrRequestUrl + _mStrRequestFun + param);
        }

        private string CheckUrl(string url)
        {
            if (!url.EndsWith("/"))
                url += "/";
            return url;
        }
    }
}
