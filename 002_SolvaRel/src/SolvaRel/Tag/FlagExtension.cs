/*
 * Turns enum values into shared Flag instances. Members meaning none or default give null. Other
 * LOD, resource style and picture size members use their own enum name, read by position through
 * EnumNameCache. File categories map to the fixed words package, config and source, so they get
 * the same instances as Flag's own creators. Runtime platforms collapse into a few platform words,
 * and values outside either switch throw.
 */
using SolvaRel.Io;
using SolvaRel.Service;

namespace SolvaRel.Tag
{
    internal static class FlagExtension
    {
        public static Flag GetFlag(this UnityEngine.RuntimePlatform platform)
        {
            var desc=platform.GetPlatformFlagDesc();
            // GetPlatformFlagDesc returns a word or throws, so an unmapped platform raises
            // ArgumentOutOfRangeException here instead of yielding null.
            return string.IsNullOrEmpty(desc) ? null : Flag.Create(desc);
        }

        public static Flag GetFlag(this LODType lod)
        {
            switch (lod)
            {
                case LODType.None:
                    return null;
                default:
                    // The value is used as a position: value 2 reads the third name in the
                    // value-ordered list, which is this member's own name only when values run 0,
                    // 1, 2 without gaps.
                    var flagDesc = EnumNameCache.Get(typeof(LODType), (int)lod);
                    return Flag.Create(flagDesc);
            }
            
        }

        public static Flag GetFlag(this ResourceStyle resourceStyle)
        {
            switch (resourceStyle)
            {
                case ResourceStyle.None:
                    return null;
                default:
                    var flagDesc = EnumNameCache.Get(typeof(ResourceStyle), (int)resourceStyle);
                    return Flag.Create(flagDesc);
            }
            
        }

        public static Flag GetFlag(this GarreLor.LODValue lod)
        {
            switch (lod)
            {
                case GarreLor.LODValue.None:
                    return null;
                default:
                    var flagDesc = EnumNameCache.Get(typeof(GarreLor.LODValue), (int)lod);
                    return Flag.Create(flagDesc);
            }
            
        }

        public static Flag GetFlag(this GarreLor.ResStyle resourceStyle)
        {
            switch (resourceStyle)
            {
                case GarreLor.ResStyle.NONE:
                    return null;
                default:
                    var flagDesc = EnumNameCache.Get(typeof(GarreLor.ResStyle), (int)resourceStyle);
                    return Flag.Create(flagDesc);
            }
            
        }

        public static Flag GetFlag(this GarreLor.FileCategory file)
        {
            var flagDesc = GetFileDesc(file);
            // NONE maps to an empty string and so to null rather than a Flag.
            return string.IsNullOrEmpty(flagDesc) ? null : Flag.Create(flagDesc);
        }

        private static string GetFileDesc(GarreLor.FileCategory file)
        {
            switch (file)
            {
                case GarreLor.FileCategory.NONE:
                    return string.Empty;
                case GarreLor.FileCategory.UNITY_PACKAGE:
                    return "package";
                case GarreLor.FileCategory.CONFIG_FILE:
                    return "config";
                case GarreLor.FileCategory.SOURCE_FILE:
                    return "source";
                default:
                    // Any category not listed, including integers cast outside the enum's members,
                    // throws.
                    throw new System.ArgumentOutOfRangeException(nameof(file), file, null);
            }
        }


        private static string GetPlatformFlagDesc(this UnityEngine.RuntimePlatform platform)
        {
            // Editor and player builds share one word, desktop macOS shares ios with iPhone, and
            // Linux shares pc with Windows, so both sides of each pair get the same Flag instance.
            switch (platform)
            {
                case UnityEngine.RuntimePlatform.OSXEditor:
                case UnityEngine.RuntimePlatform.OSXPlayer:
                case UnityEngine.RuntimePlatform.IPhonePlayer:
                    return "ios";
                case UnityEngine.RuntimePlatform.WindowsPlayer:
                case UnityEngine.RuntimePlatform.WindowsEditor:
                case UnityEngine.RuntimePlatform.LinuxEditor:
                case UnityEngine.RuntimePlatform.LinuxPlayer:
                    return "pc";
                case UnityEngine.RuntimePlatform.Android:
                    return "android";
                case UnityEngine.RuntimePlatform.WebGLPlayer:
                    return "web";
                case UnityEngine.RuntimePlatform.PS4:
                    return "ps4";
                default:
                    // Every platform not listed above throws, which also makes Flag.CreatePlatform
                    // throw on it.
                    throw new System.ArgumentOutOfRangeException(nameof(platform), platform, null);
            }
        }

        public static Flag GetFlag(this PictureSizeType size)
        {
            switch (size)
            {
                // The default picture size carries no flag.
                case PictureSizeType.Default:
                    return null;
                default:
                    var flagDesc = EnumNameCache.Get(typeof(PictureSizeType), (int)size);
                    return Flag.Create(flagDesc);
            }
        }
    }
}
