/*
 * Every call needs a prior Open: until then, and again after Close or Dispose, Read returns false
 * and GetLength returns 0. Read sets Position and reads under a lock on the stream, so threads
 * that share one reader cannot mix up each other's seek and read. Close releases the stream and
 * clears the field, so calling it twice does nothing.
 */
using System;
using System.IO;

namespace PrinoVex.IO
{
    /// <summary>
    /// Reads an image file, opened read-only and shared.
    /// </summary>
    public class SysReader : ISysReader
    {
        private readonly string _filePath;
        private FileStream _fileStream;

        public SysReader(string filePath)
        {
            _filePath = filePath;
        }

        public string Name
        {
            get { return _filePath; }
        }

        public bool Open()
        {
            _fileStream = new FileStream(_filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            return true;
        }

        /// <summary>
        /// Reads up to size bytes at offset; false with no bytes when the offset is past the end.
        /// </summary>
        public bool Read(out byte[] dataBuffer, Int64 offset, int size)
        {
            dataBuffer = new byte[0];
            // This covers a stream that is not open, a negative offset or size, and an offset at
            // or past the end. In each case the caller gets an empty array, not null, along with
            // false.
            if (_fileStream == null || offset < 0 || size < 0 || offset >= _fileStream.Length)
                return false;

            // The request is cut down to the bytes left in the file. For example, in an 8-byte
            // file, offset 6 with size 4 gives Min(4, 8 - 6) = 2 bytes.
            byte[] buffer = new byte[Math.Min(size, _fileStream.Length - offset)];
            lock (_fileStream)
            {
                _fileStream.Position = offset;
                // ReadExactly throws if the stream ends before the buffer is full. The clamp above
                // keeps the request within the Length that was just checked.
                _fileStream.ReadExactly(buffer, 0, buffer.Length);
            }
            dataBuffer = buffer;
            return true;
        }

        public bool Close()
        {
            if (_fileStream != null)
            {
                _fileStream.Dispose();
                // With the field set to null, later reads take the false branch above instead of
                // touching a disposed stream.
                _fileStream = null;
            }
            return true;
        }

        public string GetFileName()
        {
            return _filePath;
        }

        public Int64 GetLength()
        {
            return _fileStream == null ? 0 : _fileStream.Length;
        }

        public void Dispose()
        {
            Close();
        }
    }
}
