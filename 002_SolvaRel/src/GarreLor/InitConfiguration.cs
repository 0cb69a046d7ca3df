/*
 * Loads environment settings from ResFactory/ResManagerConfig.json and keeps them in public
 * fields. ReadDataFromConfig first reads the file text, through a WWW request inside the Android
 * package or from streamingAssetsPath elsewhere. It then deserializes the text into jsonData,
 * takes the hosts from the first Env entry and fills the cache and update flags. SetProductInfo
 * can later pick hosts for a named Env entry from the same jsonData, so ReadDataFromConfig must
 * run first. Both paths choose key set "1" or "2" and pass it to TenantInfoMgr.
 */
using System.Text;
using System.IO;
using Newtonsoft.Json.Linq;
using SolvaRel.Json;

namespace GarreLor
{
    public class InitConfiguration
    {
        /// <summary>
        /// The constructor sets this to "", and no method here assigns it otherwise.
        /// </summary>
        public string CachePath;
        public string CsHost;
        public string ServerHost;
        public string DbName;
        public bool IsOffline;
        /// <summary>
        /// These flags stay as the raw JSON strings and are not parsed to bool; ParseConfigData
        /// only checks that they are non-empty.
        /// </summary>
        public string IsUseConfigCache;
        public string ConfigCache;
        public string IsNeedCheckUpdate;
        /// <summary>
        /// Holds "1" or "2" after a successful parse or a SetProductInfo match, and is the same
        /// value passed to TenantInfoMgr.SetAKkeySKkey.
        /// </summary>
        public string AkSkKey;
        /// <summary>
        /// Null until ParseConfigData runs; SetProductInfo refuses to work while it is null.
        /// </summary>
        public EnvConfigData jsonData;

        /// <summary>
        /// IsNeedCheckUpdate and jsonData are not set here, so they stay null until ParseConfigData
        /// assigns them.
        /// </summary>
        public InitConfiguration()
        {
            CachePath = "";
            CsHost = "";
            ServerHost = "";
            DbName = "";
            IsOffline = false;
            IsUseConfigCache = "";
            ConfigCache = "";
            AkSkKey = "";
        }
    
        /// <summary>
        /// Copies the host, path and flag fields into a new instance. DbName, AkSkKey and jsonData
        /// are not copied, so the copy keeps "" for the first two and null for jsonData.
        /// </summary>
        public InitConfiguration GetCurrentConfig()
        {
            InitConfiguration currentConfig = new InitConfiguration();
            currentConfig.CachePath = CachePath;
            currentConfig.CsHost = CsHost;
            currentConfig.ServerHost = ServerHost;
            currentConfig.IsOffline = IsOffline;
            currentConfig.IsUseConfigCache = IsUseConfigCache;
            currentConfig.ConfigCache = ConfigCache;
            currentConfig.IsNeedCheckUpdate = IsNeedCheckUpdate;

            return currentConfig;
        }

        /// <summary>
        /// Returns false at the first failing step. After a false return from the data step,
        /// jsonData and some host fields may already be set.
        /// </summary>
        public bool ReadDataFromConfig()
        {
            string strJson = "";
            //read config data from configfile
            if (!ParseConfigFile(out strJson))
            {
                return false;
            }

            if (!ParseConfigData(strJson))
            {
                return false;
            }
            return true;
        }

        //应用配置参数
        public void SetMaxThread()
        {
            // Caps concurrent downloads at 5 on Android and iOS players, and at 10 on every other
            // platform, including editors.
            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android || UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
            {
                ResFactory.Instance.SetMaxDownloadThread(5);
            }
            else
            {
                ResFactory.Instance.SetMaxDownloadThread(10);
            }
        }

        /// <summary>
        /// Looks up hosts by exact key; quanonexHost and csHost are always assigned, as empty strings on
        /// any failure.
        /// </summary>
        public bool SetProductInfo(string jsonKey, out string quanonexHost, out string csHost)
        {
            // Null here means ReadDataFromConfig has not run or its deserialization failed.
            if (null == jsonData)
            {
                quanonexHost = "";
                csHost = "";
                MyDebug.Log("初始化失败 ，配置文件中解析的Json数据解析失败，请检查配置文件Json数据", LogType.Error);
                return false;
            }

            //匹配关系简单化
            if (jsonData.Env.Count == 0)
            {
                quanonexHost = "";
                csHost = "";
                MyDebug.Log("配置文件中解析的Json数据ProductInfo个数为0，请检查配置文件Json数据", LogType.Error);
                return false;
            }

            // These stay empty when no key compares equal to jsonKey, which then fails the
            // empty-host check below.
            string tempndrhost = "";
            string tempcshost = "";
            foreach (var keyValuePair in jsonData.Env)
            {
                if (keyValuePair.Key.CompareTo(jsonKey) == 0)
                {
                    var valueData = keyValuePair.Value;
                    tempndrhost = valueData.ndrhost;
                    tempcshost = valueData.cshost;
                    // Only the "Pre_Product" key selects key set "2"; every other key selects "1".
                    // The mark is kept with the keys, as ParseConfigData does, so GetMarkKey reports
                    // the set in use.
                    if (keyValuePair.Key.CompareTo("Pre_Product") == 0)
                    {
                        AkSkKey = "2";
                    }
                    else
                    {
                        AkSkKey = "1";
                    }
                    TenantInfoMgr.Instance.SetAKkeySKkey(AkSkKey);

                    // Stops at the first match, so only the first matching entry is used.
                    break;
                }
            }

            quanonexHost = tempndrhost;
            csHost = tempcshost;

            // Also reached when no key matched, because both temps are still empty; in that case
            // AkSkKey and TenantInfoMgr are left unchanged.
            if (string.IsNullOrEmpty(tempndrhost) || string.IsNullOrEmpty(tempcshost))
            {
                MyDebug.Log("配置文件中解析的Json数据 QuanonexHost  ||  CsHost 为空 || 找不到匹配的字段，请检查配置文件Json数据", LogType.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the platform-specific path to the bundled config file and returns its text.
        /// Android assets sit inside the package and are fetched through a jar:file URL with WWW
        /// rather than through File.
        /// </summary>
        private bool ParseConfigFile(out string strJson)
        {
            strJson = "";
            string configpath = "";
            string fileName = "ResFactory/ResManagerConfig.json";

            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
            {
                configpath = "jar:file://" + UnityEngine.Application.dataPath + "!/assets/";
                string configPath = configpath + fileName;
                try
                {
                    UnityEngine.WWW ReadEnvdata = new UnityEngine.WWW(configPath);
                    // Spins on the calling thread until the request completes, so the method hands
                    // back the text synchronously.
                    while (!ReadEnvdata.isDone) { }
                    strJson = ReadEnvdata.text;
                    ReadEnvdata.Dispose();
                }
                catch (System.Exception ex)
                {
                    string strInfo = string.Format("解析配置文件错误 Path = [{0}], Err = [{1}]", configPath, ex.Message);
                    MyDebug.Log(strInfo, LogType.Error);
                    return false;
                }

            }
            else //default way for PC, IOS
            {
                configpath = UnityEngine.Application.streamingAssetsPath + "/";
                string configPath = configpath + fileName;
                // A missing file returns false, with strJson left as "".
                if (File.Exists(configPath))
                {
                    strJson = File.ReadAllText(configPath, Encoding.UTF8);
                }
                else
                {
                    MyDebug.Log(configPath + " is not exist", LogType.Error);
                    return false;
                }
            }

            return true;
        }

        private bool ParseConfigData(string strJson)
        {
            try
            {
                jsonData = new EnvConfigData();
                jsonData = JsonUtility.FromJson<EnvConfigData>(strJson);
                if (null == jsonData)
                {
                    return false;
                }

                
                // With an empty Env the loop never runs, so the hosts come from a freshly
                // constructed AddressHost and tempajsonKey stays "".
                AddressHost addressHost = new AddressHost();
                string tempajsonKey = "";
                foreach (var keyValuePair in jsonData.Env)
                {
                    tempajsonKey = keyValuePair.Key;
                    addressHost = keyValuePair.Value;
                    // The break keeps only the first entry, and that entry's key later decides
                    // AkSkKey.
                    break;
                }

                ServerHost = addressHost.ndrhost;
                CsHost = addressHost.cshost;

                if (string.IsNullOrEmpty(ServerHost))
                {
                    return false;
                }
                if (string.IsNullOrEmpty(CsHost))
                {
                    return false;
                }

                // Each required string that is null or empty makes the method return false, and
                // fields already assigned above stay as they are.
                IsUseConfigCache = jsonData.UseConfigCache;
                if (string.IsNullOrEmpty(IsUseConfigCache))
                {
                    return false;
                }

                ConfigCache = jsonData.Cache;
                if (string.IsNullOrEmpty(ConfigCache))
                {
                    return false;
                }

                //转路径
                ConfigCache = UseConfigCache(ConfigCache);

                IsNeedCheckUpdate = jsonData.IsneedCheckUpdate;
                if (string.IsNullOrEmpty(IsNeedCheckUpdate))
                {
                    return false;
                }

                // Same rule as in SetProductInfo: "Pre_Product" gives "2" and any other first key
                // gives "1".
                if (tempajsonKey.CompareTo("Pre_Product") == 0)
                {
                    AkSkKey = "2";
                }
                else
                {
                    AkSkKey = "1";
                }
                TenantInfoMgr.Instance.SetAKkeySKkey(AkSkKey);
            }
            catch (System.Exception ex)
            {
                // Any exception thrown by deserialization or by TenantInfoMgr is logged here and
                // turned into false.
                MyDebug.Log("解析配置文件数据错误 " + ex.Message, LogType.Error);
                return false;
            }
            return true;
        }

        //desc: config cache path, set default
        private string UseConfigCache(string configCache)
        {
            string strCache = "";

            // Matches exact strings only. For example, "Application.dataPath" becomes dataPath +
            // "/", while "D:/cache/" passes through unchanged and gets no slash added.
            switch (configCache)
            {
                case "Application.dataPath":
                    {
                        strCache = UnityEngine.Application.dataPath + "/";
                        break;
                    }
                case "Application.streamingAssetsPath":
                    {
                        strCache = UnityEngine.Application.streamingAssetsPath + "/";
                        break;
                    }
                case "Application.persistentDataPath":
                    {
                        strCache = UnityEngine.Application.persistentDataPath + "/";
                        break;
                    }
                case "Application.temporaryCachePath":
                    {
                        strCache = UnityEngine.Application.temporaryCachePath + "/";
                        break;
                    }
                default:
                    {
                        strCache = configCache;
                        break;
                    }
            }

            return strCache;
        }

        //desc: config json config
        private string GetConfigValue(JObject json, string key)
        {
            // Returns "" and logs an error when the key is absent. A present token is returned
            // through ToString, so an object or array comes back as JSON text.
            string strValue = "";
            var jToken = json[key];
            if (null != jToken)
            {
                strValue = jToken.ToString();
            }
            else
            {
                string strInfo = string.Format("解析配置文件出错， {0} 配置项异常，请确认配置是否正确", key);
                MyDebug.Log(strInfo, LogType.Error);
            }

            return strValue;
        }
    }
}
