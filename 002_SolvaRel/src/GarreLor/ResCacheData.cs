/*
 * Holds one cache record as text fields for the XML description and decides whether it matches a
 * requested model.
 */
using System;

namespace GarreLor
{
    class ResCacheData
    {
        public string m_TaskID { get; set; }
        public string m_ResID { set; get; }
        public string m_LodValue { set; get; }
        public string m_Category { set; get; }
        public string m_Platform { set; get; }
        public string m_FilePath { set; get; }
        public string m_Version { set; get; }
        public DateTime m_CreateTime { set; get; }
        public string m_MD5 { set; get; }
        public bool m_IsLogo { set; get; }
        public bool m_IsLocal { set; get; }
        public string m_Style { set; get; }
        //精准匹配 
        public bool ExactMatch(BasicModel model)
        {
            bool isEquals = false;
            // An empty Category on the model is overwritten with "NONE" before the comparison, so
            // the caller's model is changed.
            if (string.IsNullOrEmpty(model.Category))
            {
                model.Category = "NONE";
            }
            // Style and LOD are compared as exact enum names, so record text in a different case
            // does not match.
            if (m_ResID == model.ResourceId  && m_Style == model.resStyle.ToString() && m_LodValue == model.Lod.ToString() && m_Category == model.Category)
            {
                isEquals = true;
            }
            return isEquals;
        }
        //模糊匹配
        public bool FuzzyMatch(BasicModel model)
        {
            bool isEquals = false;
            // Matches on the resource ID alone.
            if (model.ResourceId == m_ResID)
            {
                isEquals = true;
            }
            return isEquals;
        }
    }
}
