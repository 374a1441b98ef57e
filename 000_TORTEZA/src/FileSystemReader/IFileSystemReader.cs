using System;
using TORTEZA.FileSystemItems;

namespace TORTEZA.FileSystemReader
{
    /// <summary>
    /// A reader of one partition's file system, as the storage readers drive it.
    /// </summary>
    public interface IFileSystemReader
    {
        String ReaderID { get; }

        Int64 PartitionOffset { get; }

        Object[] GetFolderObjects(FolderID p_objFolderID);

        Boolean NormalScan(FSReaderScanParams p_objScanParams);

        Boolean FormattedScan(FSReaderScanParams p_objScanParams);

        void StopScan();

        event DelFileFound eFileFoundEvent;

        event DelFolderFound eFolderFoundEvent;

        event UpdatePercent eUpdatePercent;
    }
}
