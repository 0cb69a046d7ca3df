/*
 * Keeps a set of named entries inside one file, each entry's data stored in chunks handed out by a
 * ChunkManager that runs over a shared stream on that file. Initialize must be called once before
 * the other members: it creates the chunk manager, has XZipHead load the stored entry specs and
 * rebuilds entries from them. Entries are held both in a list, which fixes their order for saving
 * and enumeration, and in a name dictionary for lookup; create, delete and rename update both and
 * then save the head. Dispose saves once more and disposes each entry and the chunk manager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SolvaRel.Common;
using SolvaRel.Vfs.Zip.Chunk;
using SolvaRel.Vfs.Zip.Common;
using SolvaRel.Vfs.Zip.Entry;
using SolvaRel.Vfs.Zip.Head;

namespace SolvaRel.Vfs.Zip
{
    internal class XZip : IXZip, IDisposable
    {
        private readonly string _zipPath;
        private readonly int _chunkSize;
        private IChunkManager _chunkManager;
        private XZipHead _head;
        private bool _isInitialized;
        /// <summary>
        /// Set false when an existing file fails the IsZipFile check; Flush and Dispose then skip
        /// saving.
        /// </summary>
        private bool IsValidZipFile { get; set; } = true;

        private readonly Dictionary<string, XZipEntry> _dictEntries = new();
        private readonly List<XZipEntry> _entries = new();

        /// <summary>
        /// Only checks arguments; the file is not touched until Initialize.
        /// </summary>
        public XZip(string zipPath, int chunkSize = 8192)
        {
            if (string.IsNullOrEmpty(zipPath)) throw new ArgumentNullException(nameof(zipPath));
            if (chunkSize < XZipConst.MinChunkSize) throw new ArgumentOutOfRangeException($"{nameof(chunkSize)} {chunkSize} >= {XZipConst.MinChunkSize}");
            _zipPath = zipPath;
            _chunkSize = chunkSize;
        }

        /// <summary>
        /// Calls Dispose(false), which saves and releases nothing; only an explicit Dispose or
        /// Close does that.
        /// </summary>
        ~XZip()
        {
            Dispose(false);
        }

        
        /// <summary>
        /// These read the chunk manager, which is null before Initialize and after one that
        /// returned false.
        /// </summary>
        public int ChunkSize => _chunkManager.ChunkSize;
        public string Name => _zipPath;
        public long Length => _chunkManager.UsedSize;

        public IEnumerable<IXZipEntry> Entries => _entries;

        
        public bool Initialize()
        {
            // Marked before the file check, so a call that returns false cannot be repeated.
            if (_isInitialized) throw new ApplicationException("Zip has been initialized.");
            _isInitialized = true;
            // A missing file is not rejected; the chunk manager and head are created on its path
            // and loading proceeds.
            if (File.Exists(_zipPath))
            {
                IsValidZipFile = _zipPath.IsZipFile();
                if (!IsValidZipFile) return false;
            }

            _chunkManager = CreateChunkManager(_chunkSize);
            _head = new XZipHead(_zipPath, _chunkManager);
            var headSpec = _head.Load();

            LoadEntries(headSpec.Entries);
            return true;
        }

        
        private void LoadEntries(IEnumerable<XZipEntryHeadSpec> entries)
        {
            foreach (var entryHead in entries)
            {
                var entry=new XZipEntry(_zipPath, _chunkManager, entryHead.Chunks, entryHead.Length)
                {
                    Name = entryHead.Name
                };
                AddInternal(entry);
            }
        }
        
        
        /// <summary>
        /// Duplicate names throw; the new entry starts with length 0 and the head is saved at once.
        /// </summary>
        public IXZipEntry CreateEntry(string entryName)
        {
            if (string.IsNullOrEmpty(entryName)) throw new ArgumentNullException(nameof(entryName));
            var entry = FindEntry(entryName);
            if (entry != null) throw new ArgumentException($"entryName {entryName} already exist.");

            var entrySpec = new XZipEntry(_zipPath, _chunkManager, 0){ Name = entryName};
            AddEntry(entrySpec);
            return entrySpec;
        }

        public void DeleteEntry(string entryName)
        {
            if (string.IsNullOrEmpty(entryName)) throw new ArgumentNullException(nameof(entryName));
            // An unknown name is ignored without error.
            if (!(FindEntry(entryName) is XZipEntry es)) return;

            RemoveEntry(es);
        }

        public void MoveEntry(string entryName, string newEntryName)
        {
            if (string.IsNullOrEmpty(entryName)) throw new ArgumentNullException(nameof(entryName));
            if (string.IsNullOrEmpty(newEntryName)) throw new ArgumentNullException(nameof(newEntryName));
            if (!(FindEntry(entryName) is XZipEntry es)) return;
            // Renaming to the same name is allowed and just reinserts the entry under its key.
            if (newEntryName != entryName && FindEntry(newEntryName) != null) throw new ArgumentException($"newEntryName {newEntryName} already exist.");

            // The old key must be removed before Name changes; the list holds the same object and
            // needs no update.
            _dictEntries.Remove(es.Name);
            es.Name = newEntryName;
            _dictEntries[es.Name] = es;
            Flush();
        }

        
        private void AddEntry(XZipEntry entry)
        {
            AddInternal(entry);
            Flush();
        }
        
        
        private void AddInternal(XZipEntry entry)
        {
            _entries.Add(entry);
            _dictEntries[entry.Name] = entry;
        }

        private void RemoveEntry(XZipEntry entry)
        {
            _entries.Remove(entry);
            _dictEntries.Remove(entry.Name);
            // Same lock object ChunkStream takes when resizing, so freeing does not interleave
            // with another stream's allocation.
            lock (_chunkManager)
            {
                _chunkManager.Free(entry.Chunks);
            }
            entry.Dispose();
            Flush();
        }
        
        public IXZipEntry FindEntry(string entryName)
        {
            return _dictEntries.TryGetValue(entryName, out var entry) ? entry : null;
        }

        public void Flush()
        {
            if (!_isInitialized) return;
            if (!IsValidZipFile) return;
            Save();
        }

        public void Close()
        {
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _isDisposed;

        private void Dispose(bool disposing)
        {
            // An uninitialized instance has nothing to save or release.
            if (!_isInitialized) return;
            if (disposing)
            {
                // _isDisposed stops a second Dispose or Close from saving again.
                if (!_isDisposed)
                {
                    _isDisposed = true;
                    if (IsValidZipFile)
                    {
                        Save();
                        foreach(var entry in _entries)
                            entry.Dispose();
                        _chunkManager?.Dispose();
                    }
                }
            }
        }

        private void Save()
        {
            _head.Save(_entries);
        }

        private Stream Open()
        {
            return _zipPath.OpenSharedStream();
        }

        private ChunkManager CreateChunkManager(int chunkSize)
        {
            return new ChunkManager(Open(), 1024, chunkSize, false);
        }
    }
}
