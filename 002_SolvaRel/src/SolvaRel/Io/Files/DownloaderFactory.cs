/*
 * Builds an IDownloadAsync of type ReCompressAndTryToPackFileAfterDownloaded from the context's
 * IFilePacker and IFileSystem. The services are looked up on every Create call, not at
 * construction. The packer's EnablePack and UnPackFileExtensions are passed as they are at that
 * moment.
 */
using System;
using SolvaRel.FileSystem;
using SolvaRel.Main;
using SolvaRel.Vfs.Pack;

namespace SolvaRel.Io.Files
{
    internal class DownloaderFactory : IDownloaderFactory
    {
        private readonly IContext _context;

        public DownloaderFactory(IContext context)
        {
            _context = context;
        }

        public IDownloadAsync Create(Uri address, string downloadedPath,
            Action<IDownloadAsync, float> progressCallbackCallback = null)
        {
            var filePacker = _context.GetService<IFilePacker>();
            var fileSystem = _context.GetService<IFileSystem>();

            return new ReCompressAndTryToPackFileAfterDownloaded(address, downloadedPath, progressCallbackCallback,
                filePacker.EnablePack, filePacker,
                fileSystem, filePacker.UnPackFileExtensions);
        }
    }
}
