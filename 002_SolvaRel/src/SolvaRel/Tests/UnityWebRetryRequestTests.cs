/*
 * Test component that starts ten resumable downloads of one address at once and waits for all of
 * them. The files go to Files/0 through Files/9, one level above Application.dataPath. Each
 * Downloader sends a GET whose Range header begins at the length of the file already on disk, and
 * appends the response to that file. The request reports its progress back to the Downloader. When
 * that value stays the same for more than eight seconds the token is cancelled, and
 * SendRequestAsync catches the cancellation and starts again, resuming from the bytes written so
 * far.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.Networking;

namespace SolvaRel.Tests
{
    public class UnityWebRetryRequestTests : MonoBehaviour
    {
        /// <summary>
        /// The file that each downloader fetches, set in the scene.
        /// </summary>
        public string address = "http://downloads.example/v0.1/static/edu_product/esp/resources/default_thumb/others.png";

        public class Downloader : IProgress<float>
        {
            /// <summary>
            /// Replaced on each attempt because a cancelled source stays cancelled.
            /// </summary>
            private CancellationTokenSource _cancelTokenSource = new CancellationTokenSource();
            private string _address;
            private string _downloadedPath;
            private float _progress = 0;
            /// <summary>
            /// Seconds of unscaled time that progress may stay unchanged before a retry is
            /// triggered.
            /// </summary>
            private float _unChangedMaxTime = 8f;
            private float _startTime;
            /// <summary>
            /// Set by Retry so that the catch block restarts the download only after a stall
            /// cancel.
            /// </summary>
            private bool _retrying;

            public Downloader(string address, string downloadedPath)
            {
                this._address = address;
                this._downloadedPath = downloadedPath;
            }

            public async UniTask SendRequestAsync1()
            {
                await SendRequestAsync();
            }

            async UniTask SendRequestAsync()
            {
                try
                {
                    _startTime = GetTime();
                    _retrying = false;
                    _cancelTokenSource = new CancellationTokenSource();
                    await SendRequestAsyncInternal();
                }
                catch (OperationCanceledException)
                {
                    //重试请求可能会抛出OperationCanceledException异常
                    //忽略即可
                    Debug.Log("OperationCanceledException");
                    // Each retry is a nested call awaited inside this catch, so the outer task
                    // completes only after the last attempt finishes.
                    if (_retrying)
                        await SendRequestAsync();
                }
            }

            async UniTask SendRequestAsyncInternal()
            {
                var fileLength = GetCacheFileLength();

                // Append mode keeps the bytes from earlier attempts and writes the resumed range
                // after them; a file already holding 1000 bytes gets the header bytes=1000-.
                DownloadHandlerFile handlerFile = new DownloadHandlerFile(_downloadedPath, true);
                using (var webRequest = new UnityEngine.Networking.UnityWebRequest(_address, UnityWebRequest.kHttpVerbGET, handlerFile,
                    null))
                {
                    // 续传下载设置header Range，格式为：bytes=$from-$to，$to参数可以忽略
                    webRequest.SetRequestHeader("Range", $"bytes={fileLength}-");
                    // The Downloader itself is the progress reporter, driven at Update timing, and
                    // the token lets Retry abort the transfer.
                    await webRequest.SendWebRequest().ToUniTask(this, PlayerLoopTiming.Update, _cancelTokenSource.Token);

                    // Failures are only logged, so SendRequestAsync returns normally and no retry
                    // follows an HTTP or network error.
                    if (webRequest.isHttpError || webRequest.isNetworkError)
                        Debug.LogError($"Download file {_downloadedPath} error:" + webRequest.error);
                    else
                        Debug.Log($"Download file {_downloadedPath} success");
                }
            }

            int GetCacheFileLength()
            {
                var length = 0;

                var info = new FileInfo(_downloadedPath);
                if (info.Exists)
                {
                    length = (int)info.Length;
                }

                return length;
            }

            #region IProgress<float>

            public void Report(float value)
            {
                RetryIfProgressUnChanged(value);
            }

            #endregion

            void RetryIfProgressUnChanged(float progress)
            {
                if (_progress != progress)
                {
                    _progress = progress;
                    _startTime = GetTime();
                }
                else
                {
                    // Example: progress sits at 0.4 from time 10.0; at 18.5 the gap is 8.5, which
                    // is above 8, so Retry cancels the request.
                    var changedTime = GetTime() - _startTime;
                    if (changedTime > _unChangedMaxTime)
                        Retry();
                }
            }

            void Retry()
            {
                _retrying = true;
                _cancelTokenSource.Cancel();
            }

            static float GetTime()
            {
                // Uses unscaled time so that a changed Time.timeScale does not stretch or shrink
                // the stall limit.
                return Time.unscaledTime;
            }
        }


        private async void Start()
        {
            var downloaders = new List<Downloader>();
            for (int i = 0; i < 10; i++)
            {
                var path = Path.Combine(Application.dataPath, $"../Files/{i}");
                var downloader = new Downloader(address, path);
                downloaders.Add(downloader);
            }

            var tasks = new List<UniTask>();
            foreach (var downloader in downloaders)
            {
                tasks.Add(downloader.SendRequestAsync1());
            }

            await UniTask.WhenAll(tasks);
        }

        async UniTask DownloadAsync(int i)
        {
            var path = Path.Combine(Application.dataPath, $"../Files/{i}");
            using (var request = new UnityWebRequest(
                address,
                UnityWebRequest.kHttpVerbGET,
                new DownloadHandlerFile(path, false), null))
            {
                await request.SendWebRequest();

                if (request.isHttpError || request.isNetworkError)
                    Debug.LogError($"Download file {i} error:{request.error}");
                else
                    Debug.Log($"Download file {i} success");
            }
        }
    }
}
