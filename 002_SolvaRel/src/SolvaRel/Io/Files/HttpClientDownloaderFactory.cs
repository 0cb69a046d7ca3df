/*
 * Creates a new HttpClientFileDownloaderAsync for each request and sets its ProgressCallback from
 * the argument right after construction.
 */
using System;
using SolvaRel.Main;

namespace SolvaRel.Io.Files
{
    internal class HttpClientDownloaderFactory : IDownloaderFactory
    {
        private readonly IContext _context;

        public HttpClientDownloaderFactory(IContext context)
        {
            _context = context;
        }

        public IDownloadAsync Create(Uri address, string downloadedPath,
            Action<IDownloadAsync, float> progressCallbackCallback = null)
        {
            return new HttpClientFileDownloaderAsync(address, downloadedPath)
            {
                ProgressCallback = progressCallbackCallback
            };
        }
    }
}
