/*
 * Turns a Guid into a 22-character string and back, using Base64 with '/' and '+' swapped for '_'
 * and '-'.
 */
using System;
using UnityEngine;

namespace SolvaRel.Common
{
    /// <summary>
    /// 去除guid括号以及中划线
    /// </summary>
    static class GuidEncoder
    {
        public static string Encode(Guid guid)
        {
            var enc = Convert.ToBase64String(guid.ToByteArray());
            Debug.Log("enc:" + enc);
            enc = enc.Replace("/", "_");
            enc = enc.Replace("+", "-");
            // 16 bytes encode to 24 Base64 characters whose last two are always '=' padding, so
            // the first 22 keep all the data.
            return enc.Substring(0,22); // Remove the trailing ==
        }

        public static Guid Decode(string encoded)
        {
            encoded = encoded.Replace("_", "/");
            encoded = encoded.Replace("-", "+");
            var buffer = Convert.FromBase64String(encoded + "=="); // Add removed ==
            return new Guid(buffer);
        }
        
    }
}
