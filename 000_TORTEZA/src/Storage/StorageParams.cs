using System;

namespace TORTEZA.Storage
{
    /// <summary>
    /// What a storage reader is opened on.
    /// </summary>
    public class StorageParams
    {
        private readonly FileSystemReaderParams _fileSystemReaderParams = new FileSystemReaderParams();

        public FileSystemReaderParams FileSystemReaderParams
        {
            get { return _fileSystemReaderParams; }
        }
    }

    public class FileSystemReaderParams
    {
        /// <summary>
        /// Path of the disk image.
        /// </summary>
        public String DriveFilePath { get; set; }
    }
}
