/*
 * Saves and loads the resource cache list as an XML file named ResCacheData.xml under a given
 * folder. Writing builds a ResCacheDatas root with one Data element per ResCacheData, each field
 * as a child element. Reading walks those elements back into new objects. Both methods return the
 * exception message on failure and an empty string on success, so callers check the string instead
 * of catching. Reading replaces the platform of categorized entries with the running platform.
 */
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace GarreLor
{
    /// <summary>
    /// 资源缓存xml
    /// </summary>
    internal class ResCacheXmlParse
    {
        private const string XMLFile = "ResCacheData.xml";

        public ResCacheXmlParse()
        { }

        /// <summary>
        /// 保存资源缓存数据信息到xml
        /// </summary>
        public string WriteResCacheToXML(string destPath, List<ResCacheData> listResCache)
        {
            string error = "";
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                XmlElement rootNode = xmlDoc.CreateElement("ResCacheDatas");

                for (int i = 0; i < listResCache.Count; i++)
                {
                    ResCacheData resCacheData = listResCache[i];
                    XmlElement dataNode = xmlDoc.CreateElement("Data");

                    SetDataNode(xmlDoc, dataNode, "TaskID", resCacheData.m_TaskID);
                    SetDataNode(xmlDoc, dataNode, "ResID", resCacheData.m_ResID);
                    SetDataNode(xmlDoc, dataNode, "LodValue", resCacheData.m_LodValue);
                    SetDataNode(xmlDoc, dataNode, "Style", resCacheData.m_Style);
                    SetDataNode(xmlDoc, dataNode, "Category", resCacheData.m_Category);
                    SetDataNode(xmlDoc, dataNode, "Platform", resCacheData.m_Platform);
                    SetDataNode(xmlDoc, dataNode, "FilePath", resCacheData.m_FilePath);
                    SetDataNode(xmlDoc, dataNode, "Version", resCacheData.m_Version);
                    // Time is written with milliseconds, in the same pattern that GetDateTimeValue
                    // uses to read it back.
                    SetDataNode(xmlDoc, dataNode, "CreateTime", resCacheData.m_CreateTime.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                    SetDataNode(xmlDoc, dataNode, "MD5", resCacheData.m_MD5);
                    // Booleans are written as True or False by bool.ToString, which GetBoolValue
                    // reads back.
                    SetDataNode(xmlDoc, dataNode, "IsLogo", resCacheData.m_IsLogo.ToString());
                    SetDataNode(xmlDoc, dataNode, "IsLocal", resCacheData.m_IsLocal.ToString());

                    rootNode.AppendChild(dataNode);
                }

                xmlDoc.AppendChild(rootNode);
                string xmlPath = GetXmlFilePath(destPath);
                // Save replaces any existing file at that path.
                xmlDoc.Save(xmlPath);
            }
            catch(Exception e)
            {
                error = e.Message;
            }

            return error;
        }

        /// <summary>
        /// 从XML获取资源缓存信息
        /// </summary>
        public string ReadResCacheFromXML(string srcPath, out List<ResCacheData> listResCache)
        {
            string error = "";
            // The out list is created before any check, so callers get an empty list rather than
            // null on every failure.
            listResCache = new List<ResCacheData>();

            string xmlPath = GetXmlFilePath(srcPath);
            // A missing file is reported as an error message, without throwing.
            if (!File.Exists(xmlPath))
            {
                return "资源缓存信息文件不存在";
            }

            try
            {
                string platForm = UtilityMethod.GetPlatform();
                XmlDocument xmlDoc = new XmlDocument();
                // With no resolver, any external DTD or entity the file references is not fetched
                // while loading.
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(xmlPath);
                // A file without a ResCacheDatas root makes SelectSingleNode return null. The
                // resulting exception is caught, and its message is returned.
                XmlNodeList rootNode = xmlDoc.SelectSingleNode("ResCacheDatas").ChildNodes;

                foreach (XmlElement node in rootNode)
                {
                    ResCacheData resCacheData = new ResCacheData();
                    resCacheData.m_TaskID = GetCacheNode(node, "TaskID");
                    resCacheData.m_ResID = GetCacheNode(node, "ResID");
                    resCacheData.m_LodValue = GetCacheNode(node, "LodValue");
                    resCacheData.m_Style = GetCacheNode(node, "Style");
                    resCacheData.m_Category = GetCacheNode(node, "Category");
                    // Only entries whose category is NONE keep their stored platform. Every other
                    // category takes the running program's platform from
                    // UtilityMethod.GetPlatform.
                    if(resCacheData.m_Category == FileCategory.NONE.ToString())
                    {
                        resCacheData.m_Platform = GetCacheNode(node, "Platform");
                    }
                    else
                    {
                        resCacheData.m_Platform = platForm;
                    }
                    resCacheData.m_FilePath = GetCacheNode(node, "FilePath");
                    resCacheData.m_Version = GetCacheNode(node, "Version");
                    resCacheData.m_CreateTime = GetDateTimeValue(GetCacheNode(node, "CreateTime"));
                    resCacheData.m_MD5 = GetCacheNode(node, "MD5");
                    resCacheData.m_IsLogo = GetBoolValue(GetCacheNode(node, "IsLogo"));
                    resCacheData.m_IsLocal = GetBoolValue(GetCacheNode(node, "IsLocal"));

                    listResCache.Add(resCacheData);
                }
            }
            catch (Exception e)
            {
                error = e.Message;
            }
            
            return error;
        }

        /// <summary>
        /// 获取XML路径
        /// </summary>
        public string GetXmlFilePath(string destPath)
        {
            // Plain concatenation, so destPath must already end with a separator, e.g. cache/
            // gives cache/ResCacheData.xml.
            return destPath + XMLFile;
        }

        private void SetDataNode(XmlDocument xmlDoc, XmlElement xmlNode, string key, string value)
        {
            XmlElement ele = xmlDoc.CreateElement(key);
            ele.InnerText = value;
            xmlNode.AppendChild(ele);
        }

        private string GetCacheNode(XmlElement xmlNode, string key)
        {
            string value = "";
            // A missing child element reads as an empty string rather than null, so older files
            // lacking a field still load.
            XmlNode node = xmlNode.SelectSingleNode(key);
            if (node != null)
            {
                return node.InnerText;
            }

            return value;
        }

        private bool GetBoolValue(string strBOOL)
        {
            // Only the exact text False gives false. True, an empty or missing value, and any
            // other text all read as true.
            if (strBOOL == "False")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Parses with a format provider whose short date pattern matches the written time format.
        /// Text that Convert.ToDateTime cannot parse throws, which ends the whole read with that
        /// message.
        /// </summary>
        private DateTime GetDateTimeValue(string strTime)
        {
            DateTimeFormatInfo formatInfo = new DateTimeFormatInfo();
            formatInfo.ShortDatePattern = "yyyy-MM-dd HH:mm:ss.fff";
            return Convert.ToDateTime(strTime, formatInfo);
        }
    }
}
