/*
 * Holds the remote address and the local destination path that a file requester uses for one
 * download.
 */
using System;

namespace SolvaRel.Io.Files
{
	public class ResourceRequest
	{
		public Uri Address
		{
			get;
			set;
		}

		public string LocalFilePath
		{
			get;
			set;
		}
	}
}
