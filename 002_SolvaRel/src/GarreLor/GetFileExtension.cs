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
            // Splits at the last dot of the name, so "a.b.fbx" yields ".fbx"; with no dot it is empty.
            _lastDotIndex = _fileName.LastIndexOf(".");
            if (_lastDotIndex < 0)
                _lastDotIndex = _fileName.Length;
            _fileFormat = _fileName.Substring(_lastDotIndex, _fileName.Length - _lastDotIndex);
            return _fileFormat;
        }

       
    }
}
