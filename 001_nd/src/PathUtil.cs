/*
 * Exposes Unity's streaming assets folder path through a single read-only property.
 */
using System.IO;
using UnityEngine;

namespace nd
{
    /// <summary>
    /// 路径工具.
    /// </summary>
    public static class PathUtil
    {
        public static string StreamingAssetPath
        {
            get
            {
                return Application.streamingAssetsPath;
            }
        }
    }
}
