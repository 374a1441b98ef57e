/*
 * Catalogues the files and folders of a FAT32 partition in memory and announces each one through
 * events, with optional CSV reports. GetPartitionInformation must run first, because it parses the
 * boot sector into _bootSector and sets the sector and cluster sizes that all offset math uses.
 * NormalScan walks from the root directory, follows cluster chains through the FAT, and queues
 * subfolders until the pending loop opens them. FormattedScan repeats that walk with folders keyed
 * by disk offset, then sweeps the data region for unread directory clusters, raw file signatures
 * and FILE0 records. Both share _allFolders and the node counter, which Reset clears.
 */
using System;
using System.Collections.Generic;

using PrinoVex.VHDStorage.Core;
using TORTEZA.FileSystemItems;
using PrinoVex.Storage.IO;
using System.Linq;
using System.Text;
using PrinoVex.IO;
using TORTEZA.FileSystemReader;
using System.IO;
using log4net;
using System.Runtime.CompilerServices;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Node numbers identify items. 0 is the normal-scan root, -1 is the orphan folder and -2 is
    /// the raw-files folder. Entries read from disk take numbers from _nodeIterator. A formatted
    /// scan keys its root and its directories by disk offset instead.
    /// </summary>
    public class FAT32Reader : IFileSystemReader
    {

        /// <summary>
        /// Supplies every disk read. Offsets handed to it are absolute, because GetDiskOffsetFrom
        /// adds the partition offset to every cluster position.
        /// </summary>
        private TORTEZA.Storage.IStorageReader _storageReaderInstance;
        /// <summary>
        /// Partition geometry that all offset math shares. BytesPerCluster sets the size of every
        /// directory read and of every slice the data-region sweep examines.
        /// </summary>
        private PartitionInfo _currentPartitionInfo;
        private SysReader _sysStorageReaderInstance;

        /// <summary>
        /// Parsed boot sector, set by GetPartitionInformation through ReadBootSector. Every method
        /// that reads .Value on it throws InvalidOperationException if no boot sector has been
        /// parsed yet, so scans depend on that call having succeeded.
        /// </summary>
        private FAT32Structure.BootSectorOrVBR? _bootSector;

        /// <summary>
        /// Node numbers of every accepted file. AddFile checks this set to pick a fresh number when
        /// one is already taken.
        /// </summary>
        private HashSet<Int64> _allFiles;
        /// <summary>
        /// Absolute disk offsets of clusters already read during a formatted scan, so the
        /// data-region sweep skips them. It is also passed by ref to RawDataReader.
        /// </summary>
        private HashSet<Int64> _allProcessedDiskOffsets;
        /// <summary>
        /// Catalogue keyed by folder node number. Each inner dictionary maps node numbers to the
        /// folder itself, stored under its own number, and to the files whose parent it is, so a
        /// folder is fetched as _allFolders[n][n].
        /// </summary>
        private Dictionary<Int64, Dictionary<Int64, Object>> _allFolders;
        /// <summary>
        /// Items set aside as pending whose node number was already catalogued. They feed the
        /// duplicate reports.
        /// </summary>
        private Dictionary<Int64, SysFile> _allDuplicateFiles;
        private Dictionary<Int64, SysFolder> _allDuplicateFolders;
        /// <summary>
        /// Folders read from directory entries but not yet opened. The Raise methods also put here
        /// folders whose parent was unknown. Keyed by node number.
        /// </summary>
        private Dictionary<Int64, SysFolder> _allPendingFolders;
        /// <summary>
        /// Start cluster of each queued folder, under the same node number as its entry in
        /// _allPendingFolders.
        /// </summary>
        private Dictionary<Int64, UInt32> _allPendingFolderClusters;
        private Dictionary<Int64, SysFile> _allPendingFiles;
        /// <summary>
        /// Node numbers already opened by a pending-folder loop, so a folder queued twice is read
        /// once.
        /// </summary>
        private List<Int64> _allProcessedFolderNumbers;
        /// <summary>
        /// Absolute offsets where the ASCII bytes FILE0 were found. ObtainStrayFileOffset hands
        /// these out.
        /// </summary>
        private List<Int64> m_lstStrayNTFSFiles;
        /// <summary>
        /// Paths registered during a formatted scan. A folder or file whose computed path equals
        /// one of them is not added again.
        /// </summary>
        private List<string> RegisteredPath;

        /// <summary>
        /// Disk offset of the first data run of each file read in a formatted scan, each offset
        /// stored once.
        /// </summary>
        private List<Int64> m_VHDInternalData;
        /// <summary>
        /// Clusters already read in the directory being walked. Adding a repeated cluster fails,
        /// which ends the chain, so a chain that loops back cannot recurse forever.
        /// </summary>
        private HashSet<UInt32> _visitedDirectoryClusters;

        /// <summary>
        /// Slot 0 holds the failed-items report and slots 1 to 6 hold the reports named in
        /// CreateCSVReports. Slots stay null unless the matching setting was on when the reader was
        /// built.
        /// </summary>
        private PrinoVex.Storage.IO.CSVWriter[] _csvWriter = new PrinoVex.Storage.IO.CSVWriter[7];
        /// <summary>
        /// First FAT, loaded on first use by GetFileAllocationTable. Reset does not clear it, so it
        /// is kept for the reader's lifetime.
        /// </summary>
        private Byte[] _fileAllocationTable;
        private Int32 _count = 1;
        /// <summary>
        /// Counter behind generated names such as NoName1. Files and folders share it.
        /// </summary>
        private Int32 _noNameFileIterator = 0;

        /// <summary>
        /// Raised only by the formatted-scan entry readers, FolderCount for shown folders and
        /// FileCount for every file entry read. Reset does not clear either.
        /// </summary>
        public Int32 FolderCount = 0;
        public Int32 FileCount = 0;

        public const Int64 RootFolderNodeNumberInFAT32 = 0;
        public const Int64 OrphanFolderNodeNumber = -1;
        private const Int64 RawFilesDirectoryNodeNumber = -2;
        /// <summary>
        /// First data cluster. GetDiskOffsetFrom maps it to the start of the data region, which the
        /// sweeps use as their base.
        /// </summary>
        private const UInt32 RootFolderClusterNumber = 2;
        /// <summary>
        /// Disk offset of the root directory, used as the root's node number during a formatted
        /// scan. It stays -1 until ReadRootDirectoryFormattedScan sets it.
        /// </summary>
        private Int64 _rootDirectoryOffsetFormattedScan = -1;

        /// <summary>
        /// Next node number for generated DIR folders. The name uses the value modulo 10000, so
        /// 10000 gives DIR0 and 10001 gives DIR1.
        /// </summary>
        public Int64 GenericDirectoryIterator = 10000;
        /// <summary>
        /// Next node number for entries read from disk. The constructor and Reset both set it to 1.
        /// </summary>
        private Int64 _nodeIterator = 10;
        private Int64 _currentReadBytes = 0;

        /// <summary>
        /// Public copy of the formatted-scan root node number, set by CreateRootFolder(Int64).
        /// </summary>
        public Int64 RootFolderNodeNumberInFAT32FormattedScan = 0;

        public const string NoNameFileName = "NoName";
        public const string AllPendingFilesCSVReportFileName = "AllPendingFiles";
        public const string AllPendingFoldersCSVReportFileName = "AllPendingFolders";
        public const string AllFilesCSVReportFileName = "AllFiles";
        public static string AllCSVReportDirectoryPath = @"Reports\";

        /// <summary>
        /// Long-name text gathered so far. It is handed to the ReadAllEntries call for the next
        /// cluster when a long name spans a cluster boundary.
        /// </summary>
        private string _partialName = null;


        /// <summary>
        /// IsClusterChainEnd treats these values as the end of a chain: 0, 1, anything above
        /// 0x0FFFFFEF, and 0x0FFFFFFF.
        /// </summary>
        public const uint EndOfClusterChain1 = 0x0000;
        public const uint EndOfClusterChain2 = 0x0001;
        public const uint EndOfClusterChain3 = 0x0FFFFFEF;
        public const uint EndOfClusterChain4 = 0x0FFFFFFF;
        /// <summary>
        /// Volatile, so a StopScan call made while a scan runs is seen by the loops that poll this
        /// flag. Each loop exits at its next check.
        /// </summary>
        private volatile bool _isStopScan = false;

        public const bool IsSystemFileShown = true;
        /// <summary>
        /// Set once the Raw Files folder exists, so the sweep creates it only once. Reset does not
        /// clear it.
        /// </summary>
        private Boolean m_boolIsRawFilesNodeCreated = false;

        private static readonly ILog LoggerInstance = LogManager.GetLogger(typeof(FAT32Reader));


        /// <summary>
        /// Returns the partition info this reader holds, as set by the constructor or by the last
        /// GetPartitionInformation call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public PartitionInfo GetPartitionInfo(Byte[] p_btBootSector, Int64 p_lngRelativeOffset)
        {
            return _currentPartitionInfo;
        }
        /// <summary>
        /// The getter needs a partition info to exist. The setter creates one when none exists yet.
        /// </summary>
        public Int64 PartitionOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.Offset; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (_currentPartitionInfo == null) _currentPartitionInfo = new PartitionInfo(); _currentPartitionInfo.Offset = value; }
        }
        /// <summary>
        /// Reads and writes the reader ID on the partition info's PartitionID, so both must be
        /// non-null. GetPartitionInformation fills it with eight hex digits.
        /// </summary>
        public String ReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.PartitionID.ReaderId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _currentPartitionInfo.PartitionID.ReaderId = value; }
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
        public event DelGetActualOffset eGetActualOffset;
        public event DelGetBuffer eGetBufferEvent;
        public event UpdatePercent eUpdatePercent;

        #endregion

        /// <summary>
        /// Keeps the three collaborators and opens the CSV writers when either report setting is
        /// on. The report file names include the partition label held by currentPartitionInfo at
        /// this point.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FAT32Reader(TORTEZA.Storage.IStorageReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            _storageReaderInstance = storageReaderInstance;
            _currentPartitionInfo = currentPartitionInfo;
            _sysStorageReaderInstance = sysStorageReaderInstance;
            if (ConfigurationSettings.IsCSVReportGeneratedForFAT32 || ConfigurationSettings.IsErrorReportsGenerated) CreateCSVReports();
            // Node numbers for entries read from disk start at 1. This leaves 0 for the root and
            // negative numbers for the generated folders.
            _nodeIterator = 1;
        }

        /// <summary>
        /// The finalizer only clears the catalogue collections through Reset.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~FAT32Reader()
        {
            Reset();
        }

        /// <summary>
        /// Parses the boot sector held in currentPartitionInfo, fills in its reader ID, sector and
        /// cluster sizes and volume label, and keeps it as this reader's partition info. Returns
        /// false when the boot sector is rejected or the root directory read fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            Boolean isPartitionInfoFound = false;
            Int64 rootDirectoryOffset = -1;
            Byte[] bootSector = currentPartitionInfo.BootSector;
            // ReadBootSector also sets _bootSector. GetRootDirectoryDiskOffset below and every
            // later offset calculation read it.
            isPartitionInfoFound = ReadBootSector(ref bootSector, out _bootSector);
            if (isPartitionInfoFound)
            {
                // Set Reader ID
                String readerID = BitConverter.ToUInt32(bootSector, 67).ToString("X");
                // Bytes 67 to 70 are the field ReadBootSector stores as SerialNumberOfPartition.
                // The loop left-pads the hex string to eight digits, so 0x1A2B3C becomes 001A2B3C.
                if (readerID.Length != 8)
                {
                    Int32 count = 8 - readerID.Length;
                    for (Int32 index = 0; index < count; index++)
                    {
                        readerID = "0" + readerID;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = readerID;
                // Set Bytes per sector
                currentPartitionInfo.BytesPerSectors = (Int64)_bootSector.Value.BytesPerLogicalSector;
                // Set Sectors per cluster
                currentPartitionInfo.SectorsPerCluster = (Int64)_bootSector.Value.LogicalSectorsPerCluster;
                // Set Bytes per cluster
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                // Get Partition Label from disk.
                GetRootDirectoryDiskOffset(out rootDirectoryOffset);
                // Reads the first 512 bytes of the root directory into the bootSector variable,
                // which from here on holds directory entries. The label comes from the first
                // entry.
                isPartitionInfoFound = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out bootSector, 512);
                currentPartitionInfo.PartitionLabel = String.Empty;
                // Byte 11 of an entry is its attribute byte, and bit 0x08 marks a volume-label
                // entry whose first 11 bytes are the label. If the first entry is not a label, the
                // label stays empty.
                Byte attrib = bootSector[11];
                attrib &= 0x8;
                if (attrib == 0x8)
                {
                    currentPartitionInfo.PartitionLabel = System.Text.Encoding.ASCII.GetString(bootSector, 0, 11);
                    currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
                }
            }
            // The info is stored whether or not parsing succeeded.
            _currentPartitionInfo = currentPartitionInfo;

            return isPartitionInfoFound;
        }

        /// <summary>
        /// Follows the same steps as the overload above, reading the same fields from the same boot
        /// sector and root directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean GetPartitionInformation(ref PartitionInfo currentPartitionInfo, Dictionary<String, Dictionary<String, String>> partitionDetails)
        {
            Boolean isPartitionInfoFound = false;
            String readerID = String.Empty;
            Int64 rootDirectoryOffset = -1;
            Byte[] bootSector = currentPartitionInfo.BootSector;
            isPartitionInfoFound = ReadBootSector(ref bootSector, out _bootSector);
            if (isPartitionInfoFound)
            {
                // Set Reader ID
                readerID = BitConverter.ToUInt32(bootSector, 67).ToString("X");
                if (readerID.Length != 8)
                {
                    Int32 count = 8 - readerID.Length;
                    for (Int32 index = 0; index < count; index++)
                    {
                        readerID = "0" + readerID;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = readerID;
                // Set Bytes per sector
                currentPartitionInfo.BytesPerSectors = (Int64)_bootSector.Value.BytesPerLogicalSector;
                // Set Sectors per cluster
                currentPartitionInfo.SectorsPerCluster = (Int64)_bootSector.Value.LogicalSectorsPerCluster;
                // Set Bytes per cluster
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;


                // Get Partition Label from disk.
                GetRootDirectoryDiskOffset(out rootDirectoryOffset);
                isPartitionInfoFound = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out bootSector, 512);
                currentPartitionInfo.PartitionLabel = String.Empty;
                Byte attrib = bootSector[11];
                attrib &= 0x8;
                if (attrib == 0x8)
                {
                    currentPartitionInfo.PartitionLabel = System.Text.Encoding.ASCII.GetString(bootSector, 0, 11);
                    currentPartitionInfo.PartitionLabel = currentPartitionInfo.PartitionLabel.Trim();
                }
            }
            _currentPartitionInfo = currentPartitionInfo;

            return isPartitionInfoFound;
        }

        /// <summary>
        /// Finds a file through its parent folder's inner dictionary. Returns null when the folder
        /// or node number is unknown, or when the stored object is not a SysFile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile GetFile(FileID fileID)
        {
            if (_allFolders.ContainsKey(fileID.ParentFolderID.FolderNodeNumber) && _allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber)) return _allFolders[fileID.ParentFolderID.FolderNodeNumber][fileID.FileNodeNumber] as SysFile;
            else return null;
        }

        /// <summary>
        /// Removes the node only from its parent folder's inner dictionary. _allFiles still holds
        /// the number, so AddFile will not hand that number to a later file.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean Remove(FileID fileID)
        {
            Boolean isRemoved = false;

            if (_allFolders.ContainsKey(fileID.ParentFolderID.FolderNodeNumber) && _allFolders[fileID.ParentFolderID.FolderNodeNumber] != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
            {
                _allFolders[fileID.ParentFolderID.FolderNodeNumber].Remove(fileID.FileNodeNumber);
                isRemoved = true;
            }

            return isRemoved;
        }

        /// <summary>
        /// Runs the normal scan in order: Reset, the root and orphan folders, the root directory,
        /// then every folder queued while reading. Each step runs only if the previous one
        /// succeeded, and the result is that of the last step run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean NormalScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            Boolean boolIsScanSuccessful = false;
            Reset();
            // Create Root Folder
            boolIsScanSuccessful = CreateRootFolder();

            if (boolIsScanSuccessful) // Create Orphan Folder
            {
                // The orphan folder must be catalogued before any entry is read, because ReadPath
                // falls back to it whenever a parent is missing.
                boolIsScanSuccessful = CreateOrphanFolder();
                if (boolIsScanSuccessful)// Read Root Directory
                {
                    boolIsScanSuccessful = ReadRootDirectory();
                    if (boolIsScanSuccessful) boolIsScanSuccessful = ProcessPendingFolders(_allPendingFolders, _allPendingFolderClusters);
                }
            }

            return boolIsScanSuccessful;
        }

        /// <summary>
        /// Creates the root folder with node number 0 and parent 0. AddFolder renames it to
        /// Partition(FAT32), and ReadPath replaces the FolderPath set here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateRootFolder()
        {
            Boolean isRootFolderCreated = true;
            SysFolder rootFolder = new SysFolder();
            rootFolder.Name = "Partition";
            rootFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rootFolder.Name + "(FAT32)";
            rootFolder.FolderType = SysFolderType.Normal;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RootFolderNodeNumberInFAT32.ToString());
            folderID.FolderNodeNumber = RootFolderNodeNumberInFAT32;
            rootFolder.FolderID = folderID;
            rootFolder.ParentFolderID = RootFolderNodeNumberInFAT32;
            RaiseFolderFoundEvent(rootFolder);

            return isRootFolderCreated;
        }

        /// <summary>
        /// Creates the orphan folder with node -1 under the root. ReadPath uses it as the fallback
        /// parent. The FolderPath set here is replaced when AddFolder computes the path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateOrphanFolder()
        {
            Boolean isOrphanFolderCreated = true;
            SysFolder orphanFolder = new SysFolder();
            orphanFolder.Name = "Orphan-Folder";
            orphanFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + orphanFolder.Name;
            orphanFolder.FolderType = SysFolderType.Normal;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            folderID.FolderNodeNumber = OrphanFolderNodeNumber;
            orphanFolder.FolderID = folderID;
            orphanFolder.ParentFolderID = RootFolderNodeNumberInFAT32;
            RaiseFolderFoundEvent(orphanFolder);
            return isOrphanFolderCreated;
        }

        /// <summary>
        /// Accepts a folder when it is the root, a child of the root, or a child of a catalogued
        /// folder. It is then added to the catalogue and eFolderFoundEvent is raised. Otherwise the
        /// folder is queued as pending, and also recorded as a duplicate if its node number is
        /// already a catalogue key. Each outcome adds a row to its CSV report when reports are on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFolderFoundEvent(SysFolder folder)
        {
            Boolean isExists = false;
            Boolean isPending = false;
            Boolean isDuplicate = false;

            if (folder != null)
            {
                if (_allFolders == null) _allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();

                // The first test is true when either the folder's node number or its parent number
                // is 0. For example, a folder with parent 12 is accepted only once folder 12 is in
                // _allFolders.
                if (((folder.FolderID.FolderNodeNumber != RootFolderNodeNumberInFAT32) && (folder.ParentFolderID != RootFolderNodeNumberInFAT32)) == false || (_allFolders.ContainsKey(folder.ParentFolderID)))
                {
                    AddFolder(folder, ref _allFolders);
                    if (eFolderFoundEvent != null) eFolderFoundEvent(folder);
                    isExists = true;
                }
                else
                {
                    if (_allPendingFolders == null) _allPendingFolders = new Dictionary<Int64, SysFolder>();
                    isPending = true;
                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else isPending = true;
                    // A pending folder whose number is already a catalogue key counts as a
                    // duplicate. Dictionary.Add throws if the same number is recorded as a
                    // duplicate a second time.
                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (_allDuplicateFolders == null) _allDuplicateFolders = new Dictionary<Int64, SysFolder>();
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        isDuplicate = true;
                    }
                }
                // Slot 2 lists accepted folders, slot 4 duplicate folders and slot 6 pending
                // folders.
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (isExists)
                    {
                        _csvWriter[2].AddRow(folder);
                    }
                    if (isDuplicate)
                    {
                        _csvWriter[4].AddRow(folder);
                    }
                    if (isPending)
                    {
                        _csvWriter[6].AddRow(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a file whose parent is the root or a catalogued folder, adds it, and raises
        /// eFileFoundEvent. Otherwise the file is queued as pending. _allFolders must already
        /// exist, because the parent test reads it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFileFoundEvent(SysFile file)
        {
            Boolean isExists = false;
            Boolean isPending = false;
            Boolean isDuplicate = false;
            if (file != null)
            {
                if (_allFiles == null) _allFiles = new HashSet<Int64>();

                if ((file.FileID.ParentFolderID.FolderNodeNumber == RootFolderNodeNumberInFAT32) || _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    AddFile(file, ref _allFiles);
                    isExists = true;
                    if (eFileFoundEvent != null) eFileFoundEvent(file);
                }
                else
                {
                    if (_allPendingFiles == null) _allPendingFiles = new Dictionary<Int64, SysFile>();
                    isPending = true;
                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }
                    // A pending file whose number is already in _allFiles is also recorded as a
                    // duplicate.
                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (_allDuplicateFiles == null) _allDuplicateFiles = new Dictionary<Int64, SysFile>();
                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        isDuplicate = true;
                    }
                }
                // Slot 1 lists accepted files, slot 3 duplicate files and slot 5 pending files.
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (isExists)
                    {
                        _csvWriter[1].AddRow(file);
                    }
                    if (isDuplicate)
                    {
                        _csvWriter[3].AddRow(file);
                    }
                    if (isPending)
                    {
                        _csvWriter[5].AddRow(file);
                    }
                }
            }
        }

        /// <summary>
        /// For a folder, builds FolderPath and PathSequence; for a file, builds FolderPath and
        /// appends a FilePath entry. It climbs parent links through _allFolders, and every path
        /// begins with the partition label. A missing parent falls back to the orphan folder, so
        /// that folder must already be catalogued. Returns true only when the climbing branch ran.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadPath(Object node)
        {
            Boolean isPathPreped = false;
            if (node is SysFolder)
            {
                SysFolder currentFolder = node as SysFolder;
                if (currentFolder.PathSequence == null) currentFolder.PathSequence = new Dictionary<long, string>();
                // For a folder directly under node 0, the root itself gets the bare partition
                // path. Any other folder gets the partition path plus its own name.
                if (currentFolder.ParentFolderID == RootFolderNodeNumberInFAT32)
                {
                    if (currentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT32)
                    {
                        currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)";
                    }
                    else
                    {
                        currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)\" + currentFolder.Name;
                    }
                    // PathSequence maps node numbers to names, starting with the folder itself.
                    // The root is added when it is already catalogued, which is not yet the case
                    // while the root itself is being added.
                    currentFolder.PathSequence.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder.Name);
                    if (_allFolders.ContainsKey(currentFolder.ParentFolderID))
                    {
                        currentFolder.PathSequence.Add(currentFolder.ParentFolderID, (_allFolders[currentFolder.ParentFolderID][currentFolder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    isPathPreped = true;
                    String completePath = "";
                    // The parent defaults to the orphan folder, so a folder whose parent is
                    // unknown still gets a path.
                    SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(currentFolder.ParentFolderID)) parentFolder = _allFolders[currentFolder.ParentFolderID][currentFolder.ParentFolderID] as SysFolder;
                    currentFolder.PathSequence.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder.Name);
                    // Worked example: folder C under B, under A, under the root. completePath
                    // becomes \B, then \A\B, then the climb reaches the root and sets the path to
                    // \label\Partition(FAT32)\A\B\C.
                    while (isPathPreped)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        #region if else block


                        if (parentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT32)
                        {
                            currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)" + completePath + @"\" + currentFolder.Name;
                            currentFolder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            break;
                        }
                        else
                        {
                            completePath = @"\" + parentFolder.Name + completePath;
                            currentFolder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            // When an ancestor's own parent is not catalogued, the climb stops.
                            // That ancestor's stored FolderPath then becomes the prefix instead of
                            // completePath.
                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + parentFolder.FolderPath + @"\" + currentFolder.Name;
                                currentFolder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                                break;
                            }
                        }

                        #endregion
                    }
                    isPathPreped = true;
                }
            }
            else if (node is SysFile)
            {
                // A file's path is built from its parent folder, which again defaults to the
                // orphan folder.
                SysFile currentFile = node as SysFile;
                SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                if (_allFolders.ContainsKey(currentFile.FileID.ParentFolderID.FolderNodeNumber))
                {
                    parentFolder = _allFolders[currentFile.FileID.ParentFolderID.FolderNodeNumber][currentFile.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }
                // The parent sits directly under node 0, so the file lies in the root or one level
                // below it.
                if (parentFolder.ParentFolderID == RootFolderNodeNumberInFAT32)
                {
                    if (parentFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT32)
                    {
                        currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)\" + currentFile.Name;
                    }
                    else
                    {
                        currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)\" + parentFolder.Name + @"\" + currentFile.Name;
                    }
                }
                else
                {
                    isPathPreped = true;
                    String completePath = "";
                    SysFolder tempFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    // tempFolder starts at the grandparent. completePath gathers the folders above
                    // the parent, and the parent's name is added once the root is reached.
                    if (_allFolders.ContainsKey(parentFolder.ParentFolderID)) tempFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                    while (isPathPreped)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        #region if else block


                        if (tempFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT32)
                        {
                            currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)" + completePath + @"\" + parentFolder.Name + @"\" + currentFile.Name;
                            break;
                        }
                        else
                        {
                            completePath = @"\" + tempFolder.Name + completePath;
                            if (_allFolders.ContainsKey(tempFolder.ParentFolderID))
                                tempFolder = _allFolders[tempFolder.ParentFolderID][tempFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + tempFolder.FolderPath + @"\" + currentFile.Name;
                                break;
                            }
                        }
                        #endregion
                    }
                    isPathPreped = true;
                }
                // Each call appends the file's path, so FilePath gains one entry per call.
                if (currentFile.FilePath == null) currentFile.FilePath = new List<string>();
                currentFile.FilePath.Add(currentFile.FolderPath);
            }
            return isPathPreped;
        }

        /// <summary>
        /// Computes the folder's path, then catalogues the folder under its own node number. While
        /// that number is already a key, the loop writes the next _nodeIterator value into the
        /// folder's FolderID. The root is renamed Partition(FAT32) before its path is built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddFolder(SysFolder folder, ref Dictionary<Int64, Dictionary<Int64, Object>> allFolders)
        {
            Boolean isAdded = false;
            if (folder != null)
            {
                if (allFolders == null) allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();
                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInFAT32) folder.Name = "Partition(FAT32)";
                ReadPath(folder);
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                {
                    FolderID fileId = folder.FolderID;
                    fileId.FolderNodeNumber = _nodeIterator++;
                }
                // Creates the folder's inner dictionary, which holds the folder under its own
                // number. Files added later with this folder as parent go into the same
                // dictionary.
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber)) _allFolders.Add(folder.FolderID.FolderNodeNumber, null);
                if (allFolders[folder.FolderID.FolderNodeNumber] == null) allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();
                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);
                isAdded = true;
            }

            return isAdded;
        }

        /// <summary>
        /// Queues a folder and its start cluster under the same node number for
        /// ProcessPendingFolders. Dictionary.Add throws if that number is already queued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddFolderToPendingState(SysFolder currentFolder, UInt32 clusterNumber)
        {
            Boolean isAdded = true;
            if (_allPendingFolders == null) _allPendingFolders = new Dictionary<Int64, SysFolder>();
            _allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);
            if (_allPendingFolderClusters == null) _allPendingFolderClusters = new Dictionary<Int64, UInt32>();
            _allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return isAdded;
        }

        /// <summary>
        /// Computes the file's path, then catalogues the file in its parent's inner dictionary,
        /// creating that dictionary when the parent has none yet. The number is also recorded in
        /// _allFiles.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddFile(SysFile file, ref HashSet<Int64> allFiles)
        {
            Boolean isAdded = false;
            if (file != null)
            {
                if (allFiles == null) allFiles = new HashSet<Int64>();
                if (file.FilePath == null) file.FilePath = new List<String>();
                ReadPath(file);
                // A taken file number is replaced with fresh values from _nodeIterator, as in
                // AddFolder.
                while (allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    FileID fileId = file.FileID;
                    fileId.FileNodeNumber = _nodeIterator++;
                }
                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber)) _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);
                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null) _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();
                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);

                isAdded = true;
            }

            return isAdded;
        }

        /// <summary>
        /// Reads the first cluster of the root directory and walks its entries with parent 0.
        /// ReadAllEntries reaches the root's later clusters through the FAT.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadRootDirectory()
        {
            Int64 rootDirectoryOffset;
            Boolean isRootDirectoryRead = false;
            isRootDirectoryRead = GetRootDirectoryDiskOffset(out rootDirectoryOffset);
            if (isRootDirectoryRead)
            {
                Byte[] buffer = null;
                isRootDirectoryRead = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                if (isRootDirectoryRead)
                {
                    isRootDirectoryRead = ReadAllEntries(ref buffer, RootFolderNodeNumberInFAT32, _bootSector.Value.StartClusterNumberOfRootDirectory, false, false, false);
                }
            }

            return isRootDirectoryRead;
        }

        /// <summary>
        /// Drains the pending queue. Each pass removes one folder and its start cluster, reads the
        /// folder's first cluster, and walks its entries, which can queue more subfolders. The loop
        /// therefore ends only when the queue is empty or the scan is stopped. The result is the
        /// status of the last step taken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ProcessPendingFolders(Dictionary<Int64, SysFolder> pendingFolders, Dictionary<Int64, UInt32> pendingFoldersCluster)
        {
            bool status = true;
            SysFolder currentFolder = null;
            Int64 folderNodeNumber = -1;
            UInt32 clusterNumber = 0;
            Int32 count = 1;
            Int32 nLoopCount = 1;
            Int32 percent = 0;

            // Progress counts passes against the starting queue size plus one. With 9 queued
            // folders, the first pass reports 2 * 100 / 10 = 20. Values above 100, which appear
            // once new folders grow the queue, are skipped, and exactly 100 is shown as 90.
            if (pendingFolders != null && pendingFolders.Count > 0)
                nLoopCount = pendingFolders.Count + 1;
            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                if (_isStopScan)
                {
                    break;
                }
                count++;
                percent = (int)((count * 100.0) / nLoopCount);
                if (eUpdatePercent != null)
                {
                    if (!(percent < 0 || percent > 100))
                    {
                        if (percent == 100) percent = 90;
                        eUpdatePercent(percent);
                    }
                }
                // Takes the last key in the dictionary's enumeration order.
                folderNodeNumber = pendingFolders.Keys.ElementAt(pendingFolders.Keys.Count - 1);
                if (pendingFolders.ContainsKey(folderNodeNumber))
                {
                    currentFolder = pendingFolders[folderNodeNumber];
                    status = pendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                }
                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(folderNodeNumber))
                {
                    clusterNumber = pendingFoldersCluster[folderNodeNumber];
                    status = pendingFoldersCluster.Remove(folderNodeNumber);
                }

                // Start cluster values 0 and 1 and end-of-chain markers are not read.
                if (!IsClusterChainEnd(clusterNumber))
                {
                    if (_allProcessedFolderNumbers == null)
                        _allProcessedFolderNumbers = new List<long>();
                    // A node number already opened is skipped, so a folder queued twice is read
                    // once.
                    if (!_allProcessedFolderNumbers.Contains(folderNodeNumber))
                    {
                        Int64 diskOffset = -1;
                        _allProcessedFolderNumbers.Add(folderNodeNumber);
                        status = GetDiskOffsetFrom(clusterNumber, out diskOffset);
                        if (status)
                        {
                            Byte[] buffer = null;
                            status = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            if (status)
                            {
                                // Entries inside this folder inherit its deleted state.
                                status = ReadAllEntries(ref buffer, folderNodeNumber, clusterNumber, currentFolder.Deleted, false, false);
                            }
                        }
                    }
                }
            }
            // Any start clusters still queued, for example after a stop, are discarded. The folder
            // queue itself is not cleared here.
            if (pendingFoldersCluster != null) pendingFoldersCluster.Clear();

            return status;
        }

        /// <summary>
        /// Walks the directory entries of one cluster, handling long-name parts, subfolders and
        /// files. It then follows the FAT to the next cluster and recurses with isOtherCluster set.
        /// isLongName and _partialName carry an unfinished long name across the boundary. Returns
        /// false when a non-root folder's first cluster does not look like a directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadAllEntries(ref Byte[] buffer, Int64 parentNodeNumber, UInt32 currentClusterNumber, Boolean isDeleted, Boolean isOtherCluster, Boolean isLongName)
        {
            Boolean isRead = true;
            if (buffer != null && buffer.Length != 0)
            {
                Int32 index = 0;
                string name = string.Empty;
                if (isLongName)
                {
                    name = _partialName;
                }
                else _partialName = string.Empty;
                // A new directory starts a fresh visited set holding its first cluster.
                // Continuation calls keep adding to that set.
                if (!isOtherCluster)
                {
                    if (_visitedDirectoryClusters == null) _visitedDirectoryClusters = new HashSet<UInt32>();
                    _visitedDirectoryClusters.Clear();
                    _visitedDirectoryClusters.Add(currentClusterNumber);
                }
                while (index + FAT32Structure.FileEntrySize <= buffer.Length)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    // On a non-root folder's first cluster, if neither byte 0 nor bytes 32 and 33
                    // are '.' (46), the cluster is not taken as a directory and the walk ends with
                    // false.
                    if (!isOtherCluster && index == 0 && parentNodeNumber != RootFolderNodeNumberInFAT32 && buffer[index] != 46 && buffer[index + 32] != 46 && buffer[index + 32 + 1] != 46)
                    {
                        isRead = false;
                        return isRead;
                    }
                    // A . entry followed by a .. entry are skipped together.
                    if (buffer[index] == '.' && buffer[index + FAT32Structure.FileEntrySize] == '.' && buffer[index + FAT32Structure.FileEntrySize + 1] == '.')
                    {
                        index += FAT32Structure.FileEntrySize * 2;
                    }
                    else
                    {
                        // Steps to the entry's attribute byte. Each branch below steps back by the
                        // same amount before moving on to the next entry.
                        index += FAT32Structure.FileEntrySize - 21;
                        // An attribute byte of zero ends the walk of this cluster. index then
                        // stays below the buffer length, so no further cluster is followed.
                        if (buffer[index] == 0x00)
                        {
                            break;
                        }
                        else if (buffer[index] == 0x08)
                        {
                            // An attribute of exactly 0x08 marks a volume label, which is skipped.
                            index -= FAT32Structure.FileEntrySize - 21;
                            index += FAT32Structure.FileEntrySize;
                        }
                        else if ((buffer[index] & 0x0F) == 0x0F)
                        {
                            // Attributes with all four low bits set mark a long-name entry. Its
                            // UTF-16 characters sit at entry offsets 1 to 10, 14 to 25 and 28 to
                            // 31. Long-name entries are stored in reverse order before their short
                            // entry, so each part is prepended and the text reads correctly once
                            // the short entry is reached.
                            index -= FAT32Structure.FileEntrySize - 21;
                            string sub = "";
                            if (name == null) name = "";
                            Byte[] subBuffer = new Byte[10];
                            Array.Copy(buffer, index + 1, subBuffer, 0, 10);
                            // 0xFF padding bytes become zero, and the zero characters are removed
                            // below, so a part shorter than its slots leaves no filler.
                            Replace(ref subBuffer, 0xFF, 0x00);
                            sub += Encoding.Unicode.GetString(subBuffer);
                            subBuffer = null;
                            subBuffer = new Byte[12];
                            Array.Copy(buffer, index + 14, subBuffer, 0, 12);
                            Replace(ref subBuffer, 0xFF, 0x00);
                            sub += Encoding.Unicode.GetString(subBuffer);
                            subBuffer = null;
                            subBuffer = new Byte[4];
                            Array.Copy(buffer, index + 28, subBuffer, 0, 4);
                            Replace(ref subBuffer, 0xFF, 0x00);
                            sub += Encoding.Unicode.GetString(subBuffer);
                            sub = sub.Replace("\0", String.Empty);
                            subBuffer = null;
                            name = sub + name;
                            // Saved so a continuation call can resume the name if the short entry
                            // lies in the next cluster.
                            _partialName = name;
                            index += 32;
                            isLongName = true;
                        }
                        else if ((buffer[index] & 0x10) == 0x10)
                        {
                            // Bit 0x10 marks a subfolder. The gathered long name, if any, is
                            // handed over and then dropped.
                            isRead = ReadDirectoryFromFATEntry(index, parentNodeNumber, buffer, isLongName, name, isDeleted);
                            isLongName = false;
                            name = null;
                            index -= FAT32Structure.FileEntrySize - 21;
                            index += FAT32Structure.FileEntrySize;
                        }
                        else
                        {
                            // Any other entry is read as a file, including entries whose first
                            // byte marks them as deleted.
                            isRead = ReadFileFromFATEntry(index, parentNodeNumber, buffer, isLongName, name, isDeleted);
                            isLongName = false;
                            name = null;
                            index -= FAT32Structure.FileEntrySize - 21;
                            index += FAT32Structure.FileEntrySize;
                        }
                    }
                }
                // Only a walk that used up the whole buffer follows the chain. The FAT gives the
                // next cluster, and a cluster already visited in this directory ends the walk.
                if (index >= buffer.Length)
                {
                    UInt32 nextClusterNumber = EndOfClusterChain4;
                    isRead = ReadNextClusterFromFAT(currentClusterNumber, out nextClusterNumber);
                    if (!IsClusterChainEnd(nextClusterNumber) && _visitedDirectoryClusters != null && _visitedDirectoryClusters.Add(nextClusterNumber))
                    {
                        Int64 diskOffset = -1;
                        isRead = GetDiskOffsetFrom(nextClusterNumber, out diskOffset);
                        if (isRead)
                        {
                            isRead = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            // The continuation keeps the parent, the deleted state and any long
                            // name in progress.
                            if (isRead) ReadAllEntries(ref buffer, parentNodeNumber, nextClusterNumber, isDeleted, true, isLongName);
                        }
                    }
                }
            }

            return isRead;
        }

        /// <summary>
        /// Turns one short directory entry into a SysFile and raises it. It sets the deletion flag,
        /// a node number from _nodeIterator, the names, attributes, timestamps, start cluster, size
        /// and data runs. startIndex arrives pointing at the attribute byte and is moved back to
        /// the entry start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadFileFromFATEntry(Int32 startIndex, Int64 parentNodeNumber, Byte[] buffer, Boolean isLongName, String name, Boolean isDeleted)
        {
            Boolean isFileRead = true;
            startIndex -= FAT32Structure.FileEntrySize - 21;
            SysFile file = new SysFile();
            // A first byte of 0xE5 marks a deleted entry. Otherwise the file inherits the parent's
            // deleted state.
            if (0xE5 == buffer[startIndex]) file.Deleted = true; else file.Deleted = isDeleted;
            file.FileID = new FileID();
            file.FileID.FileNodeNumber = _nodeIterator;
            file.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());
            _nodeIterator++;
            if (isLongName) file.Name = name.Trim();
            // ShortName joins the trimmed name and extension fields with a dot, so a file without
            // an extension gets a trailing dot. ValidateName uses ShortName when no long name was
            // read.
            file.ShortName = Encoding.ASCII.GetString(buffer, startIndex, FAT32Structure.FileNameLength).Trim() + '.' + Encoding.ASCII.GetString(buffer, startIndex + FAT32Structure.FileNameLength, FAT32Structure.FileExtensionLength).Trim();
            ValidateName(file);
            file.Attributes = (Int32)buffer[startIndex + 11];
            //Read timestamps
            try
            {
                // FAT dates pack year since 1980, month and day into bits 15-9, 8-5 and 4-0. Times
                // pack hours, minutes and seconds divided by two into bits 15-11, 10-5 and 4-0, so
                // (13<<11)|(45<<5)|10 decodes to 13:45:20. A zero date gives month 0, which
                // DateTime rejects. The remaining timestamps are then left unset and the error is
                // logged.
                UInt16 time = BitConverter.ToUInt16(buffer, startIndex + 14);
                UInt16 date = BitConverter.ToUInt16(buffer, startIndex + 16);
                file.Created = new DateTime((date >> 9) + 1980, (date & 0x1E0) >> 5, date & 0x1F, time >> 11, (time & 0x7E0) >> 5, (time & 0x1F) * 2);
                UInt16 dateLastAccess = BitConverter.ToUInt16(buffer, startIndex + 18);
                file.LastAccess = new DateTime((dateLastAccess >> 9) + 1980, (dateLastAccess & 0x1E0) >> 5, dateLastAccess & 0x1F, 0, 0, 0);
                UInt16 timeWritten = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 dateWritten = BitConverter.ToUInt16(buffer, startIndex + 24);
                file.Modified = new DateTime((dateWritten >> 9) + 1980, (dateWritten & 0x1E0) >> 5, dateWritten & 0x1F, timeWritten >> 11, (timeWritten & 0x7E0) >> 5, (timeWritten & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
            }
            // The start cluster joins the high word at offset 20 with the low word at offset 26. A
            // high word of 1 and a low word of 3 give 65539.
            UInt32 entryStartCluster = ((UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16);
            entryStartCluster += BitConverter.ToUInt16(buffer, startIndex + 26);
            file.ReaderStream = entryStartCluster;
            // ActualSize and SizeOnDisk both take the 32-bit size field at offset 28.
            file.ActualSize = file.SizeOnDisk = (Int64)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;
            List<DataRunAttribute> drls;
            // The data runs are built from the start cluster kept in ReaderStream, and this call's
            // result becomes the method's result.
            isFileRead = ConvertFAT32FileClustersChainToDataRuns(file, out drls);
            file.VMReaderStream = drls;
            if (IsShown(file)) RaiseFileFoundEvent(file);
            return isFileRead;
        }

        /// <summary>
        /// Turns a short directory entry for a subfolder into a SysFolder with a node number from
        /// _nodeIterator. It raises the folder and queues it with its start cluster so the pending
        /// loop opens it later.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadDirectoryFromFATEntry(Int32 startIndex, Int64 parentNodeNumber, Byte[] buffer, Boolean isLongName, String name, Boolean isDeleted)
        {
            Boolean isDirectoryRead = true;
            startIndex -= FAT32Structure.FileEntrySize - 21;
            SysFolder folder = new SysFolder();
            if (0xE5 == buffer[startIndex]) folder.Deleted = true; else folder.Deleted = isDeleted;
            // A timestamp that DateTime rejects is logged and leaves the later timestamps unset.
            // The name and attribute fields are set before it.
            try
            {
                folder.ParentFolderID = parentNodeNumber;
                folder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.Offset.ToString(), _nodeIterator.ToString());
                folder.FolderID.FolderNodeNumber = _nodeIterator;
                folder.FolderID.PartitionID = _currentPartitionInfo.PartitionID;
                _nodeIterator++;
                if (isLongName) folder.Name = name;

                // The folder's short name is the name and extension fields read as one trimmed
                // string, with no dot.
                folder.ShortName = Encoding.ASCII.GetString(buffer, startIndex, FAT32Structure.FileNameLength + FAT32Structure.FileExtensionLength).Trim();
                ValidateName(folder);
                folder.Attributes = (Int32)buffer[startIndex + FAT32Structure.FileNameLength + FAT32Structure.FileExtensionLength];
                //Read timestamps
                UInt16 time = BitConverter.ToUInt16(buffer, startIndex + 14);
                UInt16 date = BitConverter.ToUInt16(buffer, startIndex + 16);
                folder.Created = new DateTime((date >> 9) + 1980, (date & 0x1E0) >> 5, date & 0x1F, time >> 11, (time & 0x7E0) >> 5, (time & 0x1F) * 2);
                UInt16 dateLastAccess = BitConverter.ToUInt16(buffer, startIndex + 18);
                folder.LastAccess = new DateTime((dateLastAccess >> 9) + 1980, (dateLastAccess & 0x1E0) >> 5, dateLastAccess & 0x1F, 0, 0, 0);
                UInt16 timeWritten = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 dateWritten = BitConverter.ToUInt16(buffer, startIndex + 24);
                folder.Modified = new DateTime((dateWritten >> 9) + 1980, (dateWritten & 0x1E0) >> 5, dateWritten & 0x1F, timeWritten >> 11, (timeWritten & 0x7E0) >> 5, (timeWritten & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
            }
            Int64 entryStartCluster = ((UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16);
            entryStartCluster += BitConverter.ToUInt16(buffer, startIndex + 26);

            // With no long name, the recycle bin's short name reads $RECYCLEBIN, because the two
            // fields are joined without a dot. It is shown as $RECYCLE.BIN.
            if (!String.IsNullOrEmpty(folder.Name) && folder.Name.ToUpper().Equals("$RECYCLEBIN", StringComparison.InvariantCultureIgnoreCase))
            {
                folder.Name = "$RECYCLE.BIN";
            }
            // Raising first puts the folder in the catalogue, so entries found inside it later
            // find their parent.
            if (IsShown(folder))
            {
                RaiseFolderFoundEvent(folder);
                AddFolderToPendingState(folder, (UInt32)entryStartCluster);
            }

            return isDirectoryRead;
        }

        #region formatted scan methods

        /// <summary>
        /// Runs the formatted scan. It resets, reads the root directory and everything below it
        /// keyed by disk offset, clears the queues, then sweeps the data region for clusters the
        /// walk did not read. The returned value is the sweep's result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean FormattedScan(FSReaderScanParams p_objScanParams)
        {
            _isStopScan = false;
            Boolean boolIsScanSuccessful = false;
            Reset();
            // Read Root Directory
            boolIsScanSuccessful = ReadRootDirectoryFormattedScan();
            if (boolIsScanSuccessful)
            {
                boolIsScanSuccessful = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                // The queues are cleared so the sweep starts with no leftover folders.
                if (_allPendingFolders != null) _allPendingFolders.Clear();
                if (_allPendingFolderClusters != null) _allPendingFolderClusters.Clear();
                boolIsScanSuccessful = TraverseRemainingBlock_Improved();
            }


            return boolIsScanSuccessful;
        }

        /// <summary>
        /// Creates the formatted-scan root, with the given node number as both its own number and
        /// its parent. It publishes that number in RootFolderNodeNumberInFAT32FormattedScan.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateRootFolder(Int64 folderNodeNumber)
        {
            Boolean isRootFolderCreated = true;
            SysFolder rootFolder = new SysFolder();
            rootFolder.Name = "Partition";
            rootFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rootFolder.Name + "(FAT32)";
            rootFolder.FolderType = SysFolderType.Normal;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            folderID.FolderNodeNumber = folderNodeNumber;
            rootFolder.FolderID = folderID;
            rootFolder.ParentFolderID = folderNodeNumber;
            RootFolderNodeNumberInFAT32FormattedScan = folderNodeNumber;
            RaiseFolderFoundEventFormattedScan(rootFolder);

            return isRootFolderCreated;
        }

        /// <summary>
        /// Creates the orphan folder, node -1, under the given parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateOrphanFolder(Int64 parentFolderNodeNumber)
        {
            Boolean isOrphanFolderCreated = true;
            SysFolder orphanFolder = new SysFolder();
            orphanFolder.Name = "Orphan-Folder";
            orphanFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + orphanFolder.Name;
            orphanFolder.FolderType = SysFolderType.Normal;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            folderID.FolderNodeNumber = OrphanFolderNodeNumber;
            orphanFolder.FolderID = folderID;
            orphanFolder.ParentFolderID = parentFolderNodeNumber;
            RaiseFolderFoundEventFormattedScan(orphanFolder);

            return isOrphanFolderCreated;
        }

        /// <summary>
        /// Creates a deleted placeholder folder directly under the formatted-scan root to hold the
        /// entries of a directory cluster found by the sweep. Its name is DIR plus a counter, and
        /// the out value is its node number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateGenericDirectory(out Int64 f_longDirectroyNodeNumber)
        {
            Boolean isGenericDirectoryCreated = true;
            f_longDirectroyNodeNumber = 0;
            SysFolder genericDirectory = new SysFolder();
            genericDirectory.Deleted = true;
            // GenericDirectoryIterator 10003, for example, gives the name DIR3.
            genericDirectory.Name = "DIR" + (GenericDirectoryIterator % 10000).ToString();
            genericDirectory.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + genericDirectory.Name;
            genericDirectory.FolderType = SysFolderType.Normal;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), GenericDirectoryIterator.ToString());
            folderID.FolderNodeNumber = GenericDirectoryIterator;
            genericDirectory.FolderID = folderID;
            genericDirectory.ParentFolderID = RootFolderNodeNumberInFAT32FormattedScan;
            f_longDirectroyNodeNumber = GenericDirectoryIterator++;
            RaiseFolderFoundEventFormattedScan(genericDirectory);

            return isGenericDirectoryCreated;
        }

        /// <summary>
        /// Creates the deleted Raw Files folder, node -2, under the formatted-scan root. It parents
        /// one folder per recovered file type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateRawFilesDirectory()
        {
            Boolean isRawFilesDirectoryCreated = true;
            SysFolder rawFilesDirectory = new SysFolder();
            rawFilesDirectory.Deleted = true;
            rawFilesDirectory.Name = @"Raw Files";
            rawFilesDirectory.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rawFilesDirectory.Name;

            rawFilesDirectory.FolderType = SysFolderType.Normal;
            FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RawFilesDirectoryNodeNumber.ToString());
            folderID.FolderNodeNumber = RawFilesDirectoryNodeNumber;
            rawFilesDirectory.FolderID = folderID;
            rawFilesDirectory.ParentFolderID = RootFolderNodeNumberInFAT32FormattedScan;
            RaiseFolderFoundEventFormattedScan(rawFilesDirectory);
            m_boolIsRawFilesNodeCreated = true;

            return isRawFilesDirectoryCreated;
        }

        /// <summary>
        /// Creates a deleted folder under Raw Files named after the upper-cased extension of a
        /// recovered file, so photo.jpg gives JPG; a name without a dot is used whole. Its node
        /// number comes from RawDataReader.InverseID. Any exception is logged and the method
        /// returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateExtensionFolder(Int32 f_intFileTypeID, String p_strFileName)
        {
            Boolean isExtensionDirectoryCreated = false;
            try
            {
                SysFolder extensionFolder = new SysFolder();
                extensionFolder.Deleted = true;
                extensionFolder.Name = p_strFileName.Substring(p_strFileName.LastIndexOf(".") + 1).ToUpper();
                extensionFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + extensionFolder.Name;
                extensionFolder.FolderType = SysFolderType.Normal;
                FolderID folderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RawDataReader.InverseID(f_intFileTypeID).ToString());
                folderID.FolderNodeNumber = RawDataReader.InverseID(f_intFileTypeID);

                extensionFolder.FolderID = folderID;

                extensionFolder.ParentFolderID = RawFilesDirectoryNodeNumber;

                RaiseFolderFoundEventFormattedScan(extensionFolder);

                isExtensionDirectoryCreated = true;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex);
            }

            return isExtensionDirectoryCreated;
        }

        /// <summary>
        /// Gives a recovered file a new node number and makes the extension folder for its type its
        /// parent. It then raises the file as deleted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AssignParentFolderToFile(Int32 p_intFileTypeID, SysFile f_objFileFromRaw)
        {
            Int64 t_longNodeNumber = -1;
            t_longNodeNumber = RawDataReader.InverseID(p_intFileTypeID);
            f_objFileFromRaw.Deleted = true;
            f_objFileFromRaw.FileID = new FileID();
            f_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator;
            f_objFileFromRaw.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), t_longNodeNumber.ToString());
            _nodeIterator++;
            if (IsShown(f_objFileFromRaw)) RaiseFileFoundEventFormattedScan(f_objFileFromRaw);
        }

        /// <summary>
        /// Formatted-scan counterpart of RaiseFolderFoundEvent, tested against the root's disk
        /// offset instead of 0. When AddFolderFormattedScan refuses a folder whose path is already
        /// registered, no event and no report row follow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFolderFoundEventFormattedScan(SysFolder folder)
        {
            Boolean isExists = false;
            Boolean isPending = false;
            Boolean isDuplicate = false;

            if (folder != null)
            {
                if (_allFolders == null) _allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();

                // A folder is accepted when its node or parent number equals the root's disk
                // offset, or when its parent is catalogued. The orphan folder, whose parent is
                // that offset, is therefore accepted at once.
                if (((folder.FolderID.FolderNodeNumber != _rootDirectoryOffsetFormattedScan) && (folder.ParentFolderID != _rootDirectoryOffsetFormattedScan)) == false || (_allFolders.ContainsKey(folder.ParentFolderID)))
                {
                    if (AddFolderFormattedScan(folder, ref _allFolders) == false) return;
                    if (eFolderFoundEvent != null) eFolderFoundEvent(folder);
                    isExists = true;
                }
                else
                {
                    if (_allPendingFolders == null) _allPendingFolders = new Dictionary<Int64, SysFolder>();
                    isPending = true;
                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else isPending = true;
                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        if (_allDuplicateFolders == null) _allDuplicateFolders = new Dictionary<Int64, SysFolder>();
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                        isDuplicate = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (isExists)
                    {
                        _csvWriter[2].AddRow(folder);
                    }
                    if (isDuplicate)
                    {
                        _csvWriter[4].AddRow(folder);
                    }
                    if (isPending)
                    {
                        _csvWriter[6].AddRow(folder);
                    }
                }
            }
        }

        /// <summary>
        /// Formatted-scan counterpart of RaiseFileFoundEvent. A file whose path is already
        /// registered is dropped with no event and no report row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFileFoundEventFormattedScan(SysFile file)
        {
            Boolean isExists = false;
            Boolean isPending = false;
            Boolean isDuplicate = false;

            if (file != null)
            {
                if (_allFiles == null) _allFiles = new HashSet<Int64>();

                if ((file.FileID.ParentFolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan) || _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    if (AddFileFormattedScan(file, ref _allFiles) == false) return;
                    isExists = true;
                    if (eFileFoundEvent != null) eFileFoundEvent(file);
                }
                else
                {
                    if (_allPendingFiles == null) _allPendingFiles = new Dictionary<Int64, SysFile>();
                    isPending = true;
                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }
                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        if (_allDuplicateFiles == null) _allDuplicateFiles = new Dictionary<Int64, SysFile>();
                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);
                        isDuplicate = true;
                    }
                }
                if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
                {
                    if (isExists)
                    {
                        _csvWriter[1].AddRow(file);
                    }
                    if (isDuplicate)
                    {
                        _csvWriter[3].AddRow(file);
                    }
                    if (isPending)
                    {
                        _csvWriter[5].AddRow(file);
                    }
                }
            }
        }

        /// <summary>
        /// Formatted-scan counterpart of ReadPath, comparing node and parent numbers with the
        /// root's disk offset instead of 0. The orphan folder must already be catalogued.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadPathFormattedScan(Object node)
        {
            Boolean isPathPreped = false;
            if (node is SysFolder)
            {
                SysFolder currentFolder = node as SysFolder;
                if (currentFolder.PathSequence == null) currentFolder.PathSequence = new Dictionary<long, string>();
                if (currentFolder.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (currentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)";
                    }
                    else
                    {
                        currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)\" + currentFolder.Name;
                    }
                    currentFolder.PathSequence.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder.Name);
                    if (_allFolders.ContainsKey(currentFolder.ParentFolderID))
                    {
                        currentFolder.PathSequence.Add(currentFolder.ParentFolderID, (_allFolders[currentFolder.ParentFolderID][currentFolder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    isPathPreped = true;
                    String completePath = "";
                    SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(currentFolder.ParentFolderID)) parentFolder = _allFolders[currentFolder.ParentFolderID][currentFolder.ParentFolderID] as SysFolder;
                    currentFolder.PathSequence.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder.Name);
                    while (isPathPreped)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        #region if else block

                        if (parentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)" + completePath + @"\" + currentFolder.Name;
                            currentFolder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            break;
                        }
                        else
                        {
                            completePath = @"\" + parentFolder.Name + completePath;
                            currentFolder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                            if (_allFolders.ContainsKey(parentFolder.ParentFolderID))
                                parentFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                currentFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + parentFolder.FolderPath + @"\" + currentFolder.Name;
                                currentFolder.PathSequence.Add(parentFolder.FolderID.FolderNodeNumber, parentFolder.Name);
                                break;
                            }
                        }

                        #endregion
                    }
                    isPathPreped = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile currentFile = node as SysFile;
                SysFolder parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                if (_allFolders.ContainsKey(currentFile.FileID.ParentFolderID.FolderNodeNumber))
                {
                    parentFolder = _allFolders[currentFile.FileID.ParentFolderID.FolderNodeNumber][currentFile.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }
                if (parentFolder.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (parentFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)\" + currentFile.Name;
                    }
                    else
                    {
                        currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)\" + parentFolder.Name + @"\" + currentFile.Name;
                    }
                }
                else
                {
                    isPathPreped = true;
                    String completePath = "";
                    SysFolder tempFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;
                    if (_allFolders.ContainsKey(parentFolder.ParentFolderID)) tempFolder = _allFolders[parentFolder.ParentFolderID][parentFolder.ParentFolderID] as SysFolder;
                    while (isPathPreped)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        #region if else block

                        if (tempFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\Partition(FAT32)" + completePath + @"\" + parentFolder.Name + @"\" + currentFile.Name;
                            break;
                        }
                        else
                        {
                            completePath = @"\" + tempFolder.Name + completePath;
                            if (_allFolders.ContainsKey(tempFolder.ParentFolderID))
                                tempFolder = _allFolders[tempFolder.ParentFolderID][tempFolder.ParentFolderID] as SysFolder;
                            else
                            {
                                currentFile.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + tempFolder.FolderPath + @"\" + currentFile.Name;
                                break;
                            }
                        }
                        #endregion
                    }
                    isPathPreped = true;
                }
                if (currentFile.FilePath == null) currentFile.FilePath = new List<string>();
                currentFile.FilePath.Add(currentFile.FolderPath);
            }
            return isPathPreped;
        }

        /// <summary>
        /// Computes the folder's path first and refuses the folder when that exact path is already
        /// registered. A directory reached twice, or a generated folder whose name repeats, is
        /// therefore catalogued once. On success the path is registered.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddFolderFormattedScan(SysFolder folder, ref Dictionary<Int64, Dictionary<Int64, Object>> allFolders)
        {
            Boolean isAdded = false;
            if (folder != null)
            {
                if (allFolders == null) allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();
                if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan) folder.Name = "Partition(FAT32)";
                ReadPathFormattedScan(folder);
                // The registry is a list, so each check compares the path with every registered
                // path.
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (String path in RegisteredPath)
                    {
                        if (String.Equals(path, folder.FolderPath)) return false;
                    }
                }
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                {
                    FolderID fileId = folder.FolderID;
                    fileId.FolderNodeNumber = _nodeIterator++;
                }
                //Add folder to dictionary
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber)) _allFolders.Add(folder.FolderID.FolderNodeNumber, null);
                if (allFolders[folder.FolderID.FolderNodeNumber] == null) allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();
                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);
                if (RegisteredPath == null) RegisteredPath = new List<string>();
                if (RegisteredPath != null) RegisteredPath.Add(folder.FolderPath);
                isAdded = true;
            }

            return isAdded;
        }

        /// <summary>
        /// Queues a folder and its start cluster, ignoring a number that is already queued. In a
        /// formatted scan, folders reached twice share the same disk-offset key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddFolderToPendingStateFormattedScan(SysFolder currentFolder, UInt32 clusterNumber)
        {
            Boolean isAdded = true;
            if (_allPendingFolders == null) _allPendingFolders = new Dictionary<Int64, SysFolder>();
            if (!_allPendingFolders.ContainsKey(currentFolder.FolderID.FolderNodeNumber)) _allPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);
            if (_allPendingFolderClusters == null) _allPendingFolderClusters = new Dictionary<Int64, UInt32>();
            if (!_allPendingFolderClusters.ContainsKey(currentFolder.FolderID.FolderNodeNumber)) _allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return isAdded;
        }

        /// <summary>
        /// Applies the same duplicate-path rule as AddFolderFormattedScan, using the file's full
        /// path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean AddFileFormattedScan(SysFile file, ref HashSet<Int64> allFiles)
        {
            Boolean isAdded = false;
            if (file != null)
            {
                if (allFiles == null) allFiles = new HashSet<Int64>();
                if (file.FilePath == null) file.FilePath = new List<String>();
                ReadPathFormattedScan(file);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (String path in RegisteredPath)
                    {
                        if (String.Equals(path, file.FolderPath)) return false;
                    }
                }
                while (allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    FileID fileId = file.FileID;
                    fileId.FileNodeNumber = _nodeIterator++;
                }
                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber)) _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);
                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null) _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();
                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);
                if (RegisteredPath == null) RegisteredPath = new List<string>();
                if (RegisteredPath != null) RegisteredPath.Add(file.FolderPath);

                isAdded = true;
            }

            return isAdded;
        }

        /// <summary>
        /// Reads the root directory's first cluster and marks its offset as processed. It makes
        /// that offset the root's node number, creates the root and orphan folders, and walks the
        /// entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadRootDirectoryFormattedScan()
        {
            Int64 rootDirectoryOffset;
            Boolean isRootDirectoryRead = false;
            isRootDirectoryRead = GetRootDirectoryDiskOffset(out rootDirectoryOffset);
            if (isRootDirectoryRead)
            {
                Byte[] buffer = null;
                isRootDirectoryRead = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                if (_allProcessedDiskOffsets == null) _allProcessedDiskOffsets = new HashSet<long>();
                if (!_allProcessedDiskOffsets.Contains(rootDirectoryOffset)) _allProcessedDiskOffsets.Add(rootDirectoryOffset);
                // Must be set before the root is created, because the acceptance and path tests
                // compare against it.
                _rootDirectoryOffsetFormattedScan = rootDirectoryOffset;
                isRootDirectoryRead = CreateRootFolder(rootDirectoryOffset);
                if (isRootDirectoryRead)
                {
                    isRootDirectoryRead = CreateOrphanFolder(rootDirectoryOffset);
                    if (isRootDirectoryRead)
                    {
                        isRootDirectoryRead = ReadAllEntriesFormattedScan(ref buffer, rootDirectoryOffset, _bootSector.Value.StartClusterNumberOfRootDirectory, false, false, false);
                    }
                }
            }

            return isRootDirectoryRead;
        }

        /// <summary>
        /// Formatted-scan pending loop. It takes the first key instead of the last, and marks each
        /// folder's first cluster as processed so the sweep skips it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ProcessPendingFoldersFormattedScan(Dictionary<Int64, SysFolder> pendingFolders, Dictionary<Int64, UInt32> pendingFoldersCluster)
        {
            bool status = true;
            Int64 folderNodeNumber = -1;
            UInt32 clusterNumber = 0;
            Int32 count = 1;
            Int32 nLoopCount = 1;
            SysFolder currentFolder = null;

            if (pendingFolders != null && pendingFolders.Count > 0)
                nLoopCount = pendingFolders.Count + 1;
            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                #region IsStop check
                if (_isStopScan)
                {
                    break;
                }
                #endregion
                count++;
                folderNodeNumber = pendingFolders.Keys.First();
                if (pendingFolders.ContainsKey(folderNodeNumber))
                {
                    currentFolder = pendingFolders[folderNodeNumber];
                    status = pendingFolders.Remove(currentFolder.FolderID.FolderNodeNumber);
                }
                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(folderNodeNumber))
                {
                    clusterNumber = pendingFoldersCluster[folderNodeNumber];
                    status = pendingFoldersCluster.Remove(folderNodeNumber);
                }
                if (!IsClusterChainEnd(clusterNumber))
                {
                    if (_allProcessedFolderNumbers == null) _allProcessedFolderNumbers = new List<long>();
                    if (!_allProcessedFolderNumbers.Contains(folderNodeNumber))
                    {
                        Int64 diskOffset = -1;
                        _allProcessedFolderNumbers.Add(folderNodeNumber);
                        status = GetDiskOffsetFrom(clusterNumber, out diskOffset);
                        if (status)
                        {
                            Byte[] buffer = null;
                            // Only the folder's first cluster is marked here.
                            // ReadAllEntriesFormattedScan marks the continuation clusters.
                            status = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            if (_allProcessedDiskOffsets == null) _allProcessedDiskOffsets = new HashSet<long>();
                            if (!_allProcessedDiskOffsets.Contains(diskOffset)) _allProcessedDiskOffsets.Add(diskOffset);
                            if (status)
                            {
                                status = ReadAllEntriesFormattedScan(ref buffer, folderNodeNumber, clusterNumber, currentFolder.Deleted, false, false);
                            }
                        }
                    }
                }
            }
            if (pendingFoldersCluster != null) pendingFoldersCluster.Clear();

            return status;
        }

        /// <summary>
        /// Formatted-scan counterpart of ReadAllEntries with the same entry walk. An exception
        /// while reading a subfolder or file entry ends the walk with true, and each continuation
        /// cluster is marked as processed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadAllEntriesFormattedScan(ref Byte[] buffer, Int64 parentNodeNumber, UInt32 currentClusterNumber, Boolean isDeleted, Boolean isOtherCluster, Boolean isLongName)
        {
            Boolean isRead = true;
            if (buffer != null && buffer.Length != 0)
            {
                Int32 index = 0;
                string name = string.Empty;
                if (isLongName)
                {
                    name = _partialName;
                }
                else _partialName = string.Empty;
                if (!isOtherCluster)
                {
                    if (_visitedDirectoryClusters == null) _visitedDirectoryClusters = new HashSet<UInt32>();
                    _visitedDirectoryClusters.Clear();
                    _visitedDirectoryClusters.Add(currentClusterNumber);
                }
                while (index + FAT32Structure.FileEntrySize <= buffer.Length)
                {
                    #region IsStop check 2
                    if (_isStopScan)
                    {
                        break;
                    }
                    #endregion
                    #region Garbage entry check
                    if (!isOtherCluster && index == 0 && parentNodeNumber != _rootDirectoryOffsetFormattedScan && buffer[index] != 46 && buffer[index + 32] != 46 && buffer[index + 32 + 1] != 46)
                    {
                        isRead = false;
                        return isRead;
                    } 
                    #endregion
                    if (buffer[index] == '.' && buffer[index + FAT32Structure.FileEntrySize] == '.' && buffer[index + FAT32Structure.FileEntrySize + 1] == '.')
                    {
                        index += FAT32Structure.FileEntrySize * 2;
                    }
                    else
                    {
                        index += FAT32Structure.FileEntrySize - 21;
                        if (buffer[index] == 0x00)  //EmptyEntry
                        {
                            break;
                        }
                        else if (buffer[index] == 0x08)  //Volume Id
                        {
                            index -= FAT32Structure.FileEntrySize - 21;
                            index += FAT32Structure.FileEntrySize;
                        }
                        else if ((buffer[index] & 0x0F) == 0x0F) //Long Entry
                        {
                            index -= FAT32Structure.FileEntrySize - 21;
                            string sub = "";
                            if (name == null) name = "";
                            Byte[] subBuffer = new Byte[10];
                            Array.Copy(buffer, index + 1, subBuffer, 0, 10);
                            Replace(ref subBuffer, 0xFF, 0x00);
                            sub += Encoding.Unicode.GetString(subBuffer);
                            subBuffer = null;
                            subBuffer = new Byte[12];
                            Array.Copy(buffer, index + 14, subBuffer, 0, 12);
                            Replace(ref subBuffer, 0xFF, 0x00);
                            sub += Encoding.Unicode.GetString(subBuffer);
                            subBuffer = null;
                            subBuffer = new Byte[4];
                            Array.Copy(buffer, index + 28, subBuffer, 0, 4);
                            Replace(ref subBuffer, 0xFF, 0x00);
                            sub += Encoding.Unicode.GetString(subBuffer);

                            sub = sub.Replace("\0", String.Empty);
                            subBuffer = null;
                            name = sub + name;
                            _partialName = name;
                            index += 32;
                            isLongName = true;
                        }
                        else if ((buffer[index] & 0x10) == 0x10) //Directory
                        {
                            try
                            {
                                isRead = ReadDirectoryFromFATEntryFormattedScan(index, parentNodeNumber, buffer, isLongName, name, isDeleted);
                                isLongName = false;
                                name = null;
                                index -= FAT32Structure.FileEntrySize - 21;
                                index += FAT32Structure.FileEntrySize;
                            }
                            catch (Exception)
                            {
                                // The rest of this cluster and any further clusters in the chain
                                // are skipped.
                                return true;
                            }
                        }
                        else //File
                        {
                            try
                            {
                                isRead = ReadFileFromFATEntryFormattedScan(index, parentNodeNumber, buffer, isLongName, name, isDeleted);
                            }
                            catch (Exception)
                            {
                                return true;
                            }
                            isLongName = false;
                            name = null;
                            index -= FAT32Structure.FileEntrySize - 21;
                            index += FAT32Structure.FileEntrySize;
                        }

                    }
                }
                if (index >= buffer.Length)
                {
                    UInt32 nextClusterNumber = EndOfClusterChain4;
                    isRead = ReadNextClusterFromFAT(currentClusterNumber, out nextClusterNumber);
                    if (!IsClusterChainEnd(nextClusterNumber) && _visitedDirectoryClusters != null && _visitedDirectoryClusters.Add(nextClusterNumber))
                    {
                        Int64 diskOffset = -1;
                        isRead = GetDiskOffsetFrom(nextClusterNumber, out diskOffset);
                        if (isRead)
                        {
                            isRead = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            if (_allProcessedDiskOffsets == null) _allProcessedDiskOffsets = new HashSet<long>();
                            if (!_allProcessedDiskOffsets.Contains(diskOffset)) _allProcessedDiskOffsets.Add(diskOffset);
                            if (isRead) ReadAllEntriesFormattedScan(ref buffer, parentNodeNumber, nextClusterNumber, isDeleted, true, isLongName);
                        }
                    }
                }
            }

            return isRead;
        }

        /// <summary>
        /// Formatted-scan counterpart of ReadFileFromFATEntry. Timestamp failures also go to the
        /// failed-items report, the first data run's offset is recorded in m_VHDInternalData, and
        /// FileCount rises for every entry read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadFileFromFATEntryFormattedScan(Int32 startIndex, Int64 parentNodeNumber, Byte[] buffer, Boolean isLongName, String name, Boolean isDeleted)
        {
            Boolean isFileRead = true;
            startIndex -= FAT32Structure.FileEntrySize - 21;
            SysFile file = new SysFile();
            if (0xE5 == buffer[startIndex]) file.Deleted = true; else file.Deleted = isDeleted;
            file.FileID = new FileID();
            file.FileID.FileNodeNumber = _nodeIterator;
            file.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());
            _nodeIterator++;
            if (isLongName) file.Name = name.Trim();
            file.ShortName = Encoding.ASCII.GetString(buffer, startIndex, FAT32Structure.FileNameLength).Trim() + '.' + Encoding.ASCII.GetString(buffer, startIndex + FAT32Structure.FileNameLength, FAT32Structure.FileExtensionLength).Trim();
            ValidateName(file);
            file.Attributes = (Int32)buffer[startIndex + FAT32Structure.FileExtensionLength + FAT32Structure.FileNameLength];
            //Read timestamps
            try
            {
                UInt16 time = BitConverter.ToUInt16(buffer, startIndex + 14);
                UInt16 date = BitConverter.ToUInt16(buffer, startIndex + 16);
                file.Created = new DateTime((date >> 9) + 1980, (date & 0x1E0) >> 5, date & 0x1F, time >> 11, (time & 0x7E0) >> 5, (time & 0x1F) * 2);
                UInt16 dateLastAccess = BitConverter.ToUInt16(buffer, startIndex + 18);
                file.LastAccess = new DateTime((dateLastAccess >> 9) + 1980, (dateLastAccess & 0x1E0) >> 5, dateLastAccess & 0x1F, 0, 0, 0);
                UInt16 timeWritten = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 dateWritten = BitConverter.ToUInt16(buffer, startIndex + 24);
                file.Modified = new DateTime((dateWritten >> 9) + 1980, (dateWritten & 0x1E0) >> 5, dateWritten & 0x1F, timeWritten >> 11, (timeWritten & 0x7E0) >> 5, (timeWritten & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                if (ConfigurationSettings.IsErrorReportsGenerated)
                {
                    Boolean isLogged = true;
                    if (isLogged)
                    {
                        // Slot 0 exists only when error reports were on when the reader was built.
                        _csvWriter[0].AddRow(file, ex.Message);
                    }
                }
                LoggerInstance.Error(ex.Message);
            }
            UInt32 entryStartCluster = ((UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16);
            entryStartCluster += BitConverter.ToUInt16(buffer, startIndex + 26);
            file.ReaderStream = entryStartCluster;
            file.ActualSize = file.SizeOnDisk = (Int64)BitConverter.ToUInt32(buffer, startIndex + 28);
            file.IsDataResident = false;
            List<DataRunAttribute> drls;
            isFileRead = ConvertFAT32FileClustersChainToDataRuns(file, out drls);
            if (drls != null && drls.Count > 0)
            {
                // Only the first run is recorded, because the loop breaks after one pass.
                foreach (DataRunAttribute attr in drls)
                {
                    if (m_VHDInternalData == null) m_VHDInternalData = new List<Int64>();
                    if (!m_VHDInternalData.Contains(attr.VCNOffset)) m_VHDInternalData.Add(attr.VCNOffset);

                    break;
                }
            }
            file.VMReaderStream = drls;
            FileCount++;
            if (IsShown(file)) RaiseFileFoundEventFormattedScan(file);
            return isFileRead;
        }

        /// <summary>
        /// Formatted-scan counterpart of ReadDirectoryFromFATEntry. The node number drawn from
        /// _nodeIterator is replaced with the disk offset of the folder's start cluster, so every
        /// entry pointing at the same cluster maps to the same catalogue key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadDirectoryFromFATEntryFormattedScan(Int32 startIndex, Int64 parentNodeNumber, Byte[] buffer, Boolean isLongName, String name, Boolean isDeleted)
        {
            Boolean isDirectoryRead = true;
            startIndex -= FAT32Structure.FileEntrySize - 21;
            SysFolder folder = new SysFolder();
            if (0xE5 == buffer[startIndex]) folder.Deleted = true; else folder.Deleted = isDeleted;
            //Setting parent folder ID
            folder.ParentFolderID = parentNodeNumber;
            folder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.Offset.ToString(), _nodeIterator.ToString());
            folder.FolderID.FolderNodeNumber = _nodeIterator;
            folder.FolderID.PartitionID = _currentPartitionInfo.PartitionID;
            _nodeIterator++;
            if (isLongName) folder.Name = name;
            folder.ShortName = Encoding.ASCII.GetString(buffer, startIndex, FAT32Structure.FileNameLength+ FAT32Structure.FileExtensionLength).Trim();
            ValidateName(folder);
            folder.Attributes = (Int32)buffer[startIndex + FAT32Structure.FileNameLength + FAT32Structure.FileExtensionLength];
            //Read timestamps
            UInt16 time = BitConverter.ToUInt16(buffer, startIndex + 14);
            UInt16 date = BitConverter.ToUInt16(buffer, startIndex + 16);
            try
            {
                folder.Created = new DateTime((date >> 9) + 1980, (date & 0x1E0) >> 5, date & 0x1F, time >> 11, (time & 0x7E0) >> 5, (time & 0x1F) * 2);
                UInt16 dateLastAccess = BitConverter.ToUInt16(buffer, startIndex + 18);
                folder.LastAccess = new DateTime((dateLastAccess >> 9) + 1980, (dateLastAccess & 0x1E0) >> 5, dateLastAccess & 0x1F, 0, 0, 0);
                UInt16 timeWritten = BitConverter.ToUInt16(buffer, startIndex + 22);
                UInt16 dateWritten = BitConverter.ToUInt16(buffer, startIndex + 24);
                folder.Modified = new DateTime((dateWritten >> 9) + 1980, (dateWritten & 0x1E0) >> 5, dateWritten & 0x1F, timeWritten >> 11, (timeWritten & 0x7E0) >> 5, (timeWritten & 0x1F) * 2);
            }
            catch (Exception ex)
            {
                if (ConfigurationSettings.IsErrorReportsGenerated)
                {
                    Boolean isLogged = true;
                    if (isLogged)
                    {
                        _csvWriter[0].AddRow(folder, ex.Message);
                    }
                }
                LoggerInstance.Error(ex.Message);
            }
            Int64 entryStartCluster = ((UInt32)BitConverter.ToUInt16(buffer, startIndex + 20) << 16);
            entryStartCluster += BitConverter.ToUInt16(buffer, startIndex + 26);


            Int64 diskOffsetForFolder = -1;
            isDirectoryRead = GetDiskOffsetFrom((UInt32)entryStartCluster, out diskOffsetForFolder);
            // With the data region at offset D and 4096-byte clusters, start cluster 5 gives node
            // number D + 3 * 4096 = D + 12288.
            folder.FolderID.FolderNodeNumber = diskOffsetForFolder;

            if (!String.IsNullOrEmpty(folder.Name) && folder.Name.ToUpper().Equals("$RECYCLEBIN", StringComparison.InvariantCultureIgnoreCase))
            {
                folder.Name = "$RECYCLE.BIN";
            }
            if (IsShown(folder))
            {
                // FolderCount rises before the acceptance test, so it includes folders later
                // refused for a registered path.
                FolderCount++;
                RaiseFolderFoundEventFormattedScan(folder);
                AddFolderToPendingStateFormattedScan(folder, (UInt32)entryStartCluster);
            }

            return isDirectoryRead;
        }

        /// <summary>
        /// Sweeps the data region from cluster 2 to one sector before the partition end, in 32 MiB
        /// reads. Each unprocessed cluster is searched for FILE0 records. A cluster that starts
        /// with dot entries becomes a DIR folder whose entries and subfolders are read as deleted.
        /// Any other cluster is tested for raw file signatures. ReadLastChunk handles the tail.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean TraverseRemainingBlock_Improved()
        {
            Boolean isTraverseRemainigBlockSuccessfull = false;
            Int64 genericDirectoryNodeNumber = 0;

            Int64 dataRegionOffset;
            isTraverseRemainigBlockSuccessfull = GetDiskOffsetFrom(RootFolderClusterNumber, out dataRegionOffset);   //data clusters start at 2

            Int64 startingAddress = dataRegionOffset;
            // The end address is the partition offset plus the total size minus one sector. A
            // partition at 1,048,576 with 10,485,760 bytes and 512-byte sectors ends at
            // 11,533,824.
            Int64 endingAddress = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - _currentPartitionInfo.BytesPerSectors;

            Int32 percent = 0;
            if (eUpdatePercent != null) eUpdatePercent(percent);

            // A chunk is read only while all 33,554,432 bytes fit before the end address.
            while (startingAddress + (32 * 1024 * 1024) <= endingAddress)
            {
                if (_isStopScan)
                {
                    break;
                }

                Byte[] buffer = null;
                try
                {
                    isTraverseRemainigBlockSuccessfull = _storageReaderInstance.GetDataBufferFromDiskOffset(startingAddress, out buffer, (Int32)(32 * 1024 * 1024));
                    // A chunk that returns nothing or throws is skipped whole, and the loop moves
                    // on by a full chunk.
                    if (buffer == null)
                    {
                        startingAddress += (32 * 1024 * 1024);
                        continue;
                    }
                }
                catch (Exception)
                {
                    startingAddress += (32 * 1024 * 1024);
                    continue;
                }

                int index = 0;
                // Clusters are copied out one at a time. A trailing part shorter than a cluster is
                // not examined.
                while (index + _currentPartitionInfo.BytesPerCluster <= buffer.Length)
                {

                    Int32 nFileTypeId = -1;

                    Byte[] clusterData = new Byte[_currentPartitionInfo.BytesPerCluster];
                    Array.Copy(buffer, index, clusterData, 0, _currentPartitionInfo.BytesPerCluster);

                    // ReadRootDirectoryFormattedScan created this set, so it exists here. Offsets
                    // read by the directory walk are skipped.
                    if (!_allProcessedDiskOffsets.Contains(startingAddress + index))
                    {
                        // The FILE0 search runs on every unprocessed cluster. Its result is
                        // replaced by the directory test on the next line.
                        isTraverseRemainigBlockSuccessfull = ExamineClusterForNTFSFiles(ref clusterData, startingAddress + index);
                        isTraverseRemainigBlockSuccessfull = IsDirectoryClusterFound(ref clusterData);
                        if (isTraverseRemainigBlockSuccessfull)
                            isTraverseRemainigBlockSuccessfull = CreateGenericDirectory(out genericDirectoryNodeNumber);
                        if (isTraverseRemainigBlockSuccessfull)
                        {
                            // The cluster number is recovered from the offset: a cluster at the
                            // data-region offset plus 3 * BytesPerCluster is cluster 5. Entries
                            // are read as deleted under the new DIR folder.
                            isTraverseRemainigBlockSuccessfull = ReadAllEntriesFormattedScan(ref clusterData, genericDirectoryNodeNumber, (UInt32)((startingAddress + index - dataRegionOffset) / _currentPartitionInfo.BytesPerCluster) + RootFolderClusterNumber, isDeleted: true, isLongName: false, isOtherCluster: false);
                            if (isTraverseRemainigBlockSuccessfull)
                            {
                                isTraverseRemainigBlockSuccessfull = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                            }
                            // The queues are emptied after each directory cluster found, so the
                            // next one starts with none left over.
                            if (_allPendingFolders != null) _allPendingFolders.Clear();
                            if (_allPendingFolders != null) _allPendingFolderClusters.Clear();
                        }
                        else if (FileTypeSignatures.IsRawDataFound(ref clusterData, out nFileTypeId) && RawDataReader.CheckDuplication(startingAddress + index))
                        {
                            // Raw carving runs only for clusters that are not directories and
                            // whose offset RawDataReader has not already handled. nFileTypeId
                            // identifies the detected type.
                            SysFile fileFromRaw = null;
                            isTraverseRemainigBlockSuccessfull = RawDataReader.GenerateFileFromRawData(_storageReaderInstance, CurrentPartitionInfo.BytesPerCluster, startingAddress + index, out fileFromRaw, ref nFileTypeId, ref _allProcessedDiskOffsets);
                            // The Raw Files folder is created together with the first recovered
                            // file.
                            if (isTraverseRemainigBlockSuccessfull) if (!m_boolIsRawFilesNodeCreated) isTraverseRemainigBlockSuccessfull = CreateRawFilesDirectory();
                            if (isTraverseRemainigBlockSuccessfull)
                            {
                                // An extension folder is created the first time a type appears. If
                                // creating it fails, the file is not raised.
                                if (!RawDataReader.CheckIfFolderForExtensionIsCreated(nFileTypeId, ref _allFolders))
                                {
                                    if (CreateExtensionFolder(nFileTypeId, fileFromRaw.Name))
                                        AssignParentFolderToFile(nFileTypeId, fileFromRaw);
                                }
                                else
                                    AssignParentFolderToFile(nFileTypeId, fileFromRaw);
                            }
                        }
                    }
                    index += (Int32)_currentPartitionInfo.BytesPerCluster;

                }

                //update percentage
                if (eUpdatePercent != null)
                {
                    // Progress is the chunk's start address over the end address, so a start of
                    // 5,000,000 against an end of 10,000,000 reports 50. A partition far from the
                    // disk start therefore begins above zero.
                    percent = (int)((startingAddress * 100.0) / endingAddress);
                    if (!(percent < 0 || percent > 100))
                    {
                        eUpdatePercent(percent);

                    }
                }


                // Advances by the number of bytes actually returned.
                startingAddress += buffer.Length;
            }

            isTraverseRemainigBlockSuccessfull = ReadLastChunk(endingAddress, startingAddress);
            return isTraverseRemainigBlockSuccessfull;
        }

        /// <summary>
        /// Reads the tail between the last full chunk and the end address in one read. It applies
        /// the same FILE0 and directory checks as the sweep, with no raw-file carving, and marks
        /// each cluster as processed. The first parameter is the end address, not a size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadLastChunk(Int64 p_longTotalPartitionSpace, Int64 p_longStartOffset)
        {
            Boolean isSuccessful = false;
            Byte[] t_objBuffer = null;
            Int32 percent = 0;
            Int32 index = 0;
            Int64 folderNodeNumber = 0;
            Int64 dataRegionOffset = -1;
            GetDiskOffsetFrom(RootFolderClusterNumber, out dataRegionOffset);
            try
            {
                // The tail is shorter than 32 MiB, because the sweep stops only when a full chunk
                // no longer fits, so the length fits an Int32.
                isSuccessful = _storageReaderInstance.GetDataBufferFromDiskOffset(p_longStartOffset, out t_objBuffer, (Int32)(p_longTotalPartitionSpace - p_longStartOffset));
            }
            catch (Exception)
            {
                return false;
            }
            if (t_objBuffer != null && t_objBuffer.Length != 0)
            {
                while (index + _currentPartitionInfo.BytesPerCluster <= t_objBuffer.Length)
                {
                    Byte[] buffer = new Byte[_currentPartitionInfo.BytesPerCluster];
                    Array.Copy(t_objBuffer, index, buffer, 0, _currentPartitionInfo.BytesPerCluster);
                    if (!_allProcessedDiskOffsets.Contains(p_longStartOffset + index))
                    {
                        if (_allProcessedDiskOffsets == null) _allProcessedDiskOffsets = new HashSet<long>();
                        if (!_allProcessedDiskOffsets.Contains(p_longStartOffset + index)) _allProcessedDiskOffsets.Add(p_longStartOffset + index);
                        else
                        {
                            break;
                        }
                        isSuccessful = ExamineClusterForNTFSFiles(ref buffer, p_longStartOffset + index);
                        isSuccessful = IsDirectoryClusterFound(ref buffer);
                        if (isSuccessful) isSuccessful = CreateGenericDirectory(out folderNodeNumber);
                        if (isSuccessful)
                        {
                            isSuccessful = ReadAllEntriesFormattedScan(ref buffer, folderNodeNumber, (UInt32)((p_longStartOffset + index - dataRegionOffset) / _currentPartitionInfo.BytesPerCluster) + RootFolderClusterNumber, isDeleted: true, isLongName: false, isOtherCluster: false);
                            if (isSuccessful)
                            {
                                isSuccessful = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                            }
                            if (_allPendingFolders != null) _allPendingFolders.Clear();
                            if (_allPendingFolders != null) _allPendingFolderClusters.Clear();
                        }
                    }
                    index += (Int32)_currentPartitionInfo.BytesPerCluster;
                }
            }
            if (eUpdatePercent != null)
            {
                // Progress is reported once, after the whole tail.
                percent = (int)((p_longStartOffset * 100.0) / p_longTotalPartitionSpace);
                if (!(percent < 0 || percent > 100))
                {
                    eUpdatePercent(percent);
                }
            }

            return isSuccessful;
        }

        /// <summary>
        /// Hands out the list of FILE0 offsets itself. When none were found, it returns false with
        /// a null list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean ObtainStrayFileOffset(out List<Int64> p_lstStrayFilesOffset)
        {
            Boolean isStrayFilesPresent = false;
            p_lstStrayFilesOffset = null;
            if (m_lstStrayNTFSFiles != null && m_lstStrayNTFSFiles.Count > 0)
            {
                p_lstStrayFilesOffset = m_lstStrayNTFSFiles;
                isStrayFilesPresent = true;
            }
            return isStrayFilesPresent;
        }


        /// <summary>
        /// Records the absolute offset of every position in the buffer where the bytes FILE0 begin,
        /// each offset once. Returns true when at least one was found. The bound index &lt; Length
        /// - 4 keeps index + 4 inside the buffer.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Boolean ExamineClusterForNTFSFiles(ref Byte[] p_byteDataBuffer, Int64 p_longOffset)
        {
            Boolean isNTFSPresent = false;
            if (p_byteDataBuffer != null && p_byteDataBuffer.Length >= 4)
            {
                for (Int32 index = 0; index < p_byteDataBuffer.Length; index++)
                {
                    if (index < p_byteDataBuffer.Length - 4)
                        if (p_byteDataBuffer[index] == 'F' && p_byteDataBuffer[index + 1] == 'I' && p_byteDataBuffer[index + 2] == 'L' && p_byteDataBuffer[index + 3] == 'E' && p_byteDataBuffer[index + 4] == '0')
                        {
                            isNTFSPresent = true;
                            if (m_lstStrayNTFSFiles == null) m_lstStrayNTFSFiles = new List<long>();
                            if (!m_lstStrayNTFSFiles.Contains(p_longOffset + index)) m_lstStrayNTFSFiles.Add(p_longOffset + index);
                        }
                }
            }

            return isNTFSPresent;
        }

        /// <summary>
        /// Returns this reader's own storage reader, partition info and sys reader references, so
        /// the caller shares them with this reader.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal Boolean CloneReader(out TORTEZA.Storage.IStorageReader p_objStorageReader, out PartitionInfo p_objPartitionInfo, out SysReader p_objSysStorageReader)
        {
            Boolean isSuccessful = false;
            p_objStorageReader = null;
            p_objPartitionInfo = null;
            p_objSysStorageReader = null;

            try
            {
                p_objStorageReader = this._storageReaderInstance;
                p_objPartitionInfo = this._currentPartitionInfo;
                p_objSysStorageReader = this._sysStorageReaderInstance;
                isSuccessful = true;
            }
            catch (Exception)
            {
                throw;
            }
            return isSuccessful;
        }

        /// <summary>
        /// Loads the first FAT once and caches it. The FAT starts after the reserved sectors, so 32
        /// reserved sectors of 512 bytes place it 16,384 bytes past the partition start, and it
        /// spans NumberOfSectorsPerFAT sectors. Returns null when the read fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Byte[] GetFileAllocationTable()
        {
            Boolean isFileAllocationExists = true;
            Byte[] fileAllocationTable = null;
            if (_fileAllocationTable != null) fileAllocationTable = _fileAllocationTable;
            else
            {
                //Without the disk offset of the partition the FAT cannot be read, hence the offset is added.
                Int64 fileAllocationTableOffset = CurrentPartitionInfo.Offset + _bootSector.Value.CountOfReservedLogicalSectors * CurrentPartitionInfo.BytesPerSectors;
                isFileAllocationExists = _storageReaderInstance.GetDataBufferFromDiskOffset(fileAllocationTableOffset, out _fileAllocationTable, (Int32)_bootSector.Value.NumberOfSectorsPerFAT * _bootSector.Value.BytesPerLogicalSector);
                if (isFileAllocationExists) fileAllocationTable = _fileAllocationTable;
            }

            return fileAllocationTable;
        }

        /// <summary>
        /// Opens slot 0 for failed items when error reports are on, and slots 1 to 6 when FAT32
        /// reports are on. Each file name joins FAT16Reader's report folder, a timestamp from
        /// ConfigurationSettings, the partition label and the report name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean CreateCSVReports()
        {
            Boolean isCSVReportGenerated = false;
            if (ConfigurationSettings.IsErrorReportsGenerated)
            {
                _csvWriter[0] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - Scan Report(Failed Items).csv");
                _count++;
                isCSVReportGenerated = true;
            }
            if (ConfigurationSettings.IsCSVReportGeneratedForFAT32)
            {
                //Slots 1 to 6: files and folders found, duplicate files and folders, pending files and folders
                String[] reportNames = { AllFilesCSVReportFileName, "AllFolders", "AllDuplicateFiles", "AllDuplicateFolders", AllPendingFilesCSVReportFileName, AllPendingFoldersCSVReportFileName };
                // reportNames[index - 1] maps slot 1 to AllFiles and so on through slot 6 to
                // AllPendingFolders.
                for (Int32 index = 1; index < _csvWriter.Length; index++)
                {
                    _csvWriter[index] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - " + reportNames[index - 1] + ".csv");
                }
                isCSVReportGenerated = true;
            }
            return isCSVReportGenerated;
        }

        /// <summary>
        /// Parses the boot sector field by field in on-disk order, after the storage reader
        /// confirms the boot signature; k tracks the byte offset. It rejects a sector whose bytes
        /// per sector or sectors per cluster is zero, because the offset and cluster calculations
        /// use both.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadBootSector(ref Byte[] buffer, out FAT32Structure.BootSectorOrVBR? bootSector)
        {
            Boolean isReadSuccessfull = false;
            bootSector = null;
            if (_storageReaderInstance.IsBootSignatureFound(ref buffer))
            {
                FAT32Structure.BootSectorOrVBR t_objBootSector = new FAT32Structure.BootSectorOrVBR();
                Int32 k = 0;
                // k advances by 3 after this read, so the OEM name starts at byte 3.
                t_objBootSector.JumpInstruction = BitConverter.ToUInt32(buffer, k);
                k += 3;
                t_objBootSector.OEMName = BitConverter.ToUInt64(buffer, k);
                k += 8;
                t_objBootSector.BytesPerLogicalSector = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.LogicalSectorsPerCluster = buffer[k];
                k++;
                t_objBootSector.CountOfReservedLogicalSectors = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.NumberOfCopiesOfFileAllocationTables = buffer[k];
                k++;
                t_objBootSector.MaximumRootEntries = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.Unused = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.MediaDescriptor = buffer[k];
                k++;
                t_objBootSector.SectorsPerFAT = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.SectorsPerTrack = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.NumberOfHeads = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.NumberOfHiddenSectorsInPartition = BitConverter.ToUInt32(buffer, k);
                k += 4;
                t_objBootSector.NumberOfSectorsInPartition = BitConverter.ToUInt32(buffer, k);
                k += 4;
                t_objBootSector.NumberOfSectorsPerFAT = BitConverter.ToUInt32(buffer, k);
                k += 4;
                t_objBootSector.Flags = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.VersionOfFAT32Drive = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.StartClusterNumberOfRootDirectory = BitConverter.ToUInt32(buffer, k);
                k += 4;
                t_objBootSector.FileInformationSectorNumber = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.BackupBootSectorNumber = BitConverter.ToUInt16(buffer, k);
                k += 2;
                t_objBootSector.Reserved = new Byte[12];
                Array.Copy(buffer, k, t_objBootSector.Reserved, 0, 12);
                k += 12;
                t_objBootSector.LogicalDriveNumberOfPartition = buffer[k];
                k++;
                t_objBootSector.Unused1 = buffer[k];
                k++;
                t_objBootSector.ExtendedSignature = buffer[k];
                k++;
                // k is 67 here, the same bytes GetPartitionInformation reads for the reader ID.
                t_objBootSector.SerialNumberOfPartition = BitConverter.ToUInt32(buffer, k);
                k += 4;
                t_objBootSector.VolumeNameOfPartition = new Byte[11];
                Array.Copy(buffer, k, t_objBootSector.VolumeNameOfPartition, 0, 11);
                k += 11;
                t_objBootSector.FATName = BitConverter.ToUInt64(buffer, k);
                k += 8;
                // Skips the boot code so k reaches 510, where the two-byte boot record signature
                // sits. The buffer must therefore hold at least 512 bytes.
                k += 420;
                t_objBootSector.BootRecordSignature = BitConverter.ToUInt16(buffer, k);
                k += 2;

                if (t_objBootSector.BytesPerLogicalSector == 0 || t_objBootSector.LogicalSectorsPerCluster == 0) return isReadSuccessfull;

                bootSector = new System.Nullable<FAT32Structure.BootSectorOrVBR>(t_objBootSector);
                isReadSuccessfull = true;
            }
            return isReadSuccessfull;
        }

        /// <summary>
        /// The first entry must be . padded with spaces and the second .. padded with spaces. Both
        /// need attribute 0x10 followed by a zero byte.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean IsDirectoryClusterFound(ref Byte[] buffer)   //A directory cluster starts with the "." and ".." entries
        {
            Boolean isFound = false;
            if (buffer != null && buffer.Length >= FAT32Structure.FileEntrySize * 2)
            {
                if (buffer[0] == '.' && buffer[1] == ' ' && buffer[2] == ' ' && buffer[3] == ' ' && buffer[4] == ' ' && buffer[5] == ' ' && buffer[6] == ' ' && buffer[7] == ' ' && buffer[8] == ' ' && buffer[9] == ' ' && buffer[10] == ' ' && buffer[11] == 0x10 && buffer[12] == 0 &&
                    buffer[32] == '.' && buffer[33] == '.' && buffer[34] == ' ' && buffer[35] == ' ' && buffer[36] == ' ' && buffer[37] == ' ' && buffer[38] == ' ' && buffer[39] == ' ' && buffer[40] == ' ' && buffer[41] == ' ' && buffer[42] == ' ' && buffer[43] == 0x10 && buffer[44] == 0)
                {
                    isFound = true;
                }
            }

            return isFound;
        }
        #endregion

        /// <summary>
        /// Always reports success. The offset is GetDiskOffsetFrom applied to the boot sector's
        /// root cluster.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean GetRootDirectoryDiskOffset(out Int64 rootDirectoryOffset)   //Root directory starts at the cluster the boot sector gives
        {
            Boolean isRootDirectoryOffsetFound = true;
            rootDirectoryOffset = -1;

            GetDiskOffsetFrom(_bootSector.Value.StartClusterNumberOfRootDirectory, out rootDirectoryOffset);

            return isRootDirectoryOffsetFound;
        }

        /// <summary>
        /// Converts a cluster number to an absolute disk offset: the partition offset plus
        /// (reserved sectors + FAT copies * sectors per FAT + (cluster - 2) * sectors per cluster)
        /// * bytes per sector. Example: with 32 reserved sectors, 2 FATs of 1,000 sectors, 8
        /// sectors per cluster and 512-byte sectors, cluster 2 lies 1,040,384 bytes into the
        /// partition and cluster 3 lies 4,096 bytes later.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean GetDiskOffsetFrom(UInt32 startClusterNumber, out Int64 diskOffset)
        {
            Boolean isDiskOffsetFound = true;
            diskOffset = -1;

            diskOffset = _currentPartitionInfo.Offset;

            // Both factors are widened to Int64 before multiplying, so large FATs do not overflow
            // 32 bits.
            Int64 offsetCalculation = _bootSector.Value.CountOfReservedLogicalSectors + ((Int64)_bootSector.Value.NumberOfCopiesOfFileAllocationTables * (Int64)_bootSector.Value.NumberOfSectorsPerFAT);
            offsetCalculation += (Int64)(startClusterNumber - 2) * (Int64)_bootSector.Value.LogicalSectorsPerCluster;     //data clusters start at 2
            offsetCalculation *= _bootSector.Value.BytesPerLogicalSector;
            diskOffset = diskOffset + offsetCalculation;

            return isDiskOffsetFound;
        }

        /// <summary>
        /// Builds one data run per cluster until the runs cover ActualSize, trimming the last run
        /// to the bytes used. A 10,000-byte file with 4,096-byte clusters gives runs of 4,096,
        /// 4,096 and 1,808. Live files follow the FAT chain, while deleted files take the following
        /// clusters in order. A zero size leaves dataRuns null and returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ConvertFAT32FileClustersChainToDataRuns(SysFile currentFile, out List<DataRunAttribute> dataRuns)
        {
            Boolean isDataRunConversionFinished = true;
            dataRuns = null;
            Int64 allocatedBytes = 0;
            UInt32 nextClusterNumber = (UInt32)currentFile.ReaderStream; //ReaderStream holds the start cluster number
            while (allocatedBytes < currentFile.ActualSize)
            {
                if (_isStopScan)
                {
                    break;
                }
                Int64 diskOffset = -1;
                GetDiskOffsetFrom(nextClusterNumber, out diskOffset);
                allocatedBytes += _currentPartitionInfo.BytesPerCluster;
                DataRunAttribute dataRunAttribute = new DataRunAttribute();
                // VCNOffset holds the cluster's absolute disk offset.
                dataRunAttribute.VCNOffset = diskOffset;
                dataRunAttribute.ClusterLength = _currentPartitionInfo.BytesPerCluster; 
                if (allocatedBytes > currentFile.ActualSize)
                {
                    Int64 extraAllocatedBytes = allocatedBytes - currentFile.ActualSize;
                    if (extraAllocatedBytes > 0)
                    {
                        dataRunAttribute.ClusterLength -= extraAllocatedBytes;
                    }
                }
                if (dataRuns == null) dataRuns = new List<DataRunAttribute>();
                dataRuns.Add(dataRunAttribute);
                // For deleted files the FAT is not consulted, and the next cluster number is the
                // current one plus one.
                if(!currentFile.Deleted)
                    isDataRunConversionFinished = ReadNextClusterFromFAT(nextClusterNumber, out nextClusterNumber);
                else
                    nextClusterNumber++;
                // A failed FAT lookup ends the conversion and becomes the result.
                if (!isDataRunConversionFinished)
                {
                    break;
                }

            }

            return isDataRunConversionFinished;
        }

        /// <summary>
        /// Looks up a cluster's FAT entry: 4 bytes at cluster * 4, masked to the low 28 bits, so
        /// cluster 5 reads bytes 20 to 23. An index beyond the table returns false and leaves
        /// UInt32.MaxValue, which IsClusterChainEnd treats as an end.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadNextClusterFromFAT(UInt32 startClusterNumber, out UInt32 nextClusterNumber)
        {
            Boolean isRead = false;
            nextClusterNumber = UInt32.MaxValue;
            Byte[] fileAllocationTable = GetFileAllocationTable();

            if (fileAllocationTable != null && fileAllocationTable.Length != 0)
            {
                //Each FAT32 entry is 4 bytes long
                Int64 nextClusterIndex = (Int64)startClusterNumber * 4;
                if (!(fileAllocationTable.Length < nextClusterIndex + 4))
                {
                    nextClusterNumber = BitConverter.ToUInt32(fileAllocationTable, (Int32)nextClusterIndex) & 0x0FFFFFFF;
                    isRead = true;
                }
            }

            return isRead;
        }

        /// <summary>
        /// Treats 0, 1 and every value above 0x0FFFFFEF as the end of a chain. For example,
        /// 0x0FFFFFF8 is an end and 0x00000010 is not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean IsClusterChainEnd(UInt32 nextClusterNumber)
        {
            Boolean isEndOfClusterChain = false;
            switch (nextClusterNumber)
            {
                case EndOfClusterChain1:
                case EndOfClusterChain2:
                    isEndOfClusterChain = true;
                    break;
                default:
                    if (nextClusterNumber > EndOfClusterChain3 || nextClusterNumber == EndOfClusterChain4)
                    {
                        isEndOfClusterChain = true;
                    }
                    break;
            }

            return isEndOfClusterChain;
        }

        /// <summary>
        /// Overwrites every byte equal to find with replace, in place, and returns true if any byte
        /// changed. A stop request leaves the remaining bytes unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean Replace(ref Byte[] buffer, Byte find = 0xFF, Byte replace = 0x00)
        {
            Boolean isReplaced = false;

            if (buffer != null && buffer.Length != 0)
            {
                for (Int32 index = 0; index < buffer.Length; index++)
                {
                    if (_isStopScan)
                    {
                        break;
                    }
                    if (buffer[index] == find)
                    {
                        buffer[index] = replace;
                        isReplaced = true;
                    }
                }
            }

            return isReplaced;
        }

        /// <summary>
        /// Fills an empty Name from ShortName. When both are empty, it gives both a generated name
        /// such as NoName3 from the counter shared by files and folders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ValidateName(Object fileSystemItem)
        {
            if (fileSystemItem is SysFile)
            {
                if (String.IsNullOrEmpty((fileSystemItem as SysFile).Name))
                {
                    if (String.IsNullOrEmpty((fileSystemItem as SysFile).ShortName))
                    {
                        String name;
                        (fileSystemItem as SysFile).Name = (fileSystemItem as SysFile).ShortName = name = NoNameFileName + (++_noNameFileIterator).ToString();
                    }
                    else
                    {
                        (fileSystemItem as SysFile).Name = (fileSystemItem as SysFile).ShortName;
                    }
                }
            }
            if (fileSystemItem is SysFolder)
            {
                if (String.IsNullOrEmpty((fileSystemItem as SysFolder).Name))
                {
                    if (String.IsNullOrEmpty((fileSystemItem as SysFolder).ShortName))
                    {
                        String name;
                        (fileSystemItem as SysFolder).Name = (fileSystemItem as SysFolder).ShortName = name = NoNameFileName + (++_noNameFileIterator).ToString();
                    }
                    else
                    {
                        (fileSystemItem as SysFolder).Name = (fileSystemItem as SysFolder).ShortName;
                    }
                }
            }
        }

        /// <summary>
        /// Every item is shown; all callers still route each item through this test.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean IsShown(Object fileSystemItem)
        {
            Boolean isToBeShown = false;

            isToBeShown = true;

            return isToBeShown;
        }

        /// <summary>
        /// This method is for getting all files that are present in the given folder.
        /// This is added for controller(parent to virtual memory reader, who has multiple file system readers to access)
        /// </summary>
        /// <param name="p_objFolderID">ID of the folder whose items are required; may be root folder or user defined folder</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object[] GetFolderObjects(FolderID p_objFolderID)
        {
            // Clears any earlier stop request so the walk below runs. A StopScan during the walk
            // ends it, and the flag is cleared again before returning.
            _isStopScan = false;
            Object[] folderObjects = null;
            if (_isStopScan) return folderObjects;  //user interrupt
            else
            {
                if (_allFolders != null && _allFolders.Count > 0)
                {
                    // Dictionary indexing throws KeyNotFoundException for a folder number that was
                    // never catalogued. The inner dictionary holds the folder itself and its
                    // files, not its subfolders, because AddFolder stores each folder only under
                    // its own number.
                    var node = _allFolders[p_objFolderID.FolderNodeNumber];

                    foreach (var nodeItem in node.Values)
                    {
                        if (_isStopScan)
                        {
                            break;
                        }
                        // Each file is also passed to the storage reader's file-found handler
                        // before the array is built.
                        if (nodeItem is SysFile) _storageReaderInstance.FileSystemReader_eFileFoundEvent(nodeItem as SysFile);
                    }

                    // The returned array includes the folder's own SysFolder object.
                    if (node != null && node.Values != null && node.Values.Count > 0)
                        folderObjects = node.Values.ToArray();
                }
                _isStopScan = false;
                return folderObjects;
            }
        }

        /// <summary>
        /// Empties the catalogue, the queues and the path registry and restarts the counters. The
        /// cached FAT, processed disk offsets, stray offsets, visited clusters, CSV writers and
        /// generic-folder counter are kept.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Reset()
        {
            if (_allFiles != null && _allFiles.Count > 0) _allFiles.Clear();
            if (_allFolders != null && _allFolders.Count > 0) _allFolders.Clear();
            if (_allPendingFiles != null && _allPendingFiles.Count > 0) _allPendingFiles.Clear();
            if (_allPendingFolders != null && _allPendingFolders.Count > 0) _allPendingFolders.Clear();
            if (_allDuplicateFiles != null && _allDuplicateFiles.Count > 0) _allDuplicateFiles.Clear();
            if (_allDuplicateFolders != null && _allDuplicateFolders.Count > 0) _allDuplicateFolders.Clear();
            if (_allPendingFolderClusters != null && _allPendingFolderClusters.Count > 0) _allPendingFolderClusters.Clear();
            if (_allProcessedFolderNumbers != null && _allProcessedFolderNumbers.Count > 0) _allProcessedFolderNumbers.Clear();
            if (RegisteredPath != null && RegisteredPath.Count > 0) RegisteredPath.Clear();

            _currentReadBytes = 0;
            _count = 1;
            _noNameFileIterator = 0;
            _nodeIterator = 1;
        }

        /// <summary>
        /// Only sets the flag. Each loop stops at its next check, and the running scan returns with
        /// whatever status it had.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            _isStopScan = true;
        }

        /// <summary>
        /// Sweeps sector by sector from the root directory to one sector before the partition end.
        /// Each unprocessed offset is read as a cluster, searched for FILE0 records, and marked as
        /// processed. It is read as a directory under parent -1 when it starts with dot entries. It
        /// needs _allProcessedDiskOffsets from a formatted root read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TraverseRemainingBlock()
        {
            Boolean status = false;

            Int64 rootDirectoryOffset;
            status = GetRootDirectoryDiskOffset(out rootDirectoryOffset); //Start reading from the root directory
            Int64 startingAddress = rootDirectoryOffset;
            Int64 endingAddress = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - _currentPartitionInfo.BytesPerSectors;

            Int32 percent = 0;
            if (eUpdatePercent != null) eUpdatePercent(percent);

            while (startingAddress < endingAddress)
            {
                if (_isStopScan)
                {
                    break;
                }
                // Offsets step by one sector, so successive cluster-sized buffers overlap.
                if (!_allProcessedDiskOffsets.Contains(startingAddress))
                {
                    Byte[] buffer = null;       
                    status = _storageReaderInstance.GetDataBufferFromDiskOffset(startingAddress, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                    if(buffer != null && buffer.Length >= 4)
                    {
                        for (int index = 0; index < buffer.Length; index ++ )
                        {
                                if(index < buffer.Length - 4)
                                if(buffer[index] == 'F' && buffer[index + 1] == 'I' && buffer[index + 2] == 'L' && buffer[index + 3] == 'E' && buffer[index + 4] == '0')
                                {
                                    if (m_lstStrayNTFSFiles == null) m_lstStrayNTFSFiles = new List<long>();
                                    if (!m_lstStrayNTFSFiles.Contains(startingAddress + index)) m_lstStrayNTFSFiles.Add(startingAddress + index);
                                }
                        }
                    }
                    if (_allProcessedDiskOffsets == null) _allProcessedDiskOffsets = new HashSet<long>();
                    if (!_allProcessedDiskOffsets.Contains(startingAddress)) _allProcessedDiskOffsets.Add(startingAddress);
                    else 
                    {
                        break;
                    }
                    #region Check for folder data existence in cluster
                    status = IsDirectoryClusterFound(ref buffer);
                    if (status)
                    {
                        // Entries found here are read as deleted under the orphan folder number,
                        // with cluster 2 given as the chain start.
                        status = ReadAllEntriesFormattedScan(ref buffer, -1, RootFolderClusterNumber, isDeleted: true, isLongName: false, isOtherCluster: false);
                        if (status)
                        {
                            status = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                        }
                        if (_allPendingFolders != null) _allPendingFolders.Clear();
                        if (_allPendingFolders != null) _allPendingFolderClusters.Clear();
                    } 
                    #endregion
                }
                startingAddress += _currentPartitionInfo.BytesPerSectors;
                //update percentage
                if (eUpdatePercent != null)
                {
                    percent = (int)((startingAddress * 100.0) / endingAddress);
                    if (!(percent < 0 || percent > 100))
                    {
                        eUpdatePercent(percent);
                    }
                }
            }

            return status;
        }
    }

}
