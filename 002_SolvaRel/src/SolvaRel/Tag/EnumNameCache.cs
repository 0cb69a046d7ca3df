/*
 * Caches each enum type's names, filled once from Enum.GetNames, and returns the name at a list
 * position; that position equals the enum value only when values run 0, 1, 2 without gaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaRel.Tag
{
    internal static class EnumNameCache
    {
        private static readonly Dictionary<Type, List<string>> EnumNames=new Dictionary<Type, List<string>>();
        public static string Get(Type enumType,int index)
        {
            if (EnumNames.ContainsKey(enumType))
                return EnumNames[enumType][index];
            else
            {
                var names =Enum.GetNames(enumType).ToList();
                EnumNames[enumType] = names;
                return names[index];
            }
        }
    }
}
