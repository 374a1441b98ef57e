using System;
using System.Collections.Generic;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A file found by a file-system reader, with where its data lies on the disk.
    /// </summary>
    public class SysFile
    {
        public String Name { get; set; }
        public String ShortName { get; set; }
        public String FolderPath { get; set; }
        public String SavedFilePath { get; set; }
        public List<String> FilePath { get; set; }
        public Int64 ActualSize { get; set; }
        public Int64 SizeOnDisk { get; set; }
        public Int32 Attributes { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastAccess { get; set; }
        public DateTime Modified { get; set; }
        public Boolean Deleted { get; set; }
        public Boolean IsDataResident { get; set; }
        public FileID FileID { get; set; }

        /// <summary>
        /// The file's data runs (List of DataRunAttribute), or for a resident NTFS file the offset of its data inside its MFT record.
        /// </summary>
        public Object VMReaderStream { get; set; }

        /// <summary>
        /// FAT and exFAT: the start cluster; NTFS: the disk offset of the file's MFT record.
        /// </summary>
        public Object ReaderStream { get; set; }
    }
}
