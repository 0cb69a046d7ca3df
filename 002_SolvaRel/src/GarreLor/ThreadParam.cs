/*
 * Bundles a list of BasicModel entries, a GetCheckedFilesFinish callback and a duplicate flag into
 * one object, keeping a reference to the caller's list.
 */
using System.Collections.Generic;

namespace GarreLor
{
    internal class ThreadParam
    {
        public List<BasicModel> _listFiles;
        public GetCheckedFilesFinish _finish;
        public bool _bDuplicate;
        public ThreadParam(List<BasicModel> listFiles,GetCheckedFilesFinish finish,bool bDuplicate)
        {
            _listFiles = new List<BasicModel>();
            _listFiles = listFiles;
            _finish = finish;
            _bDuplicate = bDuplicate;
        }
    }
}
