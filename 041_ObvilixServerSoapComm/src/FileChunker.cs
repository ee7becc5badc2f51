using System;
using System.IO;

namespace Obvilix.Console.Common
{
    /// <summary>
    /// Reads a file from its start in chunks of ChunkSizeBytes, for sending it to a workstation piece by piece.
    /// </summary>
    public class FileChunker : IDisposable
    {
        public const int DefaultChunkSizeBytes = 64 * 1024;

        private FileStream m_stream;

        public FileChunker(string filePath)
        {
            m_stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            ChunkSizeBytes = DefaultChunkSizeBytes;
        }

        public int ChunkSizeBytes { get; set; }

        public long BytesLeftToRead
        {
            get { return m_stream.Length - m_stream.Position; }
        }

        /// <summary>
        /// The next chunk of the file; an empty array once the whole file has been read.
        /// </summary>
        public byte[] GetNextFileChunk()
        {
            byte[] chunk = new byte[Math.Min(ChunkSizeBytes, BytesLeftToRead)];
            int read = 0;
            while (read < chunk.Length)
            {
                int count = m_stream.Read(chunk, read, chunk.Length - read);
                if (count == 0)
                {
                    Array.Resize(ref chunk, read);
                    break;
                }
                read += count;
            }
            return chunk;
        }

        public void Dispose()
        {
            m_stream.Dispose();
        }
    }
}
