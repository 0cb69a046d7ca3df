using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace PrileTia.Io
{
    public class AssetBundleLoader
    {
        /// <summary>
        /// Static hook that routes every loader's request; startup code in this document sets it,
        /// and while it is null no request is sent.
        /// </summary>
        public static Func<string, Func<bool, AssetBundle, IEnumerator>, IEnumerator> Callback;
        
        private readonly string _uri;
        public AssetBundleLoader(string guid, string uri)
        {
            _uri = uri;
        }

        public IEnumerator SendRequest(Func<bool, AssetBundle, IEnumerator> assetBundleCallback)
        {
            // Runs the hook's coroutine nested in this one; if the hook is unset this yields null
            // once and the callback never runs.
            yield return Callback?.Invoke(_uri, assetBundleCallback);
        }
    }

    internal static class AssetBundleLoaderInternal
    {
        private static IEnumerator SendRequest(string localPath, Func<bool, AssetBundle, IEnumerator> assetBundleCallback)
        {
            using (var webRequest = UnityWebRequestAssetBundle.GetAssetBundle(localPath, 1u, 0u))
            {
                // Waits for the request to finish before checking errors or reading the bundle.
                yield return webRequest.SendWebRequest();
                // The caller's step receives whether the load succeeded and the loaded bundle, and runs
                // nested inside this coroutine.
                yield return assetBundleCallback?.Invoke(!(webRequest.isHttpError || webRequest.isNetworkError), DownloadHandlerAssetBundle.GetContent(webRequest));
            }
        }
        
        [RuntimeInitializeOnLoadMethod]
        private static void OnRuntimeMethodLoad()
        {
            // Unity runs this at startup, pointing the public loader's hook at the web-request
            // coroutine above.
            AssetBundleLoader.Callback = SendRequest;
        }
    }
}
