/*
 * Starts ten concurrent downloads of the same file when the component starts, each coroutine
 * writing to its own numbered file in a Files folder beside Assets and logging success or the
 * error.
 */
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

namespace SolvaRel.Tests
{
    public class UnityWebRequestFileTests : MonoBehaviour
    {
        /// <summary>
        /// The file that each download fetches, set in the scene.
        /// </summary>
        public string address = "http://cdn.example/v0.1/static/edu_product/esp/resources/default_thumb/others.png";

        private void Start()
        {
            for (int i = 0; i < 10; i++)
            {
                StartCoroutine(DownloadAsync(i));
            }
        }

        private IEnumerator DownloadAsync(int i)
        {
            string downloadedPath = Path.Combine(Application.dataPath, $"../Files/{i}");
            
            // DownloadHandlerFile streams the body to disk; the using block disposes the request
            // and its handler after the result is logged.
            using (UnityWebRequest webRequest = new UnityWebRequest(
                address, "GET",
                new DownloadHandlerFile(downloadedPath), null))
            {
                yield return webRequest.SendWebRequest();
                
                if (webRequest.isHttpError || webRequest.isNetworkError)
                    Debug.LogError($"Download file {i} error:{webRequest.error}");
                else
                    Debug.Log($"Download file {i} success");
            }
        }
    }
}
