/*
 * Plain data holder for a byte total kept as a double, plus two status flags.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.IO.Compression;

namespace GarreLor
{
    internal class ResFileSizeData
    {
        public double bytes;
        public bool isSuccess;
        public bool bCountCorrect;

        /// <summary>
        /// Both flags start true and the total starts at zero.
        /// </summary>
        public ResFileSizeData()
        {
            isSuccess = true;
            bCountCorrect = true;
            bytes = 0;
        }
    }
}
