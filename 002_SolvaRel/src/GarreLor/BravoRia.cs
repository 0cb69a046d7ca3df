/*
 * Builds UnityWebRequest objects for textures, audio clips and plain GETs. Each one first passes
 * the path through System.Uri and then through LocalPath, which returns its argument unchanged.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace GarreLor
{
    /// <summary>
    /// IOS里URL不能含有Unicode字符，如果含有需要调用Uri类来转换，这些和Unity版本有关
    /// </summary>
    static class BravoRia
    {
        public static UnityWebRequest GetTexture(string path)
        {
            // A relative or malformed path makes the Uri constructor throw UriFormatException
            // before any request is created.
            Uri uri = new Uri(path);
            return UnityWebRequestTexture.GetTexture(LocalPath(uri.ToString()));
        }


        public static UnityWebRequest GetAudioClip(string path, UnityEngine.AudioType type)
        {
            Uri uri = new Uri(path);
            return UnityWebRequestMultimedia.GetAudioClip(LocalPath(uri.ToString()), type);
        }

        public static UnityWebRequest Get(string path)
        {
            Uri uri = new Uri(path);
            return UnityWebRequest.Get(LocalPath(uri.ToString()));
        }

        static string LocalPath(string path)
        {
            return path;
        }
    }
}
