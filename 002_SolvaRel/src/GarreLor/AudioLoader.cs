using SolvaRel.Common;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace GarreLor
{
    /// <summary>
    /// Audio 资源类型加载器
    /// </summary>
   internal class AudioLoaderData : ResLoaderData
    {
        public AudioClip audioClip;
        public override object Get()
        {
            return audioClip;
        }
    }
    
    /// <summary>
    /// Audio 通用加载器
    /// </summary>
   internal class AudioLoader : ResLoader
    {
        public override LoaderResType GetResType()
        {
            return LoaderResType.AudioClip;
        }
        AudioClip m_AudioClip = null;
        /// <summary>
        /// Separate from ResLoader's own WWW field; GetLoaderProgress here reads this one first.
        /// </summary>
        WWW www = null;

        public AudioLoader()
        {
            resLoaderData = new AudioLoaderData();
        }

        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            // ResLoaderFinish is passed as the finish action, so the callback runs once whichever
            // branch ends the coroutine.
            CoroutineCenter.StartCoroutine(AyscLoaderAudioClip(path, ResLoaderFinish));
        }

        protected override void ResLoaderFinish()
        {
            AudioClipLoaderFinish();
        }

        void AudioClipLoaderFinish()
        {
            ExecuteDelegate();
        }

        public override float GetLoaderProgress()
        {
            if (www != null)
            {
                return www.progress;
            }
            return base.GetLoaderProgress();
        }
        IEnumerator AyscLoaderAudioClip(string path, System.Action audioLoaderFinish)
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

                // ToLower makes the match case-insensitive; a path ending in neither .mp3 nor .ogg
                // starts no request and finishes with a null clip.
                if (path.ToLower().EndsWith(".mp3"))
                {
                    // The try covers only creating the request; on an exception the finish action
                    // still runs, so GetLoaderData records the missing clip.
                    try
                    {
                        www = new WWW(path);
                    }
                    catch
                    {
                        MyDebug.Log("load: " + path + " error", LogType.Error);
                        if (audioLoaderFinish != null)
                        {
                            audioLoaderFinish();
                        }
                        yield break;
                    }
                    yield return www;
                    m_AudioClip = www.GetAudioClip();
                    www.Dispose();
                }
                else if (path.ToLower().EndsWith(".ogg"))
                {
                    AudioType type = AudioType.OGGVORBIS;
                    try
                    {
                        m_ubr = BravoRia.GetAudioClip(path, type);
                    }
                    catch
                    {
                        MyDebug.Log("load: " + path + " error", LogType.Error);
                        if (audioLoaderFinish != null)
                        {
                            audioLoaderFinish();
                        }
                        yield break;
                    }
                    yield return m_ubr.SendWebRequest();
                    // The cast assumes BravoRia.GetAudioClip attaches a
                    // DownloadHandlerAudioClip.
                    DownloadHandlerAudioClip handler = (DownloadHandlerAudioClip)m_ubr.downloadHandler;
                    if (handler != null)
                    {
                        m_AudioClip = handler.audioClip;
                    }
                }

            }
            else
            {
                // Any extension other than .wav, .mp3 included, is requested as OGGVORBIS.
                AudioType type = AudioType.OGGVORBIS;
                if (path.ToLower().EndsWith(".ogg")) type = AudioType.OGGVORBIS;
                else if (path.ToLower().EndsWith(".wav")) type = AudioType.WAV;
                try
                {
                    m_ubr = BravoRia.GetAudioClip(path, type);
                }
                catch
                {
                    MyDebug.Log("load: " + path + " error", LogType.Error);
                    if (audioLoaderFinish != null)
                    {
                        audioLoaderFinish();
                    }
                    yield break;
                }
                yield return m_ubr.SendWebRequest();
                DownloadHandlerAudioClip handler = (DownloadHandlerAudioClip)m_ubr.downloadHandler;
                if (handler != null)
                {
                    m_AudioClip = handler.audioClip;
                }
            }

            if (audioLoaderFinish != null)
            {
                audioLoaderFinish();
            }
        }

        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            AudioLoaderData audioLoaderData = resLoaderData as AudioLoaderData;
            if (audioLoaderData != null)
            {
                audioLoaderData.audioClip = m_AudioClip;
                // Only a null clip sets an error; a loaded clip leaves errorMsg as it was, which
                // is empty unless set earlier.
                if (m_AudioClip == null)
                {
                    audioLoaderData.errorMsg = "m_AudioClip is null";
                }
            }
        }
    }

}
