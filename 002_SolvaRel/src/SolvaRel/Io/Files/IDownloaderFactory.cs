/*
 * Builds an IDownloadAsync for an address and a local path; the progress callback is optional.
 */
using System;

namespace SolvaRel.Io.Files
{
    internal interface IDownloaderFactory
    {
        IDownloadAsync Create(Uri address, string downloadedPath,
            Action<IDownloadAsync, float> progressCallbackCallback = null);
    }
}
