/*
 * Checks a ResourceRequest and hands its address and local path to a download center, which
 * returns the IDownload to track. The parameterless constructor uses a new DownloadCenter, which
 * gives a request for an address already running or queued the same IDownload back.
 * SetDownloadThreadMax forwards the parallel limit to the center.
 */
using System;

namespace SolvaRel.Io.Files
{
    public class DefaultFileRequester : IFileRequester
    {
        private readonly IDownloadCenter _downloadCenter;

        public DefaultFileRequester() : this(new DownloadCenter())
        {
        }

        public DefaultFileRequester(IDownloadCenter downloadCenter)
        {
            _downloadCenter = downloadCenter;
        }

        public void SetDownloadThreadMax(int value)
        {
            _downloadCenter.ThreadMax = value;
        }

        public IDownload RequestAsync(ResourceRequest request)
        {
            if (request == null) throw new ArgumentNullException("request");
            if (request.Address == null) throw new ArgumentNullException("Address");
            if (string.IsNullOrEmpty(request.LocalFilePath)) throw new ArgumentNullException("LocalFilePath");

            return _downloadCenter.Get(request.Address, request.LocalFilePath);
        }
    }
}
