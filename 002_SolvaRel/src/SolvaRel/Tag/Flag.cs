/*
 * Flag wraps a non-empty tag string and is the entry point for building tags. The string-based
 * creators go through FlagFactory, which hands back one shared instance per tag regardless of
 * case. The enum-based creators convert through GetFlag extension methods, and some of those
 * return null.
 */
using SolvaRel.Io;
using SolvaRel.Service;

namespace SolvaRel.Tag
{
    public class Flag
    {
        private readonly string _flag;
        private string _lowerFlag;

        internal Flag(string flag)
        {
            if (string.IsNullOrEmpty(flag))
                throw new System.ArgumentNullException("flag");
            _flag = flag;
        }

        override public string ToString()
        {
            // Lower-cased once and cached, so a flag first created as "PC" prints pc.
            return _lowerFlag??=_flag.ToLower();
        }

        public static Tag.Flag CreatePlatform()
        {
            // Throws ArgumentOutOfRangeException when the running platform is not in
            // FlagExtension's platform mapping.
            return UnityEngine.Application.platform.GetFlag();
        }

        public static Tag.Flag CreateResource(ResourceStyle resourceStyle)
        {
            return resourceStyle.GetFlag();
        }

        public static Tag.Flag CreateLOD(LODType lodType)
        {
            return lodType.GetFlag();
        }
        public static Tag.Flag CreateRenderPipeline(RenderPipelineType renderPipelineType)
        {
            return renderPipelineType.GetFlag();
        }

        public static Tag.Flag CreatePackage()
        {
            return Create("package");
        }

        public static Tag.Flag CreateConfig()
        {
            return Create("config");
        }

        public static Tag.Flag CreateSource()
        {
            return Create("source");
        }

        public static Tag.Flag CreateCurrentUnityVersion()
        {
            return FlagFactory.CreateUnityVersion();
        }

        public static Tag.Flag CreateUnityVersion(string unityVersion)
        {
            return FlagFactory.CreateUnityVersion(unityVersion);
        }

        public static Tag.Flag Create(string tag)
        {
            return FlagFactory.Create(tag);
        }
    }
}
