/*
 * An ordered set of distinct Flag values that is never changed after construction. Instances come
 * from FlagsFactory, which reuses a stored instance for a set it has already seen, so equal sets
 * are usually the same object. Concat and Remove return another instance through the factory
 * instead of changing this one. Match tests whether every flag of this set is present in another,
 * and MatchDiff also counts the other set's extra flags. The static helpers build the tag sets for
 * configs, sources, packages and asset bundles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaRel.Service.Asset;
using UnityEngine;

namespace SolvaRel.Tag
{
    /// <summary>
    /// 标签是不可修改的因此标签中的属性全部用 <see cref="IReadOnlyList{T}"/> 表示。
    /// <remarks>注意理解 <see cref="Flag"/> 和 <see cref="Flags"/> 的区别，单个的标签是 <see cref="Flag"/> ，多个组合在
    /// 一起成为 <see cref="Flags"/>。</remarks>
    /// </summary>
    public class Flags
    {
        public int Count => _flags.Count;
        public Flag this[int index] => _flags[index];

        private readonly List<Flag> _flags = new List<Flag>();
        /// <summary>
        /// Caches the underscore-joined text built on the first ToString call.
        /// </summary>
        private string _string = string.Empty;
        /// <summary>
        /// A scratch set shared by every instance and cleared at the start of each MatchDiff call.
        /// </summary>
        private static readonly HashSet<Flag> Temp = new HashSet<Flag>();

        internal Flags(IEnumerable<Flag> flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            // Duplicates are dropped and the order of first occurrence is kept, using Flag's own
            // equality.
            foreach (var flag in flags)
                if (!_flags.Contains(flag))
                    _flags.Add(flag);
        }

        public override string ToString()
        {
            if (_flags.Count == 0) return string.Empty;
            // Built once and then reused: flags a, b and c give "a_b_c".
            if (!string.IsNullOrEmpty(_string)) return _string;
            foreach (var flag in _flags)
                if (string.IsNullOrEmpty(_string))
                    _string = flag.ToString();
                else
                    _string += $"_{flag}";
            return _string;
        }

        /// <summary>
        /// 判断 flags 是否匹配当前的集合，全相符则返回 true。
        /// <remarks>
        /// <para>该函数不会过滤掉任何空值或重复值，这可能带来重复计算，应当拿到 <see cref="Flags"/> 之后直接用。</para>
        /// </remarks>
        /// </summary>
        /// <param name="flags">The flags.</param>
        internal bool Match(Flags flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            // The same instance matches at once. Otherwise every flag here must appear in the
            // argument: {a,b} matches {a,b,c}, but {a,b,c} does not match {a,b}. An empty set
            // matches anything.
            return flags == this || Match(flags._flags);
        }

        /// <summary>
        /// 判断 flags 是否匹配当前的集合，全相符则返回 true。
        /// <remarks>
        /// <para>该函数不会过滤掉任何空值或重复值，这可能带来重复计算，应当拿到 <see cref="Flags"/> 之后直接用。</para>
        /// </remarks>
        /// </summary>
        /// <param name="flags">The flags.</param>
        internal bool Match(IEnumerable<Flag> flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            return !_flags.Except(flags).Any();
        }

        /// <summary>
        /// 返回匹配结果，完全符合返回 0，其它返回大于 0 的数字.
        /// <para>返回 -1 表示不匹配。</para>
        /// </summary>
        /// <param name="flags"></param>
        internal int MatchDiff(Flags flags)
        {
            Temp.Clear();
            foreach (var flag in flags._flags) Temp.Add(flag);
            // Returns -1 if any flag here is missing from the argument; otherwise it returns how
            // many of the argument's flags were left over. For {a,b} against {a,b,c,d}, the result
            // is 2.
            return _flags.Any(source => !Temp.Remove(source)) ? -1 : Temp.Count;
        }

        internal bool Contains(Flag flag)
        {
            return _flags.Contains(flag);
        }

        internal Flags Concat(Flag flag)
        {
            if (flag == null) throw new ArgumentNullException(nameof(flag));
            // Returns this same instance when the flag is already present.
            if (_flags.Contains(flag)) return this;
            var list = new List<Flag>();
            list.AddRange(_flags);
            list.Add(flag);
            // Goes through Create, so the factory can hand back a stored instance for the new set.
            return Create(list);
        }

        internal Flags Remove(Flag flag)
        {
            if (flag == null) throw new ArgumentNullException(nameof(flag));
            if (!_flags.Contains(flag)) return this;
            var list = new List<Flag>();
            list.AddRange(_flags);
            list.Remove(flag);
            return Create(list);
        }

        public static Flags CreateThumb(int id = 0)
        {
            return QUANONEXPicture.CreateSpecifyThumb(id, PictureSizeType.Default);
        }

        public static Flags CreateThumb(int id, PictureSizeType size)
        {
            return QUANONEXPicture.CreateSpecifyThumb(id, size);
        }

        public static Flags CreateGifPicture(int id = 0)
        {
            return QUANONEXPicture.CreateSpecifyGifPicture(id, PictureSizeType.Default);
        }

        public static Flags CreateGifPicture(int id, PictureSizeType size)
        {
            return QUANONEXPicture.CreateSpecifyGifPicture(id, size);
        }

        public static Flags CreateRenderedPicture(int id = 0)
        {
            return QUANONEXPicture.CreateSpecifyRenderedPicture(id, PictureSizeType.Default);
        }

        public static Flags CreateRenderedPicture(int id, PictureSizeType size)
        {
            return QUANONEXPicture.CreateSpecifyRenderedPicture(id, size);
        }

        public static Flags CreatePreviewPicture(string key)
        {
            return QUANONEXPicture.CreateSpecifyPreviewPicture(key, PictureSizeType.Default);
        }

        public static Flags CreatePreviewPicture(string key, PictureSizeType size)
        {
            return QUANONEXPicture.CreateSpecifyPreviewPicture(key, size);
        }

        public static Flags Create(string flags) => FlagsFactory.Create(flags);

        public static Flags Create(IEnumerable<string> flags) => FlagsFactory.Create(flags);

        public static Flags Create(IEnumerable<Flag> flags) => FlagsFactory.Create(flags);

        public static Flags Create(params Flag[] flags) => FlagsFactory.Create(flags);

        /// <summary>
        /// 创建资料匹配的标签。
        /// </summary>
        public static Flags CreateConfig(ResourceStyle resStyle = ResourceStyle.None)
        {
            // Create(params Flag[]) goes through FlagsFactory, which skips null flags. So a style
            // that yields no flag simply drops out of the set.
            return Create(Flag.CreateConfig(), resStyle.GetFlag());
        }

        /// <summary>
        /// 创建源码匹配的标签。
        /// </summary>
        public static Flags CreateSource(ResourceStyle resStyle = ResourceStyle.None)
        {
            return Create(Flag.CreateSource(), resStyle.GetFlag());
        }

        /// <summary>
        /// 创建Unity资源包匹配的标签。
        /// </summary>
        /// <param name="unityVersion">若为空值则取当前的运行环境</param>
        /// <param name="resStyle">资源风格</param>
        public static Flags CreatePackage(string unityVersion = "", ResourceStyle resStyle = ResourceStyle.None)
        {
            // An empty version means the version of the running engine.
            var flagVersion = string.IsNullOrEmpty(unityVersion) ? Flag.CreateCurrentUnityVersion() : Flag.CreateUnityVersion(unityVersion);
            return Create(
                Flag.CreatePackage(),
                flagVersion,
                resStyle.GetFlag()
                );
        }

        public static Flags CreateAssetBundle(string unityVersion, LODType lod = LODType.None, ResourceStyle resStyle = ResourceStyle.None)
        {
            // The target flag comes from the platform the application is running on.
            var flagTarget = Application.platform.GetFlag();
            var flagVersion = string.IsNullOrEmpty(unityVersion) ? Flag.CreateCurrentUnityVersion() : Flag.CreateUnityVersion(unityVersion);
            var flagLod = lod.GetFlag();
            return Create(
                flagTarget,
                flagLod,
                flagVersion,
                resStyle.GetFlag()
            );
        }
    }
}
