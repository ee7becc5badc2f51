using System;
using System.Collections.Generic;
using System.IO;
using Obvilix.Server.Common;

namespace Obvilix.Server.SoapComm
{
    /// <summary>
    /// Used to cache chunks to distribute over SOAP
    /// </summary>
    public class FileCache
    {
        /// <summary>
        /// There is one shared cache per filename string. The key is matched exactly, so two
        /// spellings of the same path get separate caches and separate open files.
        /// </summary>
        private Dictionary<string, Base64ChunkCache> _Chunkers;

        public FileCache()
        {
            _Chunkers = new Dictionary<string,Base64ChunkCache>();
        }

        /// <summary>
        /// Gets a file chunker for the specified file and returns it.
        /// </summary>
        public CachedChunker GetFileChunker(string filename)
        {
            Base64ChunkCache c;
            // The lookup and the insert share one lock, so concurrent callers for the same file
            // always share one cache. Release removes entries under this same dictionary lock.
            lock (_Chunkers)
            { 
                if (!_Chunkers.TryGetValue(filename, out c))
                {
                    // FC opens the file here. If the file is missing or can't be opened the
                    // constructor throws, and no entry is added.
                    c = new Base64ChunkCache(_Chunkers, filename);
                    _Chunkers[filename] = c;
                }

                // Each caller gets its own read position. The CachedChunker constructor takes the
                // reference that its Dispose gives back.
                return new CachedChunker(c);
            }
        }

        #region Chunker and Cached Chunker Classes

        /// <summary>
        /// Used by multiple threads to access a
        /// single chunker of the same file.
        /// </summary>
        public class Base64ChunkCache
        {
            /// <summary>
            /// This counts the live CachedChunkers. When it drops back to zero, the entry leaves
            /// the owner and the file is closed.
            /// </summary>
            private int _RefCount;
            private string _FileName;
            private List<string> _HardReferences;
            /// <summary>
            /// Chunks are keyed by byte offset. Weak references let the GC reclaim strings that are
            /// no longer in _HardReferences.
            /// </summary>
            private Dictionary<long, WeakReference> _Chunks;
            private Dictionary<string, Base64ChunkCache> _Owner;

            public FC Chunker { get; private set; }

            public Base64ChunkCache(
                Dictionary<string, Base64ChunkCache> owner,
                string file)
            {
                _Owner = owner;
                _FileName = file;
                _HardReferences = new List<string>();
                _Chunks = new Dictionary<long, WeakReference>();
                Chunker = new FC(file);
                _RefCount = 0;
            }

            public string GetChunk(long position)
            {
                // This lock covers CacheChunk too. That serializes the seek and read on the shared
                // FC and its reused buffer, and the changes to _HardReferences.
                lock (_Chunks)
                {
                    WeakReference cRef;
                    if (_Chunks.TryGetValue(position, out cRef))
                    {
                        string buf = cRef.Target as String;
                        // A collected chunk leaves a dead reference, so the chunk is read and
                        // encoded again.
                        if (buf == null)
                            return CacheChunk(position);

                        return buf;
                    }
                    else
                    { 
                        return CacheChunk(position);
                    }
                }
            }

            public void AddRef()
            {
                System.Threading.Interlocked.Increment(ref _RefCount);
            }

            public void Release()
            {
                lock (_Owner)
                {
                    // Once the count is zero, the next GetFileChunker for this file opens a new FC
                    // instead of getting this disposed one.
                    if (System.Threading.Interlocked.Decrement(ref _RefCount) == 0)
                    {
                        _Owner.Remove(_FileName);

                        // Dispose of our underlying chunker
                        Chunker.Dispose();
                    }
                }
            }

            // Caches a chunk by turning it into a base64 string
            // and putting it into a weakreference. 
            // Also holds up to the configured cache size of base64 chunks
            // in a non-weak list to ensure they're not collected
            // by the garbage collector and forced to recompute
            private string CacheChunk(long position)
            {
                // Trimming starts above size plus overdraft. With a size of 10 and an overdraft of
                // 5, the list grows to 16 entries. The next miss then drops the 5 oldest and adds
                // one, leaving 12.
                int chunkSz = ServerConfig.Instance.SoapComm.FileChunkCacheSize
                    + ServerConfig.Instance.SoapComm.FileChunkCacheOverdraft;

                // Trim hard-ref list if it's too long
                if (_HardReferences.Count > chunkSz)
                {
                    // Entries are removed from the front, so the oldest go first. Their weak
                    // references stay in _Chunks and become collectable.
                    _HardReferences.RemoveRange(0, ServerConfig.Instance.SoapComm.FileChunkCacheOverdraft);
                }

                // Get new base64 string and associate with 
                // position. Add to hard references to not get
                // collected
                var chunk = Convert.ToBase64String(Chunker.GetChunk(position));
                _Chunks[position] = new WeakReference(chunk);
                _HardReferences.Add(chunk);
                return chunk;
            }
        }

        // Held with each copy of the file transferring to each client. Implements
        // IDisposable for proper use in a C#-like using block to free up the
        // base64chunkcache as each file transfer ends
        public class CachedChunker : IDisposable
        {
            Base64ChunkCache _Chunker;
            private long _Position;

            public bool Finished
            {
                // An empty file is Finished before any chunk is read.
                get { return _Position >= _Chunker.Chunker.Size; }
            }

            // don't call the constructor yourself; call GetFileChunker
            // in the FileCache
            public CachedChunker(Base64ChunkCache chunker)
            {
                // Each CachedChunker holds one reference. Dispose must be called exactly once,
                // because a second call releases again.
                chunker.AddRef();
                _Chunker = chunker;
                _Position = 0;
            }

            /// <summary>
            /// Call this as soon as the file's done being transferred. 
            /// If you don't then the file won't get turbned into a 
            /// disposable string and you'll consume a lot more 
            /// memory than is appropriate
            /// </summary>
            public void Dispose()
            {
                _Chunker.Release();
            }

            public string NextChunk()
            {
                var c = _Chunker.GetChunk(_Position);
                // The position always moves by a full ChunkSize, even after a short last chunk.
                // For example, with a 2500-byte file and 1024-byte chunks, the reads start at 0,
                // 1024 and 2048. After that the position is 3072 and Finished is true.
                _Position += _Chunker.Chunker.ChunkSize;
                return c;
            }
        }

        #endregion
    }

    public class FC : IDisposable
    {
        private long m_ChunkSize;
        private BinaryReader m_reader;
        private byte[] m_bytes;
        private long m_fileSize;

        /// <summary>
        /// Create an instance of a chunker using the file path
        /// and the configured size of each chunk. 
        /// </summary>
        /// <param name="filePath">File to chunk</param>
        public FC(string filePath)
        {
            // FileShare.Read lets other readers open the file but keeps writers out while the
            // chunker is open.
            FileStream tempStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            m_reader = new BinaryReader(tempStream);
            m_fileSize = tempStream.Length;
            // The chunk size is read once, so a later config change does not affect a chunker that
            // is already open.
            m_ChunkSize = ServerConfig.Instance.SoapComm.FileChunkSize;
        }

        ~FC()
        {
            // This closes the reader if Dispose was never called.
            Dispose();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of the chunker and releases read
        /// access to the file
        /// </summary>
        public void Dispose()
        {
            if (this.m_reader != null)
            {
                m_reader.Dispose();
                m_reader = null;
            }
            GC.SuppressFinalize(this);
        }

        #endregion

        #region IChunker Members

        /// <summary>
        /// The size of each chunk
        /// </summary>
        public long ChunkSize
        {
            get
            {
                return m_ChunkSize;
            }
        }

        /// <summary>
        /// The size of the entire file
        /// </summary>
        public long Size
        {
            get
            {
                return m_fileSize;
            }
        }

        /// <summary>
        /// Retrieve the chunk at the specified position in the file.
        /// <returns>
        /// Null if the end of the file has been reached.
        /// </returns>
        /// </summary>
        /// <param name="position"></param>
        public byte[] GetChunk(long position)
        {
            // For example, with a size of 2500, a position of 2048 and a chunk size of 1024, this
            // reads 452 bytes.
            long bytesToRead = Math.Min(m_fileSize - position, m_ChunkSize);
            if (bytesToRead <= 0)
                return null;

            // A short last chunk gets its own array. The full-size buffer is reused, so each call
            // overwrites the array returned by the one before, and callers must use it first.
            if (bytesToRead < m_ChunkSize)
            {
                m_bytes = new byte[bytesToRead];
            }
            else if (m_bytes == null || m_bytes.Length != bytesToRead)
            {
                m_bytes = new byte[bytesToRead];
            }

            var logger = new Console.Common.Tracing("CoreServer", "SecureSoapCommProvider");
            logger.Trace(string.Format("***### In FileCache.GetChunk, FileSize: {0}, Position: {1}, ChunkSize: {2} and ByteToRead: {3}.", m_fileSize, position, ChunkSize, bytesToRead));

            bool bSucceeded = false;
            // If the file ends in the middle of the chunk, we have to return just the
            // amount we read, so...
            do
            {
                try
                {
                    // Read the next available chunk (no need to lock)
                    m_reader.BaseStream.Seek(position, SeekOrigin.Begin);
                    m_reader.Read(m_bytes, 0, (int)bytesToRead);
                    bSucceeded = true;
                }
                catch (Exception e)
                {
                    // Put this out there because the function later swallows
                    // any exception. This way we can see how many times things got retried
                    // and not break existing code.
                    logger.Trace("**### Got exception in FileCache.GetChunk, bytesToRead: " + bytesToRead.ToString(), e);

                    // Each failure retries from the same position with one byte fewer. After
                    // bytesToRead failures the exception is rethrown.
                    --bytesToRead;
                    bSucceeded = false;

                    // If we can't even get ONE byte out of this file, we're
                    // totally hosed and should also get ourselves some medication
                    if (bytesToRead == 0)
                        throw;
                }
            } while (!bSucceeded && (bytesToRead > 0));

            return m_bytes;
        }

        #endregion
    }
}
