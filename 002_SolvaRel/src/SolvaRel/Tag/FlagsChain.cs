/*
 * A primary tag set followed by fallback sets that are tried in the order they were added, so a
 * lookup can settle for another variant of a resource. Filter tests a candidate against the
 * primary set first and then against each fallback. The static Create builds a chain for a file
 * category, adding fallbacks only for platform files. Fallbacks are stored lazily and compared by
 * reference, which works because the factory reuses instances for equal sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace SolvaRel.Tag
{
    /// <summary>
    /// <para>一系列的标签集合组成了一个标签回退链，以便当资源没有找到时，判定的条件可以放宽限制，另取其它版本的资源。</para>
    /// <para>不加入回退时，它只是一个标签的包装类，但是同时也提供匹配一个 <see cref="Flags"/> 的方法。</para>
    /// </summary>
    public class FlagsChain
    {
        private readonly Flags _flags;
        private List<Flags> _fallbackCollection;

        public FlagsChain(Flags flags)
        {
            // A null primary set is rejected, so _flags is never null.
            _flags = flags ?? throw new ArgumentNullException(nameof(flags));
        }

        /// <summary>
        /// 添加一个新的备份条件。
        /// </summary>
        /// <param name="flags"></param>
        public void Add(Flags flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            // Flags does not override Equals, so this check and Contains below compare instances
            // by reference.
            if (flags == _flags) return;
            if (_fallbackCollection == null) _fallbackCollection = new List<Flags>();
            if (_fallbackCollection.Contains(flags)) return;
            _fallbackCollection.Add(flags);
        }

        internal IEnumerable<Flags> GetFlags()
        {
            // The primary set always comes first, then the fallbacks in insertion order.
            yield return _flags;
            if (_fallbackCollection == null) yield break;
            foreach (var fallback in _fallbackCollection) yield return fallback;
        }

        /// <summary>
        /// 匹配当前的标签链中的任何一个标签。若无匹配且有来自 <see cref="Add"/> 的备份，则进行备份匹配。
        /// </summary>
        internal bool Filter(Flags flags, bool useFallbackIfFailed = true)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            // True when every flag in the chain's primary set is present in the candidate.
            if (_flags.Match(flags)) return true;
            if (useFallbackIfFailed && _fallbackCollection != null)
                if (_fallbackCollection.Any(fallback => fallback.Match(flags)))
                    return true;

            return false;
        }

        /// <summary>
        /// Returns the desc.
        /// <pr>key1,key2,...</pr>
        /// </summary>
        internal string GetDesc()
        {
            var builder = new StringBuilder();
            // Only the primary set is described, joined by commas; fallbacks are left out.
            for (var i = 0; i < _flags.Count; i++)
            {
                builder.Append(_flags[i]);
                if (i != _flags.Count - 1)
                    builder.Append(",");
            }
            return builder.ToString();
        }

        /// <summary>
        /// 创建指定文件类型资源的标签链。
        /// </summary>
        public static FlagsChain Create(GarreLor.FileCategory fileType, string unityVersion, LODType lod, ResourceStyle resStyle, bool exactMatch)
        {
            // An empty version is replaced with the running engine's version before any branch
            // uses it.
            if (string.IsNullOrEmpty(unityVersion))
                unityVersion = Flag.CreateCurrentUnityVersion().ToString();

            switch (fileType)
            {
                case GarreLor.FileCategory.CONFIG_FILE:
                    return new FlagsChain(Flags.CreateConfig(resStyle));
                case GarreLor.FileCategory.SOURCE_FILE:
                    return new FlagsChain(Flags.CreateSource(resStyle));
                case GarreLor.FileCategory.UNITY_PACKAGE:
                    return new FlagsChain(Flags.CreatePackage(unityVersion, resStyle));

                // NONE is handled exactly like PLATFORM_FILE.
                case GarreLor.FileCategory.NONE:
                case GarreLor.FileCategory.PLATFORM_FILE:
                {
                    FlagsChain flagsChain;
                    // With a LOD, the LOD-specific bundle is the primary set and the same bundle
                    // without a LOD is the first fallback.
                    if (lod != LODType.None)
                    {
                        flagsChain = new FlagsChain(Flags.CreateAssetBundle(unityVersion, lod, resStyle));
                        flagsChain.Add(Flags.CreateAssetBundle(unityVersion, LODType.None, resStyle));
                    }
                    else
                        flagsChain = new FlagsChain(Flags.CreateAssetBundle(unityVersion, LODType.None, resStyle));

                    // With an exact match, no config or source fallbacks are added. Otherwise they
                    // are tried after the bundle sets, config first.
                    if (exactMatch) return flagsChain;

                    flagsChain.Add(Flags.CreateConfig(resStyle));
                    flagsChain.Add(Flags.CreateSource(resStyle));

                    return flagsChain;
                }

                default:
                    throw new ArgumentOutOfRangeException(nameof(fileType), fileType, null);
            }
        }
    }
}
