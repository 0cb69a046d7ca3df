/*
 * Helpers for choosing a downloadable asset. Platform and Unity version strings describe the
 * running player. GetAssetStorage turns the file type, LOD, style and version into a tag set, asks
 * the resource for a matching asset and returns its location, also reporting which category
 * actually matched.
 */
using SolvaRel.Service;
using SolvaRel.Tag;

namespace GarreLor
{
    internal static class UtilityMethod
    {
        public static string GetPlatform()
        {
            string currentPlatform;
            // The macOS editor and player count as IOS; Linux, Windows and any other platform fall
            // to WINDOWS.
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
                currentPlatform = Platform.ANDROID.ToString();
            else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.PS4)
                currentPlatform = Platform.PS4.ToString();
            else if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer ||
                     UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXEditor ||
                     UnityEngine.Application.platform == UnityEngine.RuntimePlatform.OSXPlayer)
                currentPlatform = Platform.IOS.ToString();
            else
                currentPlatform = Platform.WINDOWS.ToString();

            return currentPlatform;
        }
        public static string GetUnityVersion()
        {
            var strVersion = UnityEngine.Application.unityVersion;

            // Reduces the version to its year for 2018 and 2019, e.g. "2019.4.1f1" becomes "2019",
            // and maps any 2017 build to "2017.4.5f1"; other versions pass through whole.
            if (strVersion.StartsWith("2019"))
            {
                strVersion = "2019";
            }
            if (strVersion.StartsWith("2018"))
            {
                strVersion = "2018";
            }

            if (strVersion.StartsWith("2017"))
            {
                strVersion = "2017.4.5f1";
            }

            return strVersion;
        }

        public static string GetAssetStorage(VelnoTix resource, string fileType, string platform,
            string unityVersion, LODValue lod, ResStyle resStyle, bool exactMatch, out string strResultCategory, out QUANONEXAsset item)
        {
            //文件标签解析
            if (string.IsNullOrEmpty(unityVersion))
                unityVersion = GetUnityVersion();

            // strResultCategory starts as the caller's fileType, even if that is null or empty,
            // and changes only in the NONE / PLATFORM_FILE branch below.
            strResultCategory = fileType;
            if (string.IsNullOrEmpty(fileType))
                fileType = FileCategory.NONE.ToString();

            // Enum.Parse throws for a name that is not a FileCategory member.
            FileCategory tempFileType = (FileCategory)System.Enum.Parse(typeof(FileCategory), fileType);

            FlagsChain flags = FlagsChain.Create(tempFileType, unityVersion, (LODType)lod, (ResourceStyle)resStyle, exactMatch);
            item = resource.GetAsset(flags);
            if (null == item)
            {
                MyDebug.Log(string.Format("(下载过程中，解析NDR字段)找不到指定文件标签的资源文件 fileType：{0} platform:{1} unityVersion:{2} lod:{3} resStyle:{4}",
                    fileType, platform, unityVersion, lod, resStyle), LogType.Warning);

                //NOTE:返回空字符串，不要再进一步进行空引用错误
                return string.Empty;
            }

            // With exactMatch the category is not refined and stays as passed in.
            if (exactMatch) return item.Location;

            if (tempFileType == FileCategory.NONE || tempFileType == FileCategory.PLATFORM_FILE)
            {
                // SOURCE_FILE is tested second, so an asset tagged with both categories reports
                // SOURCE_FILE.
                if (item.MatchedBy(Flags.Create(FileCategory.CONFIG_FILE.GetFlag())))
                    strResultCategory = FileCategory.CONFIG_FILE.ToString();
                if (item.MatchedBy(Flags.Create(FileCategory.SOURCE_FILE.GetFlag())))
                    strResultCategory = FileCategory.SOURCE_FILE.ToString();
            }
            return item.Location;
        }
    }
}
