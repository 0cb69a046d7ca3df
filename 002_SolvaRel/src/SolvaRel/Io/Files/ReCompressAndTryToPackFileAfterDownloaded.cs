/*
 * Extends the default downloader with two steps after the temp file is complete. Asset bundles,
 * except those that IsNDScene matches, are first recompressed in place to LZ4. The move then
 * either hands the file to the packer or falls back to RenameFile. The fallback is used when
 * packing is off, when the extension is excluded, or when packing fails.
 */
using System;
using System.IO;
using Cysharp.Threading.Tasks;
using SolvaRel.Common;
using UnityEngine;
using SolvaRel.FileSystem;
using SolvaRel.Vfs.Pack;
using Debug = UnityEngine.Debug;

namespace SolvaRel.Io.Files
{
	internal class ReCompressAndTryToPackFileAfterDownloaded : DefaultFileDownloaderAsync
	{
		private readonly bool _enablePack;
		private readonly string _unPackExtensions;
		private readonly IFilePacker _filePacker;
		private readonly IFileSystem _fileSystem;

		public ReCompressAndTryToPackFileAfterDownloaded(Uri address, string downloadedPath, Action<IDownloadAsync, float> progressCallbackCallback = null, bool enablePack = false, IFilePacker filePacker = null, IFileSystem fileSystem = null, string unPackFileExtensions = null)
			: base(address, downloadedPath, progressCallbackCallback)
		{
			_enablePack = enablePack;
			_filePacker = filePacker;
			_fileSystem = fileSystem;
			if (unPackFileExtensions != null) _unPackExtensions = unPackFileExtensions.ToLower();
		}

		protected override async UniTask OnTempFileDownloaded()
		{
			await ReCompressAssetBundleFileAsync();
		}

		/// <summary>压缩 AB 包文件。</summary>
		private async UniTask ReCompressAssetBundleFileAsync()
		{
			if (IsNeedReCompress())
			{
				// Recompresses the temp file into itself with LZ4Runtime. It waits one frame in
				// play mode, or 100 ms real time otherwise, before awaiting the operation.
				AssetBundleRecompressOperation recAb = AssetBundle.RecompressAssetBundleAsync(TempFilePath, TempFilePath, BuildCompression.LZ4Runtime);
				if (Application.isPlaying)
					await UniTask.DelayFrame(1);
				else
					await UniTask.Delay(100, DelayType.Realtime);

				await recAb;
			}
		}

		private bool IsNeedReCompress()
		{
			if (!TempFilePath.IsAssetBundle()) return false;
			if (TempFilePath.IsNDScene()) return false;
			return true;
		}

		protected override void MoveTempFileToDestination()
		{
			// _filePacker and _fileSystem are used only on this path, so both must be supplied
			// whenever enablePack is true.
			if (_enablePack && PackFilter())
				PackFile();
			else
				RenameFile();
		}

		private bool PackFilter()
		{
			if (string.IsNullOrEmpty(_unPackExtensions)) return true;
			var ext = Path.GetExtension(DownloadedPath);
			// The match is a substring test on the lowercased list, so if the list contains ".txt"
			// a .txt file is not packed. An empty extension is contained in any string, so files
			// without an extension are never packed when a list is set.
			return !_unPackExtensions.Contains(ext.ToLower());
		}

		private void PackFile()
		{
			// Packing works on the temp file. On success the file system moves it to
			// DownloadedPath; otherwise the plain rename is used.
			bool isSuccess = _filePacker.Pack(TempFilePath, true);
			if (isSuccess)
				_fileSystem.Move(TempFilePath, DownloadedPath);
			else
				RenameFile();
		}
	}
}
