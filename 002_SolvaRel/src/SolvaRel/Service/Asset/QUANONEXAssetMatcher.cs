/*
 * Picks the asset whose MatchedDiffBy count for the given flags is smallest, skipping assets that
 * report a negative count. Returns null when no asset remains. The scratch list is one shared
 * static field, cleared at every call.
 */
using System.Collections.Generic;
using SolvaRel.Tag;

namespace SolvaRel.Service.Asset
{
    internal static class QUANONEXAssetMatcher
    {
        private static readonly List<KeyValuePair<QUANONEXAsset, int>> Temp =
            new List<KeyValuePair<QUANONEXAsset, int>>();

        public static QUANONEXAsset Get(IEnumerable<QUANONEXAsset> assets, Flags flags)
        {
            Temp.Clear();
            foreach (var asset in assets)
            {
                var diffCount = asset.MatchedDiffBy(flags);
                if (diffCount < 0)
                    continue;
                Temp.Add(new KeyValuePair<QUANONEXAsset, int>(asset, diffCount));
            }

            if (Temp.Count == 0) return null;
            var min = Temp[0];
            for (var i = 1; i < Temp.Count; i++)
            {
                var pair = Temp[i];
                // The strict comparison keeps the earlier asset on ties: diffs 3, -1, 1, 1 leave
                // the third asset.
                if (min.Value > pair.Value)
                    min = pair;
            }

            return min.Key;
        }
    }
}
