/*
 * Names two MetaInclude combinations and turns a MetaInclude value into the text used in include=
 * query parameters. Each result is cached under the value's int.
 */
using System.Linq;

namespace SolvaRel.Service.Protocol
{
    public static class MetaIncludeExtension
    {
        /// <summary>
        /// generic : only include generic resource meta
        /// </summary>
        public const MetaInclude Generic = MetaInclude.Ti | MetaInclude.Cp | MetaInclude.Tag | MetaInclude.St;

        /// <summary>
        /// all meta info
        /// </summary>
        public const MetaInclude All = MetaInclude.Ti | MetaInclude.Cp | MetaInclude.Tag | MetaInclude.St |
                                       MetaInclude.Act | MetaInclude.RC_Cp;

        private static readonly System.Collections.Generic.Dictionary<int, string> DictDesc =
            new System.Collections.Generic.Dictionary<int, string>();

        public static string GetString(this MetaInclude include)
        {
            if (DictDesc.TryGetValue((int)include, out var description)) return description;
            // Uppercases the enum's text and removes all whitespace, so a list such as Ti, Cp
            // becomes TI,CP.
            description = string.Concat(include.ToString().ToUpper().Where(c => !char.IsWhiteSpace(c)));
            DictDesc.Add((int)include, description);
            return description;
        }
    }
}
