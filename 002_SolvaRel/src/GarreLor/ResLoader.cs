/*
 * Base loader that reads a file into bytes with a coroutine and reports the outcome through a
 * ResLoaderData object. LoadResource stores the callback and path via SetDelegate. AsycByteLoader
 * then fetches the file with WWW on Android and iOS or with BravoRia.Get elsewhere, and calls
 * ResLoaderFinish. ExecuteDelegate calls GetLoaderData, which subclasses override (calling base
 * first) to add their own result type, and passes that same data object to the callback.
 */
using SolvaRel.Common;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GarreLor
{
    /// <summary>
    /// 返回的资源类型
    /// </summary>
    public class ResLoaderData
    {
        /// <summary>
        /// Filled from m_data by GetLoaderData; Get returns it unless a subclass returns another
        /// field.
        /// </summary>
        public byte[] data;
        public virtual object Get()
        {
            return data;
        }
        /// <summary>
        /// Returns the default Scene unless a scene loader overrides it.
        /// </summary>
        public virtual UnityEngine.SceneManagement.Scene GetScene()
        {
            return default(UnityEngine.SceneManagement.Scene);
        }
        public string errorMsg = "";
        public string filePath = string.Empty;
    }

    /// <summary>
    /// 所有资源加载器的基类 byte
    /// </summary>
    internal class ResLoader : IResLoader
    {
        //资源加载器的数据基类
        protected ResLoaderData resLoaderData;
        //资源的byte数据
        protected byte[] m_data;
        //加载资源加载完成后的回调
        protected DelegateLoadFinished delegateLoadFinished = null;

        //use webrequest
        protected UnityWebRequest m_ubr = null;

        //use WWW
        WWW www = null;
        /// <summary>
        /// Subclasses replace resLoaderData in their own constructors with their data type.
        /// </summary>
        public ResLoader()
        {
            resLoaderData = new ResLoaderData();
        }

        /// <summary>
        /// WWW progress is checked before the web request; with neither started the result is 0.
        /// </summary>
        public virtual float GetLoaderProgress()
        {
            if (www != null)
            {
                return www.progress;
            }
            else if (m_ubr != null)
            {
                return m_ubr.downloadProgress;
            }
            return 0;
        }
        public virtual LoaderResType GetResType()
        {
            return LoaderResType.None;
        }

        /// <summary>
        /// Must run before loading starts, since ExecuteDelegate later uses the stored callback and
        /// the data keeps this path.
        /// </summary>
        protected void SetDelegate(string filePath, DelegateLoadFinished dgLoadFinished)
        {
            delegateLoadFinished = dgLoadFinished;

            if (resLoaderData != null)
            {
                resLoaderData.filePath = filePath;
            }
        }

        /// <summary>
        /// 加载文件路径给定的资源 
        /// </summary>
        /// <param name="path">资源加载的全路径,且带文件后缀如：D:/Texture.png /ziyuan/Texture.png</param>
        public virtual void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            CoroutineCenter.StartCoroutine(AsycByteLoader(path, ResLoaderFinish));
        }

        protected IEnumerator AsycByteLoader(string path, Action byteLoderFinish)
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
                // and the data stays null.
                try
                {
                    www = new WWW(path);
                }
                catch
                {
                    MyDebug.Log("load: " + path + " error", LogType.Error);

                    if (byteLoderFinish != null)
                    {
                        byteLoderFinish();
                     }
                    yield break;
                }
                yield return www;
                // Bytes are read after the wait whatever its outcome; errorMsg is not set on this
                // branch.
                m_data = www.bytes;
                www.Dispose();
                if (byteLoderFinish != null)
                {
                    byteLoderFinish();
                }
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
                    if (byteLoderFinish != null)
                    {
                        byteLoderFinish();
                    }
                    yield break;
                }
                yield return m_ubr.SendWebRequest();
                // On failure the request error goes into errorMsg and m_data keeps its earlier
                // value.
                if (string.IsNullOrEmpty(m_ubr.error))
                {
                    // The cast assumes BravoRia.Get attaches a DownloadHandlerBuffer.
                    DownloadHandlerBuffer handler = (DownloadHandlerBuffer)m_ubr.downloadHandler;
                    m_data = handler.data;
                }
                else
                {
                    resLoaderData.errorMsg = m_ubr.error;
                }
                m_ubr.Dispose();
                if (byteLoderFinish != null)
                {
                    byteLoderFinish();
                }
            }
        }

        protected virtual void GetLoaderData()
        {
            if (resLoaderData != null)
            {
                resLoaderData.data = m_data;
            }
        }
        protected virtual void ResLoaderFinish()
        {
            ExecuteDelegate();
        }

        protected virtual void ExecuteDelegate()
        {
            // Data is filled before the callback so the callback sees the result; with a null
            // callback the data is still filled.
            GetLoaderData();
            if (delegateLoadFinished != null)
            {
                delegateLoadFinished(resLoaderData);
            }
        }
    }
}
