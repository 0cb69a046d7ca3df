using System.IO;

namespace GarreLor
{
    /// <summary>
    /// 本地资源信息
    /// </summary>
    public class LocalResInfo
    {
        /// <summary>
        /// 根据资源目录信息构造
        /// </summary>
        internal LocalResInfo(string filePath, LODValue lod, ResStyle resStype)
        {
            // Built from a directory scan; ID, category, platform and md5 stay unset until filled
            // in later.
            m_filePath = filePath;
            m_Lod = lod;
            m_resStyle = resStype;
        }

       
        /// <summary>
        /// Keeps the request's path as the source path; m_filePath is left null until a local file
        /// is assigned.
        /// </summary>
        internal LocalResInfo(BasicModel source)
        {
            m_ResourceId = source.ResourceId;
            m_SourceResPath = source.FilePath;
            m_Lod = source.Lod;
            m_resStyle = source.resStyle;
            m_Category = source.Category;
            m_Platform = source.Platform;
            m_Version = source.Version;
            m_bDuplicate = false;
        }
        /// <summary>
        /// 资源id
        /// </summary>
        public string m_ResourceId { get; set; }
        /// <summary>
        /// lod类型 
        /// </summary>
        public LODValue m_Lod { get; set; }
        /// <summary>
        /// 资源风格
        /// </summary>
        public ResStyle m_resStyle { get; set; }
        /// <summary>
        /// 资源生活类型 建筑 景观 或空
        /// </summary>
        public string m_Category { get; set; }
        /// <summary>
        /// 资源平台 PC VR或空
        /// </summary>
        public string m_Platform { get; set; }
        /// <summary>
        /// 资源版本 
        /// </summary>
        internal string m_Version { get; set; }
        /// <summary>
        /// 资源路径
        /// </summary>
        public string m_filePath { get; set; }
        /// <summary>
        /// 源资源路径（原始Item下文件）
        /// </summary>
        public string m_SourceResPath { get; set; }
        /// <summary>
        /// 资源md5值
        /// </summary>
        internal string m_md5 { get; set; }
        /// <summary>
        /// 资源是否为上一个版本拷贝
        /// </summary>
        public bool m_bDuplicate { get; set; }

        /// <summary>
        /// 判断完全等同 
        /// </summary>
        internal bool Equal(LocalResInfo other)
        {
            // Both files must exist on disk; otherwise the entries are never equal, even with
            // matching md5.
            if (File.Exists(m_filePath) == true && File.Exists(other.m_filePath) == true)
            {
                string extensionPath1 = GetFileExtension.GetExtensionName(m_filePath);
                string extensionPath2 = GetFileExtension.GetExtensionName(other.m_filePath);
                // Equal md5 alone is not enough: the extension from the last dot of the file name
                // must also match, e.g. ".fbx" vs ".fbx".
                if (m_md5 == other.m_md5 && extensionPath1.CompareTo(extensionPath2) == 0)  //md5校验码相同 并且后缀名相同
                {
                    return true;
                }
            }
            
            return false;
        }
    }
}
