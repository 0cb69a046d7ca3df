/*
 * Plain data holders for a file copy task: CopyFileParam carries a task ID, the _bCover flag, a
 * status, error text, progress and a list of CopyFileResult entries, each pairing a source model
 * with a destination path and MD5 text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GarreLor
{
    class CopyFileResult
    {
        public BasicModel _SourceRes;
        public string _DestResPath;
        public string _M5DCode;
        public string _GUID;

        /// <summary>
        /// _GUID is not set by this constructor and stays null until assigned.
        /// </summary>
        public CopyFileResult(BasicModel srcRes, string destRes, string md5)
        {
            _SourceRes = srcRes;
            _DestResPath = destRes;
            _M5DCode = md5;
        }
    }

    class CopyFileParam
    {
        public string _taskID;
        public bool _bCover = false;
        public CopyStatus _status;
        public List<CopyFileResult> _listResult = new List<CopyFileResult>();
        public string _errMsg = "";
        public float _progress = 0;
    }
}
