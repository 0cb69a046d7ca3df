/*
 * Interns Flag objects in a static dictionary that ignores case, so Create("PC") and Create("pc")
 * return one instance. It also turns Unity version strings into flags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace SolvaRel.Tag
{

internal static class FlagFactory
{
    static readonly Dictionary<string, Flag> Flags = new Dictionary<string, Flag>(StringComparer.OrdinalIgnoreCase);

    public static Flag Create(string tag)
    {
        if (string.IsNullOrEmpty(tag))
            throw new ArgumentNullException("tag");
        Flag flag;
        if (Flags.TryGetValue(tag, out flag))
            return flag;
        flag = new Flag(tag);
        Flags.Add(tag, flag);
        return flag;
    }

    public static Flag CreateUnityVersion()
    {
        return Flag.CreateUnityVersion(Application.unityVersion);
    }

    public static Flag CreateUnityVersion(string unityVersion)
    {
        if (string.IsNullOrEmpty(unityVersion))
            throw new ArgumentNullException("unityVersion");
        // Keeps only the text before the first dot, so "2019.4.1f1" becomes u3d2019. With no dot,
        // or a dot in first place, the whole string is used.
        var spoltIndex = unityVersion.IndexOf('.');
        if (spoltIndex > 0)
            unityVersion = unityVersion.Substring(0, spoltIndex);
        return Flag.Create("u3d" + unityVersion);
    }
}
}
