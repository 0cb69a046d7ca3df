namespace GarreLor
{
    /// <summary>
    /// 获取文件后缀名
    /// </summary>
    static class GetFileExtension
    {
        public static string GetExtensionName(this string filePath)
        {
            int _lastDotIndex;
            string _fileName;
            string _fileFormat;
            // Falls back to a backslash only when no forward slash is found, or one sits at index
            // 0.
            _lastDotIndex = System.Math.Max(filePath.LastIndexOf("/"), 0);
            if (_lastDotIndex == 0)
            {
                _lastDotIndex = System.Math.Max(filePath.LastIndexOf("\\"), 0);
            }
            _fileName = filePath.Substring(_lastDotIndex, filePath.Length - _lastDotIndex);
            // Splits at the first dot of the name, so "a.b.fbx" yields ".b.fbx"; with no dot the
            // whole name, slash included, is returned.
            _lastDotIndex = System.Math.Max(_fileName.IndexOf("."), 0);
            _fileFormat = _fileName.Substring(_lastDotIndex, _fileName.Length - _lastDotIndex);
            return _fileFormat;
        }

       
    }
}
