/*
 * Formats log lines as an optional bracketed SDKVersion, a timestamp to hundredths of a second,
 * the given file and function names, then the message, and sends them to the Unity console. Only
 * Log is gated by Enable, which starts false; Warning and Error always print.
 */
using System;
using UnityEngine;

namespace nd
{
    public static class NDLog
    {
        public static bool Enable = false;
        public static string SDKVersion = "";
        public static void Log(string str, string fileName, string funcName)
        {
            if (Enable)
            {
                // The "ff" field shows hundredths, so 345 ms past a second prints as 34.
                String time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ff");
                // An empty SDKVersion drops the bracket entirely, so the line starts with the
                // timestamp.
                string sdkVerStr = string.IsNullOrEmpty(SDKVersion) ? "" : string.Format("[{0}]", SDKVersion);
                Debug.LogFormat("{4}{0} -- [{1}] {2}(): {3}", time, fileName, funcName, str, sdkVerStr);
            }
        }
        public static void Warning(string str, string fileName, string funcName)
        {
            String time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ff");
            string sdkVerStr = string.IsNullOrEmpty(SDKVersion) ? "" : string.Format("[{0}]", SDKVersion);
            Debug.LogWarningFormat("{4}{0} -- [{1}] {2}(): {3}", time, fileName, funcName, str, sdkVerStr);
        }
        public static void Error(string str, string fileName, string funcName)
        {
            String time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss:ff");
            string sdkVerStr = string.IsNullOrEmpty(SDKVersion) ? "" : string.Format("[{0}]", SDKVersion);
            Debug.LogErrorFormat("{4}{0} -- [{1}] {2}(): {3}", time, fileName, funcName, str, sdkVerStr);
        }
    }
}
