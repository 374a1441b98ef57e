/*
 * Scans a partition that no other reader recognises and carves files from it, one cluster at a
 * time, by matching known file headers. FormattedScan reads the disk in large chunks and tests
 * each whole cluster for a signature. A match goes to RawDataReader to build the file, which is
 * then filed under "Raw Files" in a folder for its extension. The set of processed offsets is
 * passed to RawDataReader by reference, and any cluster whose offset is in that set is skipped.
 * Folders and files live in one table keyed by folder node number, which GetFolderObjects serves
 * once scanning is done.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using PrinoVex.IO;
using TORTEZA.FileSystemItems;
using TORTEZA.FileSystemReader;
using TORTEZA.Storage;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Reader of a disk that holds no partition the storage readers recognise. Its formatted scan carves, cluster by cluster,
    /// the files whose header starts a cluster and lists them under "Raw Files", one folder per extension.
    /// </summary>
    public class RAWReader : IFileSystemReader
    {
        private IStorageReader _storageReaderInstance;
        private PartitionInfo _currentPartitionInfo;

        /// <summary>
        /// Absolute disk offsets of clusters already taken into a carved file; a cluster whose
        /// offset is in this set is not examined again.
        /// </summary>
        private HashSet<Int64> _allProcessedDiskOffsets;
        /// <summary>
        /// Maps a folder node number to that folder's contents: the folder itself under its own
        /// number, then each file added to it under the file's node number.
        /// </summary>
        private Dictionary<Int64, Dictionary<Int64, Object>> _allFolders;

        public const Int64 RootFolderNodeNumber = 0;
        /// <summary>
        /// Node number of the "Raw Files" folder, a child of the root (0).
        /// </summary>
        private const Int64 RawFilesDirectoryNodeNumber = -2;
        /// <summary>
        /// 32 MiB, the size of each disk request in the formatted scan.
        /// </summary>
        private const Int32 ReadChunkSize = 32 * 1024 * 1024;
        /// <summary>
        /// Next file node number; Reset sets it back to 1, leaving 0 for the root.
        /// </summary>
        private Int64 _nodeIterator = 1;
        /// <summary>
        /// Volatile, so a StopScan call from another thread is seen by the scan loops.
        /// </summary>
        private volatile bool _isStopScan = false;

        public Int64 PartitionOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.Offset; }
        }
        public String ReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.PartitionID.ReaderId; }
        }

        #region Event Handlers
        public event DelFileFound eFileFoundEvent;
        public event DelFolderFound eFolderFoundEvent;
        public event UpdatePercent eUpdatePercent;
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RAWReader(IStorageReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            _storageReaderInstance = storageReaderInstance;
            _currentPartitionInfo = currentPartitionInfo;
        }

        /// <summary>
        /// Resets state and raises only the root folder; it reads no disk data and always returns
        /// true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean NormalScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            Reset();
            RaiseFolderFoundEvent(RootFolderNodeNumber, RootFolderNodeNumber, "Partition", RootFolderPath());
            return true;
        }

        #region formatted scan methods

        /// <summary>
        /// Reads from the partition offset up to its last whole cluster, testing each
        /// cluster-aligned slice for a file signature; returns false when StopScan ended it early.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean FormattedScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            Reset();
            RaiseFolderFoundEvent(RootFolderNodeNumber, RootFolderNodeNumber, "Partition", RootFolderPath());

            Int64 bytesPerCluster = _currentPartitionInfo.BytesPerCluster;
            Int64 startingAddress = _currentPartitionInfo.Offset;
            // Trailing bytes that do not fill a cluster are left out: TotalSpace 10,000 with
            // 4,096-byte clusters gives 10,000 / 4,096 * 4,096 = 8,192, so the scan ends at offset
            // + 8,192.
            Int64 endingAddress = startingAddress + _currentPartitionInfo.TotalSpace / bytesPerCluster * bytesPerCluster;
            Int32 chunkSize = ReadChunkSize;
            Int32 percent = 0;
            if (eUpdatePercent != null) eUpdatePercent(percent);

            for (Int64 offset = startingAddress; offset < endingAddress && !_isStopScan; )
            {
                Byte[] buffer = null;
                // The last read is shortened to what remains before endingAddress.
                Int32 size = (Int32)Math.Min(chunkSize, endingAddress - offset);
                if (!_storageReaderInstance.GetDataBufferFromDiskOffset(offset, out buffer, size) || buffer == null)
                {
                    //A chunk that runs past the end of the disk is read again cluster by cluster; a cluster that cannot be read is passed over.
                    if (size > bytesPerCluster) chunkSize = (Int32)bytesPerCluster;
                    else offset += bytesPerCluster;
                    // The offset is unchanged here, so the same position is read again at one
                    // cluster, and chunkSize stays one cluster for the rest of the scan.
                    continue;
                }
                // Steps one cluster at a time, and the bound keeps every slice fully inside the
                // buffer.
                for (Int32 index = 0; index + bytesPerCluster <= buffer.Length && !_isStopScan; index += (Int32)bytesPerCluster)
                {
                    if (_allProcessedDiskOffsets.Contains(offset + index)) continue;
                    Byte[] clusterData = new Byte[bytesPerCluster];
                    Array.Copy(buffer, index, clusterData, 0, bytesPerCluster);
                    Int32 nFileTypeId = -1;
                    SysFile fileFromRaw = null;
                    // Short-circuit order matters: the signature test sets nFileTypeId,
                    // CheckDuplication looks at the absolute offset, and only then is the file
                    // built, which may change the type id by reference.
                    if (FileTypeSignatures.IsRawDataFound(ref clusterData, out nFileTypeId) && RawDataReader.CheckDuplication(offset + index)
                        && RawDataReader.GenerateFileFromRawData(_storageReaderInstance, bytesPerCluster, offset + index, out fileFromRaw, ref nFileTypeId, ref _allProcessedDiskOffsets))
                        AddRawFile(nFileTypeId, fileFromRaw);
                }
                // Advances by the number of bytes actually returned, not by the requested size.
                offset += buffer.Length;

                //update percentage
                Int32 newPercent = (Int32)((offset - startingAddress) * 100.0 / (endingAddress - startingAddress));
                // Raised only when the value changes and lies within 0-100; for example, 8,192 of
                // 16,384 bytes scanned gives 50.
                if (eUpdatePercent != null && newPercent != percent && !(newPercent < 0 || newPercent > 100)) eUpdatePercent(percent = newPercent);
            }

            return !_isStopScan;
        }

        /// <summary>
        /// Raises a carved file in the folder of its extension under "Raw Files", raising those folders first if they are new.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddRawFile(Int32 p_intFileTypeID, SysFile f_objFileFromRaw)
        {
            String rawFilesPath = RootFolderPath() + @"\Raw Files";
            // The Raw Files folder is raised once per scan, for the first carved file.
            if (!_allFolders.ContainsKey(RawFilesDirectoryNodeNumber))
                RaiseFolderFoundEvent(RawFilesDirectoryNodeNumber, RootFolderNodeNumber, "Raw Files", rawFilesPath);
            // The same number names the extension folder and becomes the file's parent folder id.
            Int64 extensionFolderNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
            if (!RawDataReader.CheckIfFolderForExtensionIsCreated(p_intFileTypeID, ref _allFolders))
            {
                // Upper-cased text after the last dot, so "a.jpg" gives "JPG"; a name with no dot
                // gives the whole name, because LastIndexOf returns -1 and the substring starts at
                // 0.
                String extension = f_objFileFromRaw.Name.Substring(f_objFileFromRaw.Name.LastIndexOf(".") + 1).ToUpper();
                RaiseFolderFoundEvent(extensionFolderNodeNumber, RawFilesDirectoryNodeNumber, extension, rawFilesPath + @"\" + extension);
            }

            // Carved files are marked deleted, as are all folders except the root.
            f_objFileFromRaw.Deleted = true;
            f_objFileFromRaw.FileID = new FileID();
            // Files are numbered 1, 2, 3 in the order they are carved.
            f_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator++;
            f_objFileFromRaw.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), extensionFolderNodeNumber.ToString());
            // Reads the extension folder back from its own entry, so that folder must already have
            // been raised in this scan.
            f_objFileFromRaw.FolderPath = (_allFolders[extensionFolderNodeNumber][extensionFolderNodeNumber] as SysFolder).FolderPath + @"\" + f_objFileFromRaw.Name;
            f_objFileFromRaw.FilePath = new List<String>();
            f_objFileFromRaw.FilePath.Add(f_objFileFromRaw.FolderPath);
            // Storing the file in its extension folder is what lets GetFolderObjects return it.
            _allFolders[extensionFolderNodeNumber].Add(f_objFileFromRaw.FileID.FileNodeNumber, f_objFileFromRaw);
            if (eFileFoundEvent != null) eFileFoundEvent(f_objFileFromRaw);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private String RootFolderPath()
        {
            return @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(RAW)";
        }

        /// <summary>
        /// Builds the folder, registers it as a new _allFolders entry that holds itself under its
        /// own number, and raises eFolderFoundEvent; Add throws on a repeated node number, so each
        /// folder is raised once per scan.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFolderFoundEvent(Int64 folderNodeNumber, Int64 parentFolderNodeNumber, String name, String folderPath)
        {
            SysFolder folder = new SysFolder();
            folder.Deleted = folderNodeNumber != RootFolderNodeNumber;
            folder.Name = name;
            folder.FolderPath = folderPath;
            folder.FolderType = SysFolderType.Normal;
            folder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            folder.ParentFolderID = parentFolderNodeNumber;
            _allFolders.Add(folderNodeNumber, new Dictionary<Int64, Object>());
            _allFolders[folderNodeNumber].Add(folderNodeNumber, folder);
            if (eFolderFoundEvent != null) eFolderFoundEvent(folder);
        }

        /// <summary>
        /// This method is for getting all files that are present in the given folder.
        /// </summary>
        /// <param name="p_objFolderID">ID of the folder whose items are required</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object[] GetFolderObjects(FolderID p_objFolderID)
        {
            Object[] folderObjects = null;
            Dictionary<Int64, Object> node = null;
            // Returns null if no scan has run or the folder number is unknown.
            if (_allFolders != null && _allFolders.TryGetValue(p_objFolderID.FolderNodeNumber, out node))
            {
                foreach (var nodeItem in node.Values)
                {
                    // Each file is passed to the storage reader's found-event handler; the
                    // returned array also contains the folder's own entry.
                    if (nodeItem is SysFile) _storageReaderInstance.FileSystemReader_eFileFoundEvent(nodeItem as SysFile);
                }
                folderObjects = node.Values.ToArray();
            }
            return folderObjects;
        }

        /// <summary>
        /// Both scans call this before raising the root, which would otherwise collide with the
        /// root entry left by an earlier scan.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Reset()
        {
            _allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();
            _allProcessedDiskOffsets = new HashSet<Int64>();
            _nodeIterator = 1;
        }

        /// <summary>
        /// FormattedScan sees the flag at its next cluster or chunk check and then returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            _isStopScan = true;
        }
    }
}
