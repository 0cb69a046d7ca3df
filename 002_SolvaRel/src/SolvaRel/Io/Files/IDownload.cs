using System;
using System.Collections;
using Cysharp.Threading.Tasks;

namespace SolvaRel.Io.Files
{
    /// <summary>
    /// 下载接口
    /// </summary>
    public interface IDownload
    {
        /// <summary>
        /// 文件下载完成回调
        /// </summary>
        Action<IDownload> OnDownloaded { get; set; }

        /// <summary>
        /// 文件下载地址
        /// </summary>
        Uri Address { get; }

        /// <summary>
        /// 本地缓存文件路径
        /// </summary>
        string DownloadedPath { get; }

        /// <summary>
        /// 下载失败时的错误信息
        /// </summary>
        string Error { get; }

        /// <summary>
        /// 暂停
        /// </summary>
        void Pause();

        /// <summary>
        /// 继续
        /// </summary>
        void Continue();

        /// <summary>
        /// 中断
        /// </summary>
        void Abort();

        /// <summary>
        /// 下载完成回调
        /// 注 OnFinished不会在主线程回调，需要调回主线程使用
        /// </summary>
        Action<bool, string> OnFinished { get; set; }

        /// <summary>
        /// 下载进度改变回调
        /// 注 OnProgress不会在主线程回调，需要调回主线程使用
        /// </summary>
        Action<int, int> OnProgress { get; set; }

        /// <summary>
        /// Raised when the download is aborted, separately from OnFinished.
        /// </summary>
        Action OnAbort { get; set; }

        /// <summary>
        /// 清理本地缓存
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Coroutine form of the request, for running under a Unity coroutine.
        /// </summary>
        IEnumerator SendRequest();
        /// <summary>
        /// Starts the request without waiting for it to finish.
        /// </summary>
        void Send();
    }

    /// <summary>
    /// 下载接口
    /// </summary>
    public interface IDownloadAsync
    {
        /// <summary>
        /// 下载进度改变回调
        /// 注 该回调会在主线程回调
        /// </summary>
        Action<IDownloadAsync, float> OnProgressChanged { get; set; }

        /// <summary>
        /// 文件下载地址
        /// </summary>
        Uri Address { get; }

        /// <summary>
        /// 本地缓存文件路径
        /// </summary>
        string DownloadedPath { get; set; }

        /// <summary>
        /// Completes when the request ends; check IsDone and DownloadedPath afterwards.
        /// </summary>
        UniTask SendRequestAsync();
        UniTask Abort();
        UniTask Pause();
        UniTask Continue();

        /// <summary>
        /// True once the request has ended, whether it succeeded or not.
        /// </summary>
        bool IsDone { get; }
    }

    /// <summary>
    /// Hands out downloads for a given address and target path.
    /// </summary>
    public interface IDownloadCenter
    {
        /// <summary>
        /// 文件下载最大并发线程数量
        /// </summary>
        int ThreadMax { get; set; }

        /// <summary>
        /// Returns a download handle; the caller starts it with Send or SendRequest.
        /// </summary>
        IDownload Get(Uri uri, string downloadedPath);
    }

    /// <summary>
    /// Async form of the download center; its progress callback reports as a float.
    /// </summary>
    public interface IDownloadCenterAsync
    {
        /// <summary>
        /// 文件下载最大并发线程数量
        /// </summary>
        int ThreadMax { get; set; }

        /// <summary>
        /// The progress callback is optional and may be null.
        /// </summary>
        UniTask<IDownloadAsync> GetAsync(Uri uri, string downloadedPath,
            Action<IDownloadAsync, float> progressCallbackCallback = null);
    }
}
