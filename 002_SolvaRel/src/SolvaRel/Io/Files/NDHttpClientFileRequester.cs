/*
 * Implements IFileRequester on top of the NDCSModule singleton. Each request creates a Download
 * handle and passes its finish, progress and abort callbacks to the module with the Temp folder.
 * The module's returned request is attached to the handle before the handle is returned. The
 * module instance is fetched lazily on first use and shared by all requesters.
 */
using HTTPClient.Module;
using UnityEngine;

namespace SolvaRel.Io.Files
{
	internal class NDHttpClientFileRequester : IFileRequester
	{
		internal static readonly string TempPath = Application.persistentDataPath + "/Temp/";
		
		private static NDCSModule _csServer;

		private static NDCSModule CsServer
		{
			get
			{
				if (_csServer == null)
					 _csServer = NDCSModule.Instance;
				return _csServer;
			}
		}

		public void SetDownloadThreadMax(int value)
		{
			CsServer.SetDownloadThreadMax(value);
		}

		public IDownload RequestAsync(ResourceRequest request)
		{
			var download = new Download(request.Address, request.LocalFilePath);
			var csHttpRequest = CsServer.Download(request.LocalFilePath, request.Address, download.OnDownloadFinish, download.OnDownloadProgress, download.OnDownloadAbort, true, TempPath);
			download.Request = csHttpRequest;
			return download;
		}
	}
}
