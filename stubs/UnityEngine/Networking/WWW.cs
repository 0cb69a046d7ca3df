// Stand-in for the Unity engine (not the engine): the old WWW class, a GET UnityWebRequest that a
// coroutine can yield (a CustomYieldInstruction) and that gives its body as bytes, text, a texture,
// an asset bundle or an audio clip.
using System;
using System.Collections;
using System.IO;
using UnityEngine.Networking;

namespace UnityEngine
{
    /// <summary>A coroutine that yields it waits while keepWaiting is true.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        internal abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset() { }
    }

    [Obsolete("Use UnityWebRequest")]
    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest m_Request;
        private byte[] m_Bytes;
        private AssetBundle m_AssetBundle;

        public WWW(string url)
        {
            this.url = url;
            m_Request = UnityWebRequest.Get(url);
            m_Request.SendWebRequest();
        }

        internal string url { get; }

        public bool isDone => m_Request.isDone;

        internal override bool keepWaiting => !isDone;

        public float progress => m_Request.downloadProgress;

        public byte[] bytes => isDone ? m_Bytes ?? (m_Bytes = m_Request.downloadHandler.data) : Array.Empty<byte>();

        public string text => System.Text.Encoding.UTF8.GetString(bytes);

        /// <summary>A new texture of the image's size; null when the body is not a PNG or JPEG image.</summary>
        public Texture2D texture
        {
            get
            {
                var image = new Texture2D(0, 0);
                return image.LoadImage(bytes) ? image : null;
            }
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_AssetBundle == null && isDone)
                    m_AssetBundle = AssetBundle.Load(bytes, bytes.Length, Path.GetFileName(url));
                return m_AssetBundle;
            }
        }

        public AudioClip GetAudioClip() => isDone ? new AudioClip { name = Path.GetFileNameWithoutExtension(url) } : null;

        public void Dispose() => m_Request.Dispose();
    }
}
