using System;
using System.Collections.Generic;
using TORTEZA.FileSystemItems;

namespace TORTEZA.Storage
{
    /// <summary>
    /// A reader of one disk image: what the file-system readers call back and what a host program calls.
    /// </summary>
    public interface IStorageReader : IDisposable
    {
        String FilePath { get; set; }

        String ReaderID { get; set; }

        PartitionInfo[] GetPartitions();

        Boolean Scan(FSReaderScanParams p_objScanParams);

        void StopScan();

        Boolean GetFolderFiles(FolderID p_objFolderID);

        Boolean GetFolderFiles(FolderID p_objFolderID, String FolderPath);

        SysFile[] GetFiles(FileID[] p_objFileIDs);

        SysFile[] GetFiles(List<KeyValuePair<FileID, String>> p_listFileIDsPath);

        Int32 Read(FileID p_objFileID, out Byte[] p_btBuffer, Int64 p_lngOffset, Int32 p_intSize);

        Int32 Read(FileID p_objFileID, out Byte[] p_btBuffer, Int64 p_lngOffset, Int32 p_intSize, String FilePath);

        /// <summary>
        /// Reads size bytes at an offset of the virtual disk.
        /// </summary>
        Boolean GetDataBufferFromDiskOffset(Int64 diskOffset, out Byte[] p_byteDataBuffer, Int32 size);

        Boolean IsBootSignatureFound(ref Byte[] dataBuffer);

        void FileSystemReader_eFileFoundEvent(SysFile objFile);

        event FileFound eFileFound;

        event FolderFound eFolderFound;

        event PartitionFound ePartitionFound;

        event UpdateProgress eUpdatePercent;
    }
}
