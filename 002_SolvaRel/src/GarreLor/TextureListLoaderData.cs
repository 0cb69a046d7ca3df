/*
 * Loads every Texture from an asset bundle file. TextureListLoader reads the file with WWW in a
 * coroutine, takes out all the textures, unloads the bundle and keeps both the textures and the
 * raw bytes. GetLoaderData then copies them into a TextureListLoaderData, whose Get returns the
 * array.
 */
using System;
using System.Collections;
using SolvaRel.Common;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;
using GarreLor;

namespace GarreLor
{
    class TextureListLoaderData : ResLoaderData
    {
        public Texture[] texArray;

        public override object Get()
        {
            return texArray;
        }
    }

    class TextureListLoader : ResLoader
    {
        protected Texture[] texArray = null;
        WWW www = null;
        public TextureListLoader()
        {
            resLoaderData = new TextureListLoaderData();
        }

        public override LoaderResType GetResType()
        {
            return LoaderResType.TextureList;
        }

        /// <summary>
        /// Reports the WWW progress once the request exists; before that it returns the base
        /// loader's value.
        /// </summary>
        public override float GetLoaderProgress()
        {
            if(www != null)
                return www.progress;

            return base.GetLoaderProgress();
        }

        public override void LoadResource(string path, DelegateLoadFinished dgLoadFinished)
        {
            SetDelegate(path, dgLoadFinished);
            // ResLoaderFinish is passed in as the completion, and the coroutine calls it on every
            // exit, failures included.
            CoroutineCenter.StartCoroutine(AsycLoadTextureList(path, ResLoaderFinish));
        }

        protected IEnumerator AsycLoadTextureList(string path, Action textureListLoadFinish)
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
                textureListLoadFinish?.Invoke();
                yield break;
            }
            yield return www;
            try
            {
                // A file that is not an asset bundle gives a null assetBundle, so the next line
                // throws and the catch finishes with texArray still null.
                AssetBundle assetbundle = www.assetBundle;
                texArray = assetbundle.LoadAllAssets<Texture>();
                // Unload(false) frees the bundle but keeps the textures loaded from it.
                assetbundle.Unload(false);
                m_data = www.bytes;
                www.Dispose();
            }
            catch(Exception ex)
            {
                MyDebug.Log("load: " + path + " error", LogType.Error);
                textureListLoadFinish?.Invoke();
                yield break;
            }

            textureListLoadFinish?.Invoke();
        }

        protected override void GetLoaderData()
        {
            base.GetLoaderData();
            TextureListLoaderData tld = resLoaderData as TextureListLoaderData;
            tld.data = m_data;
            tld.texArray = texArray;
            // Only a missing texture array counts as an error; the bytes are copied whether or not
            // they are present.
            if(texArray == null)
            {
                tld.errorMsg = "Texture array is null";
            }
        }
    }
}
