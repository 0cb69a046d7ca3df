/*
 * Loads a single image file into a Texture2D. TextureLoader reads the file with WWW in a coroutine
 * and decodes it: TGA files go through TGALoader, and other formats through Texture2D.LoadImage.
 * It keeps the raw bytes, and GetLoaderData copies the texture and bytes into a TextureLoaderData,
 * whose Get returns the texture.
 */
using System;
using System.Collections;
using SolvaRel.Common;
using Image = UnityEngine.UI.Image;
using UnityEngine;
using UnityEngine.Networking;
using GarreLor;

namespace GarreLor
{
    class TextureLoaderData : ResLoaderData
    {
        public Texture2D texture;

        public override object Get()
        {
            return texture;
        }
    }

    class TextureLoader : ResLoader
    {
        protected Texture2D m_Texture = null;


        WWW www = null;
        public TextureLoader()
        {
            resLoaderData = new TextureLoaderData();
        }

        public override LoaderResType GetResType()
        {
            return LoaderResType.Texture2D;
        }

        /// <summary>
        /// Polls the WWW request once it exists; otherwise it returns the base loader's progress.
        /// </summary>
        public override float GetLoaderProgress()
        {
            if (www != null)
                return www.progress;

            return base.GetLoaderProgress();
        }

        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            CoroutineCenter.StartCoroutine(AsycLoaderTexture(path, ResLoaderFinish));
        }

        protected IEnumerator AsycLoaderTexture(string path, Action textureLoaderFinish)
        {
            string strPath = path;
            if (Application.platform == RuntimePlatform.Android)
            {
                if (!path.Contains("jar:file") && !path.Contains("file://"))
                {
                    strPath = "file://" + path;
                }
            }
            else
            {
                //win和mac直接直接从sdcard下读取
                strPath = "file:///" + path;
            }
            try
            {
                www = new WWW(strPath);
            }
            catch
            {
                MyDebug.Log("load: " + path + " error", LogType.Error);
                textureLoaderFinish?.Invoke();
                yield break;
            }
            yield return www;

            try
            {
                // The extension test ignores case, so a.TGA and a.tga both go through TGALoader,
                // which takes the raw bytes.
                if (path.ToLower().EndsWith(".tga"))
                {
                    m_Texture = TGALoader.LoadTGA(www.bytes);
                }
                else
                {
                    // www.texture makes a new texture on each read, so it is read once; LoadImage
                    // then replaces its contents with the encoded bytes.
                    m_Texture = www.texture;
                    m_Texture.LoadImage(www.bytes);
                }
                m_data = www.bytes;
                www.Dispose();
            }
            catch (Exception ex)
            {
                // A failure still runs the completion, so the caller always gets an answer; m_data
                // is assigned only after decoding succeeds.
                MyDebug.Log("load: " + path + " error", LogType.Error);
                textureLoaderFinish?.Invoke();
                yield break;
            }

            textureLoaderFinish?.Invoke();
        }

        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            TextureLoaderData tld = resLoaderData as TextureLoaderData;
            if (tld != null)
            {
                tld.texture = m_Texture;
                tld.data = m_data;
                // A missing texture or missing bytes marks the result as failed.
                if (m_Texture == null || m_data == null)
                {
                    tld.errorMsg = "m_Texture is null";
                }
            }
        }
    }
}
