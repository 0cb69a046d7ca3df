using SolvaRel.Common;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GarreLor
{
    /// <summary>
    /// String 资源类型
    /// </summary>
   internal class StringLoaderData : ResLoaderData
    {
        public string text;
        public override object Get()
        {
            return text;
        }
    }

    /// <summary>
    /// String 通用加载器
    /// </summary>
   internal class StringLoader : ResLoader
    {
        /// <summary>
        /// Stays null when the request cannot be created or fails.
        /// </summary>
        protected string m_Text;
        public override LoaderResType GetResType()
        {
            return LoaderResType.Text;
        }
        WWW www = null;

        public StringLoader()
        {
            resLoaderData = new StringLoaderData();
        }

        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            StringLoaderData sLoader = resLoaderData as StringLoaderData;
            if (sLoader != null)
            {
                sLoader.text = m_Text;
                // Empty text counts as an error just like a failed load, so reading an empty file
                // reports "m_Text is null".
                if (string.IsNullOrEmpty(m_Text))
                {
                    sLoader.errorMsg = "m_Text is null";
                }
                else
                {
                    sLoader.errorMsg = "";
                }
            }
        }

        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            CoroutineCenter.StartCoroutine(AyscLoaderString(path, ResLoaderFinish));
        }

        IEnumerator AyscLoaderString(string path, System.Action stringLoaderFinish)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    if (!path.Contains("jar:file") && !path.Contains("file://"))
                    {
                        path = "file://" + path;
                    }
                }
                if (Application.platform == RuntimePlatform.IPhonePlayer)
                {
                    if (!path.Contains("file://"))
                    {
                        path = "file://" + path;
                    }
                }
                // Only creating the WWW is guarded; on an exception the finish action still runs
                // and the text stays null.
                try
                {
                    www = new WWW(path);
                }
                catch
                {
                    MyDebug.Log("load: " + path + " error", LogType.Error);
                    if (stringLoaderFinish != null)
                    {
                        stringLoaderFinish();
                    }
                    yield break;
                }

                yield return www;
                // The text is read whatever the outcome of the wait, then the WWW is disposed.
                m_Text = www.text;
                www.Dispose();

            }
            else
            {
                try
                {
                    m_ubr = BravoRia.Get(path);
                }
                catch
                {
                    MyDebug.Log("load: " + path + " error", LogType.Error);
                    if (stringLoaderFinish != null)
                    {
                        stringLoaderFinish();
                    }
                    yield break;
                }
                yield return m_ubr.SendWebRequest();
                // The text is read only when the request succeeded; a failed request leaves it
                // null, which GetLoaderData reports as an error.
                if (m_ubr.downloadHandler != null && string.IsNullOrEmpty(m_ubr.error))
                {
                    m_Text = m_ubr.downloadHandler.text;
                }
                // Disposed only after the text has been copied out.
                m_ubr.Dispose();
            }
            // Reached by both branches when the request was created, so the callback runs once per
            // load.
            if (stringLoaderFinish != null)
            {
                stringLoaderFinish();
            }
        }
    }
}
