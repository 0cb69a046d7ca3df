/*
 * Turns tag text or tag lists into Flags instances and reuses an existing instance for the same
 * set of tags. Text lookups are cached case-insensitively by the original string. Every new
 * instance is also kept in FlagList, which is searched for a set of equal size that it matches.
 * All state is static and is shared by every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaRel.Tag
{
    internal static class FlagsFactory
    {
        private static readonly Dictionary<string, Flags> DictFlags = new Dictionary<string, Flags>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Holds every created instance; TryGetFlags searches it one entry at a time.
        /// </summary>
        private static readonly List<Flags> FlagList = new List<Flags>(32);
        private static readonly char[] Separator = new[] { '_', '-' };

        /// <summary>
        /// Reused by every GetFlags call. The Flags constructor copies its items, so the list can
        /// be cleared again after construction.
        /// </summary>
        private static readonly List<Flag> TempList = new List<Flag>();

        public static Flags Create(string flagsContent)
        {
            // An empty string is rejected with ArgumentNullException.
            if (string.IsNullOrEmpty(flagsContent)) throw new ArgumentNullException(nameof(flagsContent));
            var flags = default(Flags);
            if (DictFlags.TryGetValue(flagsContent, out flags)) return flags;

            // Splits on both separators, so "a_b-c" yields the tags a, b and c.
            var list = GetFlags(flagsContent);
            // 考虑到刚拿到字符串的情况并不常见，所以这里再尝试获取一下。
            if (TryGetFlags(list, out flags))
            {
                DictFlags.Add(flagsContent, flags);
                return flags;
            }

            flags = new Flags(list);
            DictFlags.Add(flagsContent, flags);
            FlagList.Add(flags);
            return flags;
        }

        public static Flags Create(IEnumerable<string> flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            return Create(GetFlags(flags));
        }

        public static Flags Create(IEnumerable<Flag> flags)
        {
            if (flags == null) throw new ArgumentNullException(nameof(flags));
            return Create(GetFlags(flags));
        }

        private static Flags Create(ICollection<Flag> flags)
        {
            if (TryGetFlags(flags, out var value)) return value;
            value = new Flags(flags);
            FlagList.Add(value);
            return value;
        }

        private static bool TryGetFlags(ICollection<Flag> flags, out Flags value)
        {
            value = null;
            // Both lists hold no duplicates, so equal counts plus a full match mean the same set,
            // whatever the order.
            foreach (var flag in FlagList.Where(flag => flag.Count == flags.Count && flag.Match(flags)))
            {
                value = flag;
                return true;
            }
            return false;
        }

        private static List<Flag> GetFlags(IEnumerable<Flag> flags)
        {
            TempList.Clear();
            foreach (var flag in flags)
            {
                if (flag == null) continue;
                if (!TempList.Contains(flag))
                {
                    TempList.Add(flag);
                }
            }
            return TempList;
        }

        private static List<Flag> GetFlags(string flags)
        {
            // Split keeps empty pieces, such as the one between "a__b"; GetFlags skips them.
            return GetFlags(flags.Split(Separator));
        }

        private static List<Flag> GetFlags(IEnumerable<string> flagArray)
        {
            TempList.Clear();
            foreach (var name in flagArray)
            {
                if (string.IsNullOrEmpty(name)) continue;
                var text = name;
                if (name.Equals("u3d2017.4.5f1", StringComparison.OrdinalIgnoreCase)) text = "u3d2017"; // 兼容旧的版本标签
                var item = Flag.Create(text);
                if (!TempList.Contains(item))
                {
                    TempList.Add(item);
                }
            }
            return TempList;
        }
    }
}
