/*
 * Constant key names for the cache-record XML, one for each ResCacheData property plus
 * ResCacheDatas and Data.
 */
namespace GarreLor
{
    class XMLKey
    {
        public const string ResCacheDatas = "ResCacheDatas";
        public const string Data = "Data";
        public const string TaskID = "TaskID";
        public const string ResID = "ResID";
        public const string LodValue = "LodValue";
        public const string Category = "Category";
        public const string Platform = "Platform";
        public const string FilePath = "FilePath";
        public const string Version = "Version";
        public const string CreateTime = "CreateTime";
        /// <summary>
        /// The constant is named MD5Code, but its text is MD5.
        /// </summary>
        public const string MD5Code = "MD5";
        public const string IsLogo = "IsLogo";
        public const string IsLocal = "IsLocal";
        public const string Style = "Style";
    }
}
