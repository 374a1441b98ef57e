/*
 * Reads a FAT16 partition of a disk image through an IStorageReader and reports its folders and
 * files through events. GetPartitionInformation must run first, because it parses the boot sector
 * into _bootSector, and every offset computation depends on that. NormalScan reads the fixed root
 * directory, then drains a queue of subfolders breadth-first, following each cluster chain through
 * the FAT. Everything found is kept in _allFolders, keyed by folder node number. FormattedScan
 * then sweeps the data region for clusters no folder was read from: orphaned directory clusters,
 * carved raw files and possible NTFS records.
 */
using System;
using System.Collections.Generic;

using PrinoVex.VHDStorage.Core;
using TORTEZA.FileSystemItems;
using System.Linq;
using System.Text;
using PrinoVex.IO;
using TORTEZA.FileSystemReader;
using log4net;
using System.Runtime.CompilerServices;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Reads a FAT16 volume: the root directory is the fixed region after the FATs, every other directory and file
    /// is a cluster chain through the 16-bit FAT.
    /// </summary>
    public class FAT16Reader : IFileSystemReader
    {

        /// <summary>
        /// Every disk read goes through this reader. It also receives the files that
        /// GetFolderObjects replays.
        /// </summary>
        private TORTEZA.Storage.IStorageReader _storageReaderInstance;
        private PartitionInfo _currentPartitionInfo;
        /// <summary>
        /// Held only to be handed back through CurrentSysStorageReaderInstance and CloneReader; no
        /// scan step uses it.
        /// </summary>
        private SysReader _sysStorageReaderInstance;

        /// <summary>
        /// Stays null until ReadBootSector succeeds. Calling .Value earlier throws
        /// InvalidOperationException, so a scan run before GetPartitionInformation fails.
        /// </summary>
        private FAT32Structure.BootSectorOrVBR? _bootSector;

        /// <summary>
        /// Maps a folder node number to that folder's items. The folder itself sits under its own
        /// node number, and its files sit under their file node numbers. Subfolders are stored
        /// under their own keys, not inside the parent's dictionary.
        /// </summary>
        private Dictionary<Int64, Dictionary<Int64, Object>> _allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();
        /// <summary>
        /// Folders still to be read, each paired with its first cluster. Entries are processed
        /// first in, first out.
        /// </summary>
        private Queue<KeyValuePair<SysFolder, UInt32>> _allPendingFolders = new Queue<KeyValuePair<SysFolder, UInt32>>();
        /// <summary>
        /// Disk offsets of clusters already read as directories, plus any offsets the carver adds.
        /// The sweep skips these offsets. HashSet.Add returns false on a revisit, which ends cyclic
        /// FAT chains.
        /// </summary>
        private HashSet<Int64> _allProcessedDiskOffsets = new HashSet<Int64>();
        /// <summary>
        /// Absolute disk offsets where "FILE0" was found during a formatted scan.
        /// ObtainStrayFileOffset hands the list out.
        /// </summary>
        private List<Int64> m_lstStrayNTFSFiles = new List<Int64>();
        /// <summary>
        /// The first FAT copy, loaded on the first ReadNextClusterFromFAT call. Reset does not
        /// clear it, so it carries over to later scans on the same instance.
        /// </summary>
        private Byte[] _fileAllocationTable;
        private Int32 _noNameFileIterator = 0;
        private Int32 _genericDirectoryIterator = 0;
        /// <summary>
        /// Starts at 1 because node 0 is the root. Files and folders share this counter, so no two
        /// items in one folder's dictionary collide.
        /// </summary>
        private Int64 _nodeIterator = 1;

        public const Int64 RootFolderNodeNumberInFAT16 = 0;
        public const Int64 OrphanFolderNodeNumber = -1;
        /// <summary>
        /// Fixed node numbers sit at 0 or below, outside the range the counter hands out.
        /// </summary>
        private const Int64 RawFilesDirectoryNodeNumber = -2;
        /// <summary>
        /// Size of each read in the sweep: 32 MiB. The last read of the sweep may be shorter.
        /// </summary>
        private const Int32 ScanChunkSize = 32 * 1024 * 1024;

        public const string NoNameFileName = "NoName";
        public static string AllCSVReportDirectoryPath = "Reports" + System.IO.Path.DirectorySeparatorChar;

        /// <summary>
        /// FAT entries 0 and 1 are reserved, so cluster 2 starts the data region.
        /// </summary>
        private const UInt32 FirstDataCluster = 2;
        private const UInt32 BadCluster = 0xFFF7;
        /// <summary>
        /// Volatile so that a StopScan call from another thread is seen by the scan loops.
        /// </summary>
        private volatile bool _isStopScan = false;

        private static readonly ILog LoggerInstance = LogManager.GetLogger(typeof(FAT16Reader));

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

        public SysReader CurrentSysStorageReaderInstance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _sysStorageReaderInstance; }
        }

        public PartitionInfo CurrentPartitionInfo
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo; }
        }

        #region Event Handlers
        public event DelFileFound eFileFoundEvent;
        public event DelFolderFound eFolderFoundEvent;
        public event UpdatePercent eUpdatePercent;

        #endregion

        /// <summary>
        /// Only stores the three references. The boot sector is not parsed until
        /// GetPartitionInformation is called.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FAT16Reader(TORTEZA.Storage.IStorageReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            _storageReaderInstance = storageReaderInstance;
            _currentPartitionInfo = currentPartitionInfo;
            _sysStorageReaderInstance = sysStorageReaderInstance;
        }

        /// <summary>
        /// Parses currentPartitionInfo.BootSector and writes the geometry, reader ID and label back
        /// into it. PartitionID must not be null. The result is false when the boot sector is
        /// rejected, and also when the root directory read that follows it fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            Byte[] bootSector = currentPartitionInfo.BootSector;
            _currentPartitionInfo = currentPartitionInfo;
            Boolean isPartitionInfoFound = ReadBootSector(ref bootSector, out _bootSector);
            if (isPartitionInfoFound)
            {
                // Set Reader ID from the volume serial number
                currentPartitionInfo.PartitionID.ReaderId = _bootSector.Value.SerialNumberOfPartition.ToString("X8");
                // For example, 512 bytes per sector × 4 sectors per cluster gives the
                // BytesPerCluster of 2048 set below.
                currentPartitionInfo.BytesPerSectors = (Int64)_bootSector.Value.BytesPerLogicalSector;
                currentPartitionInfo.SectorsPerCluster = (Int64)_bootSector.Value.LogicalSectorsPerCluster;
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                // Get Partition Label from the volume label entry of the root directory.
                isPartitionInfoFound = _storageReaderInstance.GetDataBufferFromDiskOffset(GetRootDirectoryDiskOffset(), out bootSector, 512);
                currentPartitionInfo.PartitionLabel = String.Empty;
                // Only the first root entry is checked. Attribute low nibble 0x08 means volume ID
                // without the long-name pattern 0x0F. If another entry comes first, the label
                // stays empty.
                if (isPartitionInfoFound && (bootSector[11] & 0x0F) == 0x08) currentPartitionInfo.PartitionLabel = Encoding.ASCII.GetString(bootSector, 0, 11).Trim();
            }

            return isPartitionInfoFound;
        }

        /// <summary>
        /// Returns null when the parent folder is unknown, the file is missing, or the key holds
        /// the folder's own entry (the as cast yields null).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile GetFile(FileID fileID)
        {
            Dictionary<Int64, Object> folderItems;
            if (_allFolders.TryGetValue(fileID.ParentFolderID.FolderNodeNumber, out folderItems) && folderItems.ContainsKey(fileID.FileNodeNumber)) return folderItems[fileID.FileNodeNumber] as SysFile;
            else return null;
        }

        /// <summary>
        /// Removes the file only from its parent's dictionary. Returns false if either the folder
        /// or the file is missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean Remove(FileID fileID)
        {
            Dictionary<Int64, Object> folderItems;
            return _allFolders.TryGetValue(fileID.ParentFolderID.FolderNodeNumber, out folderItems) && folderItems.Remove(fileID.FileNodeNumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean NormalScan(FSReaderScanParams p_objScanParams)
        {
            // Resets the stop flag and all scan state, so node numbers restart at 1 and every
            // folder is reported again.
            _isStopScan = false;
            Reset();
            // Create Root and Orphan Folder, then read the root directory and every folder found in it
            SysFolder rootFolder = CreateFolder("Partition(FAT16)", RootFolderNodeNumberInFAT16, null, false);
            RaiseFolderFoundEvent(rootFolder);
            RaiseFolderFoundEvent(CreateFolder("Orphan-Folder", OrphanFolderNodeNumber, rootFolder, false));
            Byte[] buffer = null;
            // Reads the whole fixed root region in one call: MaximumRootEntries × 32 bytes, for
            // example 512 × 32 = 16384. This region lies before the data region, so the sweep
            // never reaches it.
            Boolean boolIsScanSuccessful = _storageReaderInstance.GetDataBufferFromDiskOffset(GetRootDirectoryDiskOffset(), out buffer, _bootSector.Value.MaximumRootEntries * FAT32Structure.FileEntrySize);
            if (boolIsScanSuccessful)
            {
                ReadAllEntries(buffer, rootFolder);
                // Drains the subfolders that ReadAllEntries queued, and any that those subfolders
                // queue in turn.
                ProcessPendingFolders();
            }

            // Reflects only the root read; failed reads deeper in the tree are skipped without
            // affecting the result.
            return boolIsScanSuccessful;
        }

        #region formatted scan methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean FormattedScan(FSReaderScanParams p_objScanParams)
        {
            // The folders reached from the root, deleted ones included; then the clusters no folder was read from
            Boolean boolIsScanSuccessful = NormalScan(p_objScanParams);
            // Runs only after a successful normal scan. That scan fills _allProcessedDiskOffsets,
            // so folders that were already read are not listed again under DIRn.
            if (boolIsScanSuccessful) TraverseRemainingBlock();

            return boolIsScanSuccessful;
        }

        /// <summary>
        /// Walks from cluster 2 to Offset + TotalSpace one cluster slot at a time. TotalSpace is
        /// not set in this class; it must come with the partition info.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TraverseRemainingBlock()
        {
            Int64 bytesPerCluster = _currentPartitionInfo.BytesPerCluster;
            Int64 dataRegionOffset = GetDiskOffsetFrom(FirstDataCluster);
            Int64 endingAddress = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace;
            // Reports 0 first. Each chunk then reports its start as a percentage of the data
            // region.
            if (eUpdatePercent != null) eUpdatePercent(0);

            // Stops when less than one cluster remains. For example, with data at 1 MiB and the
            // end at 100 MiB, the reads start at 1, 33, 65 and 97 MiB, and the last read is 3 MiB
            // long.
            for (Int64 startingAddress = dataRegionOffset; startingAddress + bytesPerCluster <= endingAddress && !_isStopScan; startingAddress += ScanChunkSize)
            {
                Byte[] buffer = null;
                // A failed read skips the whole chunk, up to 32 MiB, without any retry.
                if (!_storageReaderInstance.GetDataBufferFromDiskOffset(startingAddress, out buffer, (Int32)Math.Min(ScanChunkSize, endingAddress - startingAddress)) || buffer == null) continue;
                // When BytesPerCluster divides 32 MiB, every diskOffset stays cluster-aligned
                // across chunks. A trailing partial cluster is ignored.
                for (Int32 index = 0; index + bytesPerCluster <= buffer.Length && !_isStopScan; index += (Int32)bytesPerCluster)
                {
                    Int64 diskOffset = startingAddress + index;
                    if (_allProcessedDiskOffsets.Contains(diskOffset)) continue;
                    Int32 nFileTypeId = -1;
                    Byte[] clusterData = new Byte[bytesPerCluster];
                    Array.Copy(buffer, index, clusterData, 0, bytesPerCluster);
                    // Runs on every unvisited cluster, whether or not the cluster turns out to be
                    // a directory or raw data.
                    ExamineClusterForNTFSFiles(clusterData, diskOffset);
                    if (IsDirectoryClusterFound(clusterData))
                    {
                        // A folder no entry leads to any more: listed in a generic directory under the root
                        SysFolder genericDirectory = CreateFolder("DIR" + (++_genericDirectoryIterator).ToString(), _nodeIterator++, GetFolder(RootFolderNodeNumberInFAT16), true);
                        RaiseFolderFoundEvent(genericDirectory);
                        // Converts the offset back to a cluster number. With 2048-byte clusters,
                        // dataRegionOffset + 10240 gives 10240 / 2048 + 2 = cluster 7. The chain's
                        // offsets get marked, so later clusters of the same chain are skipped. The
                        // generic folder is marked deleted, so everything under it is too.
                        ReadAllEntries(ReadDirectoryClusters((UInt32)((diskOffset - dataRegionOffset) / bytesPerCluster) + FirstDataCluster), genericDirectory);
                        ProcessPendingFolders();
                    }
                    else if (FileTypeSignatures.IsRawDataFound(ref clusterData, out nFileTypeId) && RawDataReader.CheckDuplication(diskOffset))
                    {
                        SysFile fileFromRaw = null;
                        // _allProcessedDiskOffsets is passed by ref; any offsets the carver
                        // records there are skipped by the check above.
                        if (RawDataReader.GenerateFileFromRawData(_storageReaderInstance, bytesPerCluster, diskOffset, out fileFromRaw, ref nFileTypeId, ref _allProcessedDiskOffsets)) AddRawFile(nFileTypeId, fileFromRaw);
                    }
                }

                //update percentage
                if (eUpdatePercent != null) eUpdatePercent((Int32)((startingAddress - dataRegionOffset) * 100 / (endingAddress - dataRegionOffset)));
            }
        }

        /// <summary>
        /// Files each carved file under Raw Files, in one folder per extension, marks it deleted,
        /// and gives it the next node number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddRawFile(Int32 p_intFileTypeID, SysFile f_objFileFromRaw)
        {
            // Carved files are listed in Raw Files, one folder per extension
            if (!_allFolders.ContainsKey(RawFilesDirectoryNodeNumber)) RaiseFolderFoundEvent(CreateFolder("Raw Files", RawFilesDirectoryNodeNumber, GetFolder(RootFolderNodeNumberInFAT16), true));
            Int64 t_longNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
            if (!RawDataReader.CheckIfFolderForExtensionIsCreated(p_intFileTypeID, ref _allFolders))
                RaiseFolderFoundEvent(CreateFolder(f_objFileFromRaw.Name.Substring(f_objFileFromRaw.Name.LastIndexOf(".") + 1).ToUpper(), t_longNodeNumber, GetFolder(RawFilesDirectoryNodeNumber), true));
            f_objFileFromRaw.Deleted = true;
            f_objFileFromRaw.FileID = new FileID();
            f_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator++;
            RaiseFileFoundEvent(f_objFileFromRaw, GetFolder(t_longNodeNumber));
        }

        /// <summary>
        /// Hands out the list itself, not a copy. Returns null and false when nothing was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean ObtainStrayFileOffset(out List<Int64> p_lstStrayFilesOffset)
        {
            p_lstStrayFilesOffset = m_lstStrayNTFSFiles.Count > 0 ? m_lstStrayNTFSFiles : null;
            return p_lstStrayFilesOffset != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExamineClusterForNTFSFiles(Byte[] p_byteDataBuffer, Int64 p_longOffset)
        {
            // Each "FILE0" may start an MFT record of an NTFS volume that once lay here
            for (Int32 index = 0; index + 4 < p_byteDataBuffer.Length; index++)
            {
                if (p_byteDataBuffer[index] == 'F' && p_byteDataBuffer[index + 1] == 'I' && p_byteDataBuffer[index + 2] == 'L' && p_byteDataBuffer[index + 3] == 'E' && p_byteDataBuffer[index + 4] == '0')
                {
                    // Stores the absolute disk offset of the match. List.Contains is a linear
                    // search, so duplicates are avoided at a cost that grows with the list.
                    if (!m_lstStrayNTFSFiles.Contains(p_longOffset + index)) m_lstStrayNTFSFiles.Add(p_longOffset + index);
                }
            }
        }

        /// <summary>
        /// Needs at least two entries. Both entries must carry the directory bit 0x10 and the names
        /// "." and "..", each padded with spaces to 11 bytes. A null buffer gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean IsDirectoryClusterFound(Byte[] buffer)   //A directory cluster starts with the "." and ".." entries
        {
            return buffer != null && buffer.Length >= FAT32Structure.FileEntrySize * 2 && (buffer[11] & 0x10) == 0x10 && (buffer[43] & 0x10) == 0x10 &&
                Encoding.ASCII.GetString(buffer, 0, 11) == ".          " && Encoding.ASCII.GetString(buffer, 32, 11) == "..         ";
        }
        #endregion

        /// <summary>
        /// Returns the same three references this reader holds, with no copies, and always returns
        /// true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Boolean CloneReader(out TORTEZA.Storage.IStorageReader p_objStorageReader, out PartitionInfo p_objPartitionInfo, out SysReader p_objSysStorageReader)
        {
            p_objStorageReader = this._storageReaderInstance;
            p_objPartitionInfo = this._currentPartitionInfo;
            p_objSysStorageReader = this._sysStorageReaderInstance;
            return true;
        }

        /// <summary>
        /// Builds the path and PathSequence from the parent. The root has no parent, so its
        /// ParentFolderID is its own number. With label "DATA", the root becomes
        /// "\DATA\Partition(FAT16)" and a child "DOCS" becomes "\DATA\Partition(FAT16)\DOCS".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SysFolder CreateFolder(String name, Int64 folderNodeNumber, SysFolder parentFolder, Boolean isDeleted)
        {
            SysFolder folder = new SysFolder();
            folder.Name = name;
            folder.Deleted = isDeleted;
            folder.FolderType = SysFolderType.Normal;
            folder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            folder.ParentFolderID = parentFolder == null ? folderNodeNumber : parentFolder.FolderID.FolderNodeNumber;
            folder.FolderPath = (parentFolder == null ? @"\" + _currentPartitionInfo.PartitionLabel : parentFolder.FolderPath) + @"\" + name;
            // Copies the parent's dictionary, so adding this folder's own pair leaves the parent's
            // sequence unchanged.
            folder.PathSequence = parentFolder == null ? new Dictionary<Int64, String>() : new Dictionary<Int64, String>(parentFolder.PathSequence);
            folder.PathSequence[folderNodeNumber] = name;

            return folder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SysFolder GetFolder(Int64 folderNodeNumber)
        {
            // Throws KeyNotFoundException for a folder that was never registered. It relies on
            // each folder being stored under its own node number.
            return _allFolders[folderNodeNumber][folderNodeNumber] as SysFolder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFolderFoundEvent(SysFolder folder)
        {
            // A folder's items are kept under its node number, the folder itself first
            _allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();
            _allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);
            // The event fires after registration, so a handler can already look the folder up.
            if (eFolderFoundEvent != null) eFolderFoundEvent(folder);
        }

        /// <summary>
        /// The parent must already be registered. Dictionary.Add throws on a node number that is
        /// already present.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFileFoundEvent(SysFile file, SysFolder parentFolder)
        {
            file.FileID.ParentFolderID = parentFolder.FolderID;
            file.FolderPath = parentFolder.FolderPath + @"\" + file.Name;
            file.FilePath = new List<String>();
            // FolderPath here already ends with the file name, and it is the only entry in
            // FilePath.
            file.FilePath.Add(file.FolderPath);
            _allFolders[parentFolder.FolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
            if (eFileFoundEvent != null) eFileFoundEvent(file);
        }

        /// <summary>
        /// Dequeues folders first in, first out until the queue is empty or a stop is requested.
        /// Entries left behind by a stop are cleared by the next Reset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessPendingFolders()
        {
            Int32 count = 0;
            while (_allPendingFolders.Count > 0 && !_isStopScan)
            {
                KeyValuePair<SysFolder, UInt32> pendingFolder = _allPendingFolders.Dequeue();
                count++;
                // Capped at 90. For example, after 3 folders with 7 still queued, 3 × 100 / 10 =
                // 30.
                if (eUpdatePercent != null) eUpdatePercent(Math.Min(90, count * 100 / (count + _allPendingFolders.Count)));
                Byte[] buffer = ReadDirectoryClusters(pendingFolder.Value);
                // A cluster that no longer starts with "." and ".." holds no folder any more
                if (IsDirectoryClusterFound(buffer)) ReadAllEntries(buffer, pendingFolder.Key);
            }
        }

        /// <summary>
        /// Concatenates the chain's clusters. It stops at a chain-end value, at a cluster already
        /// read, or on a failed disk or FAT read. If the first cluster was already read, the result
        /// is empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Byte[] ReadDirectoryClusters(UInt32 clusterNumber)
        {
            // The folder's cluster chain, each cluster read once per scan; a deleted folder's chain ends at its first cluster
            List<Byte> directoryEntries = new List<Byte>();
            while (!IsClusterChainEnd(clusterNumber) && _allProcessedDiskOffsets.Add(GetDiskOffsetFrom(clusterNumber)))
            {
                Byte[] buffer = null;
                if (!_storageReaderInstance.GetDataBufferFromDiskOffset(GetDiskOffsetFrom(clusterNumber), out buffer, (Int32)_currentPartitionInfo.BytesPerCluster)) break;
                directoryEntries.AddRange(buffer);
                if (!ReadNextClusterFromFAT(clusterNumber, out clusterNumber)) break;
            }

            return directoryEntries.ToArray();
        }

        /// <summary>
        /// Walks 32-byte entries until the buffer ends, an entry starts with 0x00 (end of
        /// directory), or a stop is requested. Deleted entries (0xE5) are still processed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadAllEntries(Byte[] buffer, SysFolder parentFolder)
        {
            String name = null;
            for (Int32 index = 0; index + FAT32Structure.FileEntrySize <= buffer.Length && buffer[index] != 0x00 && !_isStopScan; index += FAT32Structure.FileEntrySize)
            {
                Byte attributes = buffer[index + 11];
                if ((attributes & 0x0F) == 0x0F) //Long Entry: its parts come last part first
                {
                    // Each long-name entry holds 13 UTF-16 characters, at byte offsets 1 (5
                    // chars), 14 (6 chars) and 28 (2 chars).
                    String part = Encoding.Unicode.GetString(buffer, index + 1, 10) + Encoding.Unicode.GetString(buffer, index + 14, 12) + Encoding.Unicode.GetString(buffer, index + 28, 4);
                    // Parts are prepended. "LongFileName.txt" is stored as "txt" first and then
                    // "LongFileName.", so the name builds up as "txt", then "LongFileName.txt".
                    // Text after the first NUL, including padding, is cut off.
                    name = (part.IndexOf('\0') < 0 ? part : part.Substring(0, part.IndexOf('\0'))) + name;
                    continue;
                }
                // The long-name test comes first because 0x0F also has the volume bit 0x08 set.
                if (buffer[index] != '.' && (attributes & 0x08) == 0) //not "." or "..", not Volume Id
                {
                    if ((attributes & 0x10) == 0x10) ReadDirectoryFromFATEntry(index, parentFolder, buffer, name);
                    else ReadFileFromFATEntry(index, parentFolder, buffer, name);
                }
                // Any long name that was collected belongs only to the entry just handled, so it
                // is cleared even after ".", ".." or a label entry.
                name = null;
            }
        }

        /// <summary>
        /// Reads the entry fields: creation time and date at 14 and 16, access date at 18, write
        /// time and date at 22 and 24, start cluster at 26, size at 28.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadFileFromFATEntry(Int32 startIndex, SysFolder parentFolder, Byte[] buffer, String name)
        {
            SysFile file = new SysFile();
            // A file inside a deleted folder counts as deleted even if its own entry is intact.
            file.Deleted = 0xE5 == buffer[startIndex] || parentFolder.Deleted;
            file.FileID = new FileID();
            file.FileID.FileNodeNumber = _nodeIterator++;
            // Encoding.ASCII decodes 0xE5 as '?', so a deleted file's short name starts with '?'.
            file.ShortName = GetShortName(buffer, startIndex);
            file.Name = String.IsNullOrEmpty(name) ? file.ShortName : name;
            file.Attributes = (Int32)buffer[startIndex + 11];
            file.Created = ToDateTime(buffer, startIndex + 16, startIndex + 14);
            file.LastAccess = ToDateTime(buffer, startIndex + 18, -1);
            file.Modified = ToDateTime(buffer, startIndex + 24, startIndex + 22);
            // Boxed as UInt32 because ConvertFAT16FileClustersChainToDataRuns unboxes it as
            // UInt32; a different boxed type would throw InvalidCastException.
            file.ReaderStream = (UInt32)BitConverter.ToUInt16(buffer, startIndex + 26);
            // SizeOnDisk is set to the byte size from the entry, not rounded up to whole clusters.
            file.ActualSize = file.SizeOnDisk = (Int64)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;
            file.VMReaderStream = ConvertFAT16FileClustersChainToDataRuns(file);
            RaiseFileFoundEvent(file, parentFolder);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReadDirectoryFromFATEntry(Int32 startIndex, SysFolder parentFolder, Byte[] buffer, String name)
        {
            String shortName = GetShortName(buffer, startIndex);
            SysFolder folder = CreateFolder(String.IsNullOrEmpty(name) ? shortName : name, _nodeIterator++, parentFolder, 0xE5 == buffer[startIndex] || parentFolder.Deleted);
            folder.ShortName = shortName;
            folder.Attributes = (Int32)buffer[startIndex + 11];
            folder.Created = ToDateTime(buffer, startIndex + 16, startIndex + 14);
            folder.LastAccess = ToDateTime(buffer, startIndex + 18, -1);
            folder.Modified = ToDateTime(buffer, startIndex + 24, startIndex + 22);
            RaiseFolderFoundEvent(folder);
            // The folder is registered now, but its children are read later from the queue, in
            // breadth-first order.
            _allPendingFolders.Enqueue(new KeyValuePair<SysFolder, UInt32>(folder, BitConverter.ToUInt16(buffer, startIndex + 26)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private String GetShortName(Byte[] buffer, Int32 startIndex)
        {
            String shortName = Encoding.ASCII.GetString(buffer, startIndex, FAT32Structure.FileNameLength).Trim();
            String extension = Encoding.ASCII.GetString(buffer, startIndex + FAT32Structure.FileNameLength, FAT32Structure.FileExtensionLength).Trim();
            if (extension.Length > 0) shortName += "." + extension;

            // Gives "README.TXT" from "README  TXT". A blank name becomes NoName1, NoName2 and so
            // on, with the counter reset each scan.
            return shortName.Length > 0 ? shortName : NoNameFileName + (++_noNameFileIterator).ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private DateTime ToDateTime(Byte[] buffer, Int32 dateIndex, Int32 timeIndex)
        {
            // MS-DOS date (year from 1980, month, day) and time (hour, minute, seconds / 2)
            Int32 date = BitConverter.ToUInt16(buffer, dateIndex);
            // The access field holds only a date, so its time becomes midnight.
            Int32 time = timeIndex < 0 ? 0 : BitConverter.ToUInt16(buffer, timeIndex);
            try
            {
                // Time 0x7BCF gives 15 h, 30 min and 15 × 2 = 30 s. An all-zero date has month 0,
                // which throws ArgumentOutOfRangeException and yields DateTime.MinValue.
                return new DateTime((date >> 9) + 1980, (date & 0x1E0) >> 5, date & 0x1F, time >> 11, (time & 0x7E0) >> 5, (time & 0x1F) * 2);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LoggerInstance.Error(ex.Message);
                return DateTime.MinValue;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadBootSector(ref Byte[] buffer, out FAT32Structure.BootSectorOrVBR? bootSector)
        {
            // The BIOS parameter block, as in FAT32, and the FAT16 extended boot record
            Boolean isReadSuccessfull = false;
            bootSector = null;
            // Any field of the struct not read below keeps its default value.
            if (_storageReaderInstance.IsBootSignatureFound(ref buffer))
            {
                FAT32Structure.BootSectorOrVBR t_objBootSector = new FAT32Structure.BootSectorOrVBR();
                t_objBootSector.BytesPerLogicalSector = BitConverter.ToUInt16(buffer, 11);
                t_objBootSector.LogicalSectorsPerCluster = buffer[13];
                t_objBootSector.CountOfReservedLogicalSectors = BitConverter.ToUInt16(buffer, 14);
                t_objBootSector.NumberOfCopiesOfFileAllocationTables = buffer[16];
                t_objBootSector.MaximumRootEntries = BitConverter.ToUInt16(buffer, 17);
                t_objBootSector.SectorsPerFAT = BitConverter.ToUInt16(buffer, 22);
                t_objBootSector.SerialNumberOfPartition = BitConverter.ToUInt32(buffer, 39);

                // Both values are later used as divisors or multipliers of offsets, so a zero in
                // either rejects the sector and leaves bootSector null.
                if (t_objBootSector.BytesPerLogicalSector == 0 || t_objBootSector.LogicalSectorsPerCluster == 0) return isReadSuccessfull;

                bootSector = t_objBootSector;
                isReadSuccessfull = true;
            }
            return isReadSuccessfull;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Int64 GetRootDirectoryDiskOffset()   //Root directory lies after the File Allocation Tables
        {
            // Reserved sectors plus all FAT copies, in bytes. For example, (4 + 2 × 256) × 512 =
            // 264192 bytes past the partition offset. The Int64 cast keeps the product from
            // overflowing.
            return _currentPartitionInfo.Offset + (_bootSector.Value.CountOfReservedLogicalSectors + (Int64)_bootSector.Value.NumberOfCopiesOfFileAllocationTables * _bootSector.Value.SectorsPerFAT) * _bootSector.Value.BytesPerLogicalSector;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Int64 GetDiskOffsetFrom(UInt32 clusterNumber)   //data clusters start at 2, after the root directory
        {
            // Rounds the root region up to whole sectors. For example, 100 entries = 3200 bytes
            // becomes 3584, while 512 entries = 16384 bytes stays the same.
            Int64 rootDirectorySize = ((Int64)_bootSector.Value.MaximumRootEntries * FAT32Structure.FileEntrySize + _bootSector.Value.BytesPerLogicalSector - 1) / _bootSector.Value.BytesPerLogicalSector * _bootSector.Value.BytesPerLogicalSector;
            // Cluster 2 maps to the first byte after the root region, and each further cluster
            // adds BytesPerCluster.
            return GetRootDirectoryDiskOffset() + rootDirectorySize + (Int64)(clusterNumber - FirstDataCluster) * _currentPartitionInfo.BytesPerCluster;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DataRunAttribute> ConvertFAT16FileClustersChainToDataRuns(SysFile currentFile)
        {
            // One run per cluster, the last cut to the size; a deleted file's freed chain is taken as contiguous
            List<DataRunAttribute> dataRuns = null;
            UInt32 nextClusterNumber = (UInt32)currentFile.ReaderStream; //ReaderStream holds the start cluster number
            // Returns null when the size is 0 or the start cluster is already a chain-end value.
            // For example, size 5000 with 2048-byte clusters gives runs of 2048, 2048 and 904
            // bytes.
            for (Int64 allocatedBytes = 0; allocatedBytes < currentFile.ActualSize && !IsClusterChainEnd(nextClusterNumber) && !_isStopScan; allocatedBytes += _currentPartitionInfo.BytesPerCluster)
            {
                DataRunAttribute dataRunAttribute = new DataRunAttribute();
                dataRunAttribute.VCNOffset = GetDiskOffsetFrom(nextClusterNumber);
                dataRunAttribute.ClusterLength = Math.Min(_currentPartitionInfo.BytesPerCluster, currentFile.ActualSize - allocatedBytes);
                if (dataRuns == null) dataRuns = new List<DataRunAttribute>();
                dataRuns.Add(dataRunAttribute);
                // A deleted file's FAT entries are freed, so consecutive cluster numbers stand in
                // for the chain.
                if (currentFile.Deleted) nextClusterNumber++;
                else if (!ReadNextClusterFromFAT(nextClusterNumber, out nextClusterNumber)) break;
            }

            return dataRuns;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadNextClusterFromFAT(UInt32 startClusterNumber, out UInt32 nextClusterNumber)
        {
            Boolean isRead = false;
            nextClusterNumber = UInt32.MaxValue;
            if (_fileAllocationTable == null)
            {
                //Without the disk offset of the partition the FAT cannot be read, hence the offset is added.
                Int64 fileAllocationTableOffset = _currentPartitionInfo.Offset + _bootSector.Value.CountOfReservedLogicalSectors * _currentPartitionInfo.BytesPerSectors;
                _storageReaderInstance.GetDataBufferFromDiskOffset(fileAllocationTableOffset, out _fileAllocationTable, _bootSector.Value.SectorsPerFAT * _bootSector.Value.BytesPerLogicalSector);
            }
            //Each FAT16 entry is 2 bytes long
            if (_fileAllocationTable != null && (Int64)startClusterNumber * 2 + 2 <= _fileAllocationTable.Length)
            {
                // For example, cluster 5 is read from bytes 10 and 11 of the table.
                nextClusterNumber = BitConverter.ToUInt16(_fileAllocationTable, (Int32)startClusterNumber * 2);
                isRead = true;
            }

            // On false, nextClusterNumber stays UInt32.MaxValue, which IsClusterChainEnd also
            // treats as the end of a chain.
            return isRead;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean IsClusterChainEnd(UInt32 nextClusterNumber)
        {
            // free (0), reserved (1), bad (0xFFF7) and end of chain (0xFFF8-0xFFFF) lead to no data cluster
            return nextClusterNumber < FirstDataCluster || nextClusterNumber >= BadCluster;
        }

        /// <summary>
        /// This method is for getting all files that are present in the given folder.
        /// This is added for controller(parent to virtual memory reader, who has multiple file system readers to access)
        /// </summary>
        /// <param name="p_objFolderID">ID of the folder whose items are required; may be root folder or user defined folder</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object[] GetFolderObjects(FolderID p_objFolderID)
        {
            _isStopScan = false;
            Dictionary<Int64, Object> node;
            // An unknown folder yields an empty array.
            if (!_allFolders.TryGetValue(p_objFolderID.FolderNodeNumber, out node)) return new Object[0];
            foreach (Object nodeItem in node.Values)
            {
                if (_isStopScan)
                {
                    break;
                }
                // Replays each file to the storage reader's handler. The stop flag is cleared
                // before and after, so StopScan here ends only the replay.
                if (nodeItem is SysFile) _storageReaderInstance.FileSystemReader_eFileFoundEvent(nodeItem as SysFile);
            }
            _isStopScan = false;
            // The folder's own entry is among the returned values; subfolders are not, because
            // they live under their own keys.
            return node.Values.ToArray();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Reset()
        {
            // Clears the folders, the queue, the visited offsets and the counters.
            // _fileAllocationTable and m_lstStrayNTFSFiles are not cleared.
            _allFolders.Clear();
            _allPendingFolders.Clear();
            _allProcessedDiskOffsets.Clear();
            _noNameFileIterator = 0;
            _genericDirectoryIterator = 0;
            _nodeIterator = 1;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            // Read by the scan, queue and sweep loops. NormalScan clears the flag again at its
            // start.
            _isStopScan = true;
        }
    }

}
