/*
 * Reads an exFAT volume inside a storage image and rebuilds its file and folder tree as SysFolder
 * and SysFile objects, announcing each through the found events and, when enabled, CSV reports.
 * GetPartitionInformation must run first: it parses the volume boot record into _volumeBootRecord
 * and sets the sector, cluster and label data that the offset calculations use. NormalScan starts
 * at the root directory cluster and queues each subfolder with its first cluster, then reads
 * queued folders until none remain. FormattedScan does the same with the root keyed by its disk
 * offset, then sweeps the rest of the partition cluster by cluster for directory clusters, NTFS
 * record signatures and raw file signatures. Both scans share _nodeIterator, the folder and
 * pending dictionaries and the volatile stop flag, which Reset and the scan entry points put back
 * to a starting state.
 */
namespace PrinoVex.VHDStorage
{
    #region Name Space(s)

	using System;
    using System.IO;
    using System.Linq;
    using TORTEZA.FileSystemReader;
    using TORTEZA.FileSystemItems;
    using System.Text;
	using System.Security;
    using System.Resources;
    using System.Collections.Generic;
    using PrinoVex.VHDStorage.Core;
    using PrinoVex.Storage.IO;
    using PrinoVex.IO;
    using VolumeBootRecord = PrinoVex.VHDStorage.Core.exFATStructure.VolumeBootRecord;

    #endregion

    /// <summary>
    /// exFAT file system reader
    /// </summary>
    public class exFATReader : IFileSystemReader
	{
        #region Member Variable(s)

        /// <summary>
        /// Source of the disk reads in this class: GetDataBufferFromDiskOffset takes an absolute
        /// disk offset, so the partition offset is added to every cluster position before a read.
        /// </summary>
        TORTEZA.Storage.IStorageReader _storageReaderInstance = null;
        /// <summary>
        /// Partition being read. Its Offset, BytesPerSectors and BytesPerCluster feed each disk
        /// offset computed here, and GetPartitionInformation replaces it with the object it fills.
        /// </summary>
        PartitionInfo _currentPartitionInfo = null;
        SysReader _sysStorageReaderInstance = null;
        /// <summary>
        /// Parsed volume boot record, null until ReadBootSector succeeds. The offset helpers return
        /// false while it has no value, while members that read .Value directly need it to be set.
        /// </summary>
        VolumeBootRecord? _volumeBootRecord = null;
        /// <summary>
        /// Node number of the root folder in a normal scan. Folders whose parent is this number are
        /// accepted by RaiseFolderFoundEvent without looking for a parent, and path building stops
        /// when it reaches it. The formatted scan uses the root directory's disk offset in its
        /// place.
        /// </summary>
        public const long RootFolderNodeNumberInexFAT = 0;
        /// <summary>
        /// Node number of the orphan folder, the starting point of path building when a folder's
        /// parent is not in _allFolders. ReadPath indexes this entry directly, so the orphan folder
        /// must be registered before any path below the root is built.
        /// </summary>
        public const long OrphanFolderNodeNumber = -1;
        /// <summary>
        /// Maps a folder node number to a bucket that holds the folder itself under its own number
        /// plus each file whose parent it is, keyed by file node number. Subfolders get their own
        /// top-level key, not an entry in their parent's bucket, so _allFolders[n][n] is how folder
        /// n is fetched.
        /// </summary>
        Dictionary<long, Dictionary<long, Object>> _allFolders = null;
        /// <summary>
        /// Files met on the pending path whose node number is already in _allFiles; collected so
        /// they can go to the duplicate-files report.
        /// </summary>
        Dictionary<long, SysFile> _allDuplicateFiles = null;
        /// <summary>
        /// Folders met on the pending path whose node number is already a key in _allFolders;
        /// collected for the duplicate-folders report.
        /// </summary>
        Dictionary<long, SysFolder> _allDuplicateFolders = null;
        /// <summary>
        /// Folders waiting to have their directory data read, keyed by node number. Each folder
        /// found in a directory is put here with its first cluster in _allPendingFolderClusters,
        /// and the pending loops drain it.
        /// </summary>
        Dictionary<long, SysFolder> _allPendingFolders = null;
        /// <summary>
        /// First cluster of each pending folder's directory data, under the same node number as in
        /// _allPendingFolders; the pending loops remove an entry from both dictionaries together.
        /// </summary>
        Dictionary<long, uint> _allPendingFolderClusters = null;
        /// <summary>
        /// Files whose parent folder was not registered when they were found; they are kept here
        /// and reported as pending instead of being stored in a folder bucket.
        /// </summary>
        Dictionary<long, SysFile> _allPendingFiles = null;
        /// <summary>
        /// Node numbers of all files stored in a folder bucket; AddFile and AddFileFormattedScan
        /// renumber a file whose number is already present here.
        /// </summary>
        HashSet<long> _allFiles = null;
        /// <summary>
        /// Absolute byte offsets of clusters already read in the formatted scan, so the partition
        /// sweep skips the root and the first clusters of folders reached from it. It is passed by
        /// reference to RawDataReader.GenerateFileFromRawData, and Reset does not clear it.
        /// </summary>
        HashSet<long> _allProcessedDiskOffsets = null;
        /// <summary>
        /// Folder node numbers already read by the formatted-scan pending loop; a number queued
        /// again is skipped.
        /// </summary>
        List<long> _allProcessedFolderNumbers = null;
        /// <summary>
        /// Folder node numbers already read by the normal-scan pending loop; a number queued again
        /// is skipped.
        /// </summary>
        List<long> _allProcessedFolderNodeNumbers = null;
        /// <summary>
        /// Absolute offsets of NTFS record signatures found by ExamineClusterForNTFSFiles during
        /// the sweep; ObtainStrayFileOffset hands the list out.
        /// </summary>
        List<long> m_lstStrayNTFSFiles = null;
        /// <summary>
        /// Clusters already read in the directory chain being parsed, so a FAT chain that loops
        /// back to a visited cluster ends there. It is cleared at the first cluster of each
        /// directory.
        /// </summary>
        HashSet<uint> _visitedChainClusters = null;
        int _count = 1;
        /// <summary>
        /// Report writers by slot: 0 failed items, 1 files, 2 folders, 3 duplicate files, 4
        /// duplicate folders, 5 pending files, 6 pending folders. Slots stay null unless
        /// CreateCSVReports filled them, so each write is guarded by the same setting that created
        /// its writer.
        /// </summary>
        CSVWriter[] _csvWriter = new CSVWriter[7];
        /// <summary>
        /// Whole FAT, read on first use by GetFileAllocationTable and kept for the reader's
        /// lifetime; Reset does not clear it.
        /// </summary>
        byte[] _fileAllocationTable = null;
        int _noNameFileIterator = 0;
        /// <summary>
        /// Set by StopScan, possibly from another thread, and cleared when a scan starts; the long
        /// loops poll it, and volatile makes each poll see the latest write.
        /// </summary>
        volatile bool _isStopScan = false;
        public const bool IsSystemFileShown = true;
        /// <summary>
        /// Disk offset of the root directory in the formatted scan, used there as the root folder's
        /// node number and as the parent of top-level entries; -1 until
        /// ReadRootDirectoryFormattedScan sets it.
        /// </summary>
        long _rootDirectoryOffsetFormattedScan = -1;
        /// <summary>
        /// Next node number to hand out. Starting at 1 and only growing, it never reaches the root
        /// (0), orphan (-1) or raw-files (-2) numbers; it also supplies the new number when a file
        /// or folder number is already taken.
        /// </summary>
        long _nodeIterator = 1;
        /// <summary>
        /// Full paths stored by the formatted scan, folders and files together; a later node whose
        /// path equals one of these is not stored.
        /// </summary>
        List<string> RegisteredPath = null;
        /// <summary>
        /// Distinct disk offsets of the data runs of files found by the formatted scan.
        /// </summary>
        List<long> m_VHDInternalData = null;
        /// <summary>
        /// Set once the Raw Files folder exists, so the sweep creates that folder only for the
        /// first carved file; Reset leaves it set.
        /// </summary>
        bool m_boolIsRawFilesNodeCreated = false;
        /// <summary>
        /// Name text gathered so far for the entry set being parsed, updated after each name entry.
        /// </summary>
        string _partialName = String.Empty;
        /// <summary>
        /// Values IsClusterChainEnd treats as the end of a chain, together with any value above
        /// EndOfClusterChain3.
        /// </summary>
        public const uint EndOfClusterChain1 = 0x00000000;
        public const uint EndOfClusterChain2 = 0x00000001;
        public const uint EndOfClusterChain3 = 0xFFFFFFEF;
        public const uint EndOfClusterChain4 = 0x0FFFFFFF;
        /// <summary>
        /// Relative folder prefix for report files; CreateCSVReports builds its names from
        /// FAT16Reader's field of the same name.
        /// </summary>
        public static string AllCSVReportDirectoryPath = "Reports" + "\\";
        private static readonly log4net.ILog LoggerInstance = log4net.LogManager.GetLogger(typeof(exFATReader));
        #endregion

        #region Property(ies)
        public SysReader CurrentSysStorageReaderInstance
        {
            get
            {
                return _sysStorageReaderInstance;
            }
        }

        public PartitionInfo CurrentPartitionInfo
        {
            get
            {
                return _currentPartitionInfo;
            }
        }

        // The root directory's first cluster: the settings' one when set, else the volume boot record's.
        private uint RootDirectoryCluster
        {
            get
            {
                // Reading .Value throws InvalidOperationException while _volumeBootRecord is null,
                // so unless the setting supplies the cluster, GetPartitionInformation must have
                // succeeded first.
                return (uint)(ConfigurationSettings.IsExFATRootDirectoryStartClusterSet ? ConfigurationSettings.ExFATRootDirectoryStartCluster : _volumeBootRecord.Value.RootDirectoryFirstCluster);
            }
        }

        /// <summary>
        /// Ignores both arguments and returns the partition already held; no boot sector is parsed
        /// here.
        /// </summary>
        public PartitionInfo GetPartitionInfo(byte[] p_btBootSector, long p_lngRelativeOffset)
        {
            return _currentPartitionInfo;
        }

        public Int64 PartitionOffset
        {
            get
            {
                return _currentPartitionInfo.Offset;
            }
            // Creates an empty PartitionInfo when none exists, so the offset can be set before any
            // other partition data is known.
            set
            {
                if (_currentPartitionInfo == null)
                    _currentPartitionInfo = new PartitionInfo();

                _currentPartitionInfo.Offset = value;
            }
        }

        ///<summary>
        /// Reader ID
        /// </summary>
        public string ReaderID
        {
            // Reads the serial text that GetPartitionInformation stores as the reader id; both
            // accessors need a partition with a PartitionID.
            get
            {
                return _currentPartitionInfo.PartitionID.ReaderId;
            }
            set
            {
                _currentPartitionInfo.PartitionID.ReaderId = value;
            }
        }
        #endregion
        
        #region Event(s)

        /// <summary>
        /// Raised when a file is found
        /// </summary>
        public event DelFileFound eFileFoundEvent;

        /// <summary>
        /// Raised when a folder is found
        /// </summary>
        public event DelFolderFound eFolderFoundEvent;

        /// <summary>
        /// Raised to get the actual offset
        /// </summary>
        public event DelGetActualOffset eGetActualOffset;

        /// <summary>
        /// Raised to get a buffer
        /// </summary>
        public event DelGetBuffer eGetBufferEvent;

        /// <summary>
        /// Raised to report the scan progress
        /// </summary>
        public event UpdatePercent eUpdatePercent;

        #endregion

        #region Constructor(s)
        /// <summary>
        /// Constructor
        /// </summary>
        public exFATReader(
                            TORTEZA.Storage.IStorageReader storageReaderInstance,
                            PartitionInfo currentPartitionInfo,
                            SysReader sysStorageReaderInstance
                        )
        {
            #region Variable(s) Initialization

            // Keeps the three collaborators by reference. The CSV writers below take their file
            // names from the label on currentPartitionInfo at this moment, so a label set later by
            // GetPartitionInformation does not appear in them.
            this._storageReaderInstance = storageReaderInstance;
            this._currentPartitionInfo = currentPartitionInfo;
            this._sysStorageReaderInstance = sysStorageReaderInstance;

            // Create CSV Reports
            if (ConfigurationSettings.IsErrorReportsGenerated || ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                CreateCSVReports();

            this._nodeIterator = 1;
            #endregion
        }
        /// <summary>
        /// Clears the scan collections when the reader is collected; only managed collections are
        /// touched.
        /// </summary>
        ~exFATReader()
        {
            Reset();
        }

        /// <summary>
        /// Retreive partition information
        /// </summary>
        /// <param name="currentPartitionInfo"></param>
        /// <returns></returns>
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            #region Function specific declaration(s)

            bool operationResult = false;
            byte[] buffer = currentPartitionInfo.BootSector;

            #endregion

            // Parses the boot sector into _volumeBootRecord; when that fails none of the partition
            // fields below are set and false is returned.
            operationResult = ReadBootSector(ref buffer, out _volumeBootRecord);
            if (operationResult)
            {
                // read serial number
                // bytes 100 to 103 contains the serial number id
                string serialNumberString = BitConverter.ToUInt32(buffer, 100).ToString("X");
                // Pads the hex serial to eight digits: a serial of 0x00AB12CD formats as AB12CD,
                // six characters, so the loop prepends two zeros to give 00AB12CD.
                if (!(serialNumberString.Length == 8))
                {
                    for (Int32 i = 8 - serialNumberString.Length, j = 0; j < i; j++)
                    {
                        serialNumberString = "0" + serialNumberString;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = serialNumberString;

                // Set the BytesPerSector and SectorsPerCluster of the current Partition.
                Int64 bytes = -1;
                // The boot record stores powers of two, so a sector shift of 9 and a cluster shift
                // of 3 give 512 bytes per sector and 8 sectors per cluster.
                GetBytesPerSectorFrom(_volumeBootRecord.Value, out bytes);
                currentPartitionInfo.BytesPerSectors = bytes;

                long sectorsPerCluster = -1;
                GetSectorPerClusterFrom(_volumeBootRecord.Value, out sectorsPerCluster);
                currentPartitionInfo.SectorsPerCluster = sectorsPerCluster;

                // With the sizes above, 512 × 8 gives 4096 bytes per cluster, the unit every later
                // cluster read uses.
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                // set the partition label

                long rootDirectoryDiskOffset = -1;
                // The offset is computed from the _currentPartitionInfo field, which takes the
                // parameter's object only at the end of this method, so the field must already
                // carry the partition offset and sizes if it is a different object.
                operationResult = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryDiskOffset);
                if (operationResult)
                {
                    // Reads one cluster at the root directory; the volume label entry is searched
                    // for only in this first cluster.
                    operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);

                    string volumeLabel = String.Empty;
                    // Runs even when the read failed; GetVolumeLabel returns false for a null
                    // buffer, and the method's result then follows the label lookup.
                    operationResult = GetVolumeLabel(buffer, out volumeLabel);
                    if (operationResult)
                    {
                        currentPartitionInfo.PartitionLabel = volumeLabel;
                    }
                }
            }

            // The filled object becomes the reader's partition from here on, whether or not
            // parsing succeeded.
            _currentPartitionInfo = currentPartitionInfo;

            return operationResult;
        }

        /// <summary>
        /// Retreive partition information
        /// </summary>
        /// <param name="currentPartitionInfo"></param>
        /// <param name="partitionDetails"></param>
        /// <returns></returns>
        public bool GetPartitionInformation(ref PartitionInfo currentPartitionInfo, Dictionary<string, Dictionary<string, string>> partitionDetails)
        {
            #region Function specific declaration(s)

            bool operationResult = false;
            String serialNumberString = String.Empty;
            byte[] buffer = currentPartitionInfo.BootSector;

            #endregion

            // Same boot sector, serial, size and label steps as the overload without
            // partitionDetails.
            operationResult = ReadBootSector(ref buffer, out _volumeBootRecord);
            if (operationResult)
            {
                // read serial number
                // bytes 100 to 103 contains the serial number id
                serialNumberString = BitConverter.ToUInt32(buffer, 100).ToString("X");
                if (!(serialNumberString.Length == 8))
                {
                    for (Int32 i = 8 - serialNumberString.Length, j = 0; j < i; j++)
                    {
                        serialNumberString = "0" + serialNumberString;
                    }
                }
                currentPartitionInfo.PartitionID.ReaderId = serialNumberString;

                // Set the BytesPerSector and SectorsPerCluster of the current Partition.
                Int64 bytes = -1;
                GetBytesPerSectorFrom(_volumeBootRecord.Value, out bytes);
                currentPartitionInfo.BytesPerSectors = bytes;

                long sectorsPerCluster = -1;
                GetSectorPerClusterFrom(_volumeBootRecord.Value, out sectorsPerCluster);
                currentPartitionInfo.SectorsPerCluster = sectorsPerCluster;

                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;

                // set the partition label

                long rootDirectoryDiskOffset = -1;
                operationResult = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryDiskOffset);
                if (operationResult)
                {
                    operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);

                    string volumeLabel = String.Empty;
                    operationResult = GetVolumeLabel(buffer, out volumeLabel);
                    if (operationResult)
                    {
                        currentPartitionInfo.PartitionLabel = volumeLabel;
                    }
                }
            }

            _currentPartitionInfo = currentPartitionInfo;

            return operationResult;
        }

        ///<summary>
        /// Gets the SysFile from FileID
        /// </summary>
        /// <param name="fileID"></param>
        /// <returns></returns>
        public SysFile GetFile(FileID fileID)
        {
            // Looks the file up in its parent folder's bucket, where AddFile stored it; returns
            // null when that bucket does not hold the file number.
            if ((_allFolders[fileID.ParentFolderID.FolderNodeNumber] != null) && _allFolders[fileID.ParentFolderID.FolderNodeNumber].ContainsKey(fileID.FileNodeNumber))
                return _allFolders[fileID.ParentFolderID.FolderNodeNumber][fileID.FileNodeNumber] as SysFile;

            return null;
        }

        /// <summary>
        /// Normal Scan Function
        /// </summary>
        /// <param name="p_objScanParams"></param>
        /// <returns></returns>
        public bool NormalScan(FSReaderScanParams p_objScanParams)
        {
            // Cleared first so a stop left over from an earlier scan does not end this one at
            // once.
            _isStopScan = false;

            #region "Variable(s) declaration"
            bool operationResult = false;

            #endregion

            #region "Function Body"

            // reset the instantiated array(s)
            Reset();

            // create root node
            operationResult = CreateRootFolder();
            // The order matters: the root and orphan folders must be in _allFolders before any
            // entry is read, because top-level entries name the root as parent and path building
            // indexes the orphan folder; pending folders are read only after the root directory
            // has queued them.
            if (operationResult)
            {
                // create orphan node
                operationResult = CreateOrphanFolder();
                if (operationResult)
                {
                    // read the root directory
                    operationResult = ReadRootDirectory();
                    if (operationResult)
                        operationResult = ProcessPendingFolders(_allPendingFolders, _allPendingFolderClusters);
                }
            }

            #endregion

            return operationResult;
        }

        /// <summary>
        /// Gets the actual dik offset of root directory in given partition.
        /// </summary>
        /// <param name="volumeBootRecord">Contains the <see cref="VolumeBootRecord"/> structure.</param>
        /// <param name="rootDirectoryOffset">Contains the output; actual disk offset of root directory in given
        /// partition if the function return true else -1.</param>
        /// <returns>True if functions succeeds else false.</returns>
        private bool GetRootDirectoryDiskOffset(VolumeBootRecord? volumeBootRecord, out long rootDirectoryOffset)
        {
            #region Function specific declaration(s)

            bool operationResult = false;
            rootDirectoryOffset = -1;

            #endregion

            if (volumeBootRecord.HasValue)
            {
                // get data region disk offset which contins the cluster heap start disk offset
                operationResult = GetClusterHeapOffsetInBytes(volumeBootRecord, out rootDirectoryOffset);

                // get actual data region disk offset from relative offset
                if (operationResult)
                {
                    // the cluster heap starts at cluster 2
                    long rootDirectory = RootDirectoryCluster - 2L;

                    // Adds the partition offset and the root cluster's distance from cluster 2.
                    // Example: ClusterHeapOffset 2048 with 512-byte sectors gives 1,048,576; a
                    // partition at 1,048,576 with root cluster 5 and 4096-byte clusters adds
                    // 1,048,576 + 3 × 4096, for 2,109,440.
                    rootDirectoryOffset = rootDirectoryOffset + (_currentPartitionInfo.Offset + (rootDirectory * _currentPartitionInfo.BytesPerCluster));
                }
            }
            return operationResult;
        }

        /// <summary>
        /// Create Root Folder
        /// </summary>
        /// <returns></returns>
        private bool CreateRootFolder()
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder rootFolder = null;

            #endregion

            // Builds the normal-scan root with node number 0 and parent 0, which lets
            // RaiseFolderFoundEvent add it without a known parent; AddFolder then renames it
            // Partition(exFAT) and ReadPath recomputes its path.
            rootFolder = new SysFolder();
            rootFolder.Name = "Partition";
            rootFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + rootFolder.Name + "(" + "exFAT)";
            rootFolder.FolderType = SysFolderType.Directory;
            rootFolder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RootFolderNodeNumberInexFAT.ToString());
            rootFolder.FolderID.FolderNodeNumber = RootFolderNodeNumberInexFAT;
            rootFolder.ParentFolderID = 0;

            // add folder
            RaiseFolderFoundEvent(rootFolder);

            return operationResult;
        }

        /// <summary>
        /// Create Orphan Folder
        /// </summary>
        /// <returns></returns>
        private bool CreateOrphanFolder()
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder rootFolder = null;

            #endregion

            // The orphan folder gets node -1 and parent 0, so it is accepted at once; ReadPath
            // replaces the path set here with one below Partition(exFAT). Folders and files whose
            // parent cannot be found build their paths through it.
            rootFolder = new SysFolder();
            rootFolder.Name = "Orphan-Folder";
            rootFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + rootFolder.Name;
            rootFolder.FolderType = SysFolderType.Directory;
            rootFolder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            rootFolder.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;
            rootFolder.ParentFolderID = 0;

            // add folder
            RaiseFolderFoundEvent(rootFolder);

            return operationResult;
        }

        /// <summary>
        /// Create Folder Event
        /// </summary>
        /// <param name="folder"></param>
        private void RaiseFolderFoundEvent(SysFolder folder)
        {
            #region Variable(s) Declaration
            bool isFolderAdded = false;
            bool isDuplicateFolderFound = false;
            bool isFolderObjectlessAdded = false;
            #endregion

            if (folder != null)
            {
                if (_allFolders == null)
                    _allFolders = new Dictionary<long, Dictionary<long, Object>>();

                // A folder is stored at once when it is the root, a direct child of the root, or
                // its parent is already registered; otherwise it waits in _allPendingFolders and
                // is reported as pending.
                if ((folder.FolderID.FolderNodeNumber == 0 || folder.ParentFolderID == 0) || _allFolders.ContainsKey(folder.ParentFolderID))
                {
                    // AddFolder may give the folder a new node number when its number is taken, so
                    // callers must read the number after this call.
                    AddFolder(folder, ref _allFolders);

                    // raise folder found event
                    if (eFolderFoundEvent != null)
                        eFolderFoundEvent(folder);

                    isFolderAdded = true;
                }
                else
                {
                    if (_allPendingFolders == null)
                        _allPendingFolders = new Dictionary<long, SysFolder>();

                    isFolderObjectlessAdded = true;

                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        isFolderObjectlessAdded = true;

                    // A folder whose number is already registered while it is itself still pending
                    // is recorded as a duplicate.
                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        // duplicate folder 
                        if (_allDuplicateFolders == null)
                            _allDuplicateFolders = new Dictionary<long, SysFolder>();
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);

                        isDuplicateFolderFound = true;
                    }


                }

                //--------------Write any folder found to CSV Report
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                {
                    // Slots 2, 4 and 6 are the folder, duplicate-folder and pending-folder
                    // reports; one folder can be written to both the pending and duplicate
                    // reports.
                    if (isFolderAdded)
                    {
                        _csvWriter[2].AddRow(folder);
                    }
                    if (isDuplicateFolderFound)
                    {
                        _csvWriter[4].AddRow(folder);
                    }

                    if (isFolderObjectlessAdded)
                    {
                        _csvWriter[6].AddRow(folder);
                    }
                }
                //---------------
            }

        }

        /// <summary>
        /// Create File Event
        /// </summary>
        /// <param name="file"></param>
        private void RaiseFileFoundEvent(SysFile file)
        {
            #region Variable(s) Declaration
            bool isFileAdded = false;
            bool isFileObjectlessAdded = false;
            bool isDuplicateFileFound = false;
            #endregion

            if (file != null)
            {
                if (_allFiles == null)
                    _allFiles = new HashSet<long>();

                // folder is not, yet found, add it to pending list
                if (file.FileID.ParentFolderID.FolderNodeNumber == 0 || _allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    // Files whose parent is the root (0) or a registered folder are stored and
                    // announced; a file found inside a folder that is itself still pending goes to
                    // _allPendingFiles and is not passed to eFileFoundEvent here.
                    AddFile(file, ref _allFiles);

                    isFileAdded = true;

                    // raise file found event
                    if (eFileFoundEvent != null)
                        eFileFoundEvent(file);

                }
                else
                {
                    if (_allPendingFiles == null)
                        _allPendingFiles = new Dictionary<long, SysFile>();

                    isFileObjectlessAdded = true;

                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    // A pending file counts as a duplicate when its number is already in
                    // _allFiles.
                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        // duplicate file 
                        if (_allDuplicateFiles == null)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();

                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);

                        isDuplicateFileFound = true;
                    }
                }

                //--------------Write any file found to CSV Report
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                {
                    // Slots 1, 3 and 5 are the file, duplicate-file and pending-file reports.
                    if (isFileAdded)
                    {
                        _csvWriter[1].AddRow(file);
                    }
                    if (isDuplicateFileFound)
                    {
                        _csvWriter[3].AddRow(file);
                    }

                    if (isFileObjectlessAdded)
                    {
                        _csvWriter[5].AddRow(file);
                    }
                }
                //---------------
            }
        }

        /// <summary>
        /// Reads the complete path of given file node at which it is stored on disk.
        /// </summary>
        /// <param name="node">Contains the SysFile or SysFolder object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool ReadPath(object node)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (node is SysFolder)
            {
                SysFolder folder = node as SysFolder;
                if (folder.PathSequence == null)
                    folder.PathSequence = new Dictionary<long, string>();

                // A folder directly under the root needs no walk: the root itself gets the bare
                // partition path and any other child adds one segment. PathSequence then holds the
                // folder and, once the root is registered, the root.
                if (folder.ParentFolderID == RootFolderNodeNumberInexFAT)
                {
                    if(folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)";
                    }
                    else
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + "\\" + folder.Name;
                    }
                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    if(_allFolders.ContainsKey(folder.ParentFolderID))
                    {
                        folder.PathSequence.Add(folder.ParentFolderID, (_allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    operationResult = true;

                    string path = "";

                    // The walk starts at the orphan folder unless the parent is registered.
                    // Example: a folder X with an unknown parent starts at Orphan-Folder, adds
                    // \Orphan-Folder, reaches the root and gets
                    // \Label\Partition(exFAT)\Orphan-Folder\X.
                    SysFolder tempFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                        tempFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    // Walks one parent per pass, prepending each name. Example: folder B under A
                    // under the root gets \A, then reaches the root and sets
                    // \Label\Partition(exFAT)\A\B, with PathSequence holding B, A and the root.
                    while (operationResult)
                    {
                        // A stop request ends the walk and leaves FolderPath as it was.
                        if (_isStopScan)
                            break;

                        if (tempFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                        {
                            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + path + "\\" + folder.Name;
                            folder.PathSequence.Add(tempFolder.FolderID.FolderNodeNumber, tempFolder.Name);
                            break;
                        }
                        else
                        {
                            path = "\\" + tempFolder.Name + path;
                            folder.PathSequence.Add(tempFolder.FolderID.FolderNodeNumber, tempFolder.Name);
                        }

                        // When an ancestor's parent is not registered the walk ends, and that
                        // ancestor's own stored FolderPath is used as the prefix after the label.
                        if (_allFolders.ContainsKey(tempFolder.ParentFolderID))
                            tempFolder = _allFolders[tempFolder.ParentFolderID][tempFolder.ParentFolderID] as SysFolder;

                        else
                        {
                            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + tempFolder.FolderPath + "\\" + folder.Name;
                            folder.PathSequence.Add(tempFolder.FolderID.FolderNodeNumber, tempFolder.Name);
                            break;
                        }
                    }
                    operationResult = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile file = node as SysFile;
                // File branch: the parent folder is fetched from _allFolders, falling back to the
                // orphan folder when the parent number is not registered.
                SysFolder folder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                if (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    folder = _allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }

                // read path
                if (folder.ParentFolderID == RootFolderNodeNumberInexFAT)
                {
                    // A file whose folder is the root, or sits directly under it, gets its path
                    // without walking.
                    if(folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + "\\" + file.Name;
                    }
                    else
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + "\\" + folder.Name + "\\" + file.Name;
                    }
                }
                else
                {
                    operationResult = true;

                    string path = "";

                    SysFolder tempFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                        tempFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    // Walks from the parent's parent, prepending names. Example: f.txt in B under
                    // A under the root starts at A, adds \A, reaches the root and gets
                    // \Label\Partition(exFAT)\A\B\f.txt.
                    while (operationResult)
                    {
                        if (_isStopScan)
                            break;

                        if (tempFolder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                        {
                            file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + path + "\\" + folder.Name + "\\" + file.Name;
                            break;
                        }
                        else
                        {
                            path = "\\" + tempFolder.Name + path;
                        }

                        if (_allFolders.ContainsKey(tempFolder.ParentFolderID))
                            tempFolder = _allFolders[tempFolder.ParentFolderID][tempFolder.ParentFolderID] as SysFolder;
                        else
                        {
                            file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + tempFolder.FolderPath + "\\" + file.Name;
                            break;
                        }
                    }
                    operationResult = true;

                }
                // The file's full path is appended to FilePath, so each call adds one entry to
                // that list.
                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                file.FilePath.Add(file.FolderPath);
            }

            // For a folder directly under the root, or a file whose folder is the root or a child
            // of it, the result stays false even though the path was set; callers do not rely on
            // it.
            return operationResult;
        }

        /// <summary>
        /// Adds the folder to given dictionary.
        /// </summary>
        /// <param name="folder">Contains the SysFolder object.</param>
        /// <param name="allFolders">Contains the Dictionary object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool AddFolder(SysFolder folder, ref Dictionary<long, Dictionary<long, Object>> allFolders)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (folder != null)
            {
                if (allFolders == null)
                    allFolders = new Dictionary<long, Dictionary<long, Object>>();

                // update root folder
                if (folder.FolderID.FolderNodeNumber == RootFolderNodeNumberInexFAT)
                    folder.Name = "Partition" + "(" + "exFAT)";

                // The path is built before any renumbering, because PathSequence is keyed by the
                // node number at this moment and renumbering does not update it.
                operationResult = ReadPath(folder);
                // Renumbers until free: if 7 is taken and _nodeIterator is 12, the folder becomes
                // 12, or 13 if 12 is taken too, and the iterator moves past the number used.
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                {
                    folder.FolderID.FolderNodeNumber = _nodeIterator++;
                }

                // Checks the _allFolders field while the rest uses the allFolders parameter;
                // callers pass the field by reference, so both name the same dictionary.
                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    _allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (allFolders[folder.FolderID.FolderNodeNumber] == null)
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();

                // Stores the folder inside its own bucket under its own number, which the
                // _allFolders[n][n] lookups depend on.
                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);
                operationResult = true;
            }
            return operationResult;
        }

        /// <summary>
        /// Adds the file to given FileID Hashset.
        /// </summary>
        /// <param name="file">Contains the SysFile object.</param>
        /// <param name="allFiles">Contains the reference HashSet object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool AddFile(SysFile file, ref HashSet<long> allFiles)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (file != null)
            {
                if (allFiles == null)
                    allFiles = new HashSet<long>();

                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                // The path is built before renumbering and uses the parent folder, so the parent
                // must be registered for a path below it; otherwise the orphan folder is used.
                operationResult = ReadPath(file);

                while (allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    file.FileID.FileNodeNumber = _nodeIterator++;
                }

                // Creates the parent's bucket when needed, so even a parent number never
                // registered as a folder gains a key in _allFolders.
                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null)
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();

                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);
                operationResult = true;
            }
            return operationResult;
        }

        /// <summary>
        /// Adds the folder to pending state.
        /// </summary>
        /// <param name="currentFolder">Contains the SysFolder object.</param>
        /// <param name="clusterNumber">Contains the cluster number of EntryCluster field from FAT entry about this folder object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool AddFolderToPendingState(SysFolder currentFolder, uint clusterNumber)
        {
            #region Function specific declaration(s)
            bool operationResult = true;
            #endregion

            if (_allPendingFolders == null)
                _allPendingFolders = new Dictionary<long, SysFolder>();

            // the found event may have put the folder here already, when its parent is not found
            _allPendingFolders[currentFolder.FolderID.FolderNodeNumber] = currentFolder;

            if (_allPendingFolderClusters == null)
                _allPendingFolderClusters = new Dictionary<long, uint>();

            // Runs after the found event, so the key is the folder's final, possibly renumbered,
            // node number, matching the bucket its children will name as parent.
            _allPendingFolderClusters.Add(currentFolder.FolderID.FolderNodeNumber, clusterNumber);

            return operationResult;
        }

        /// <summary>
        /// Reads the root directory file list recursively from the start offset 
        /// to the last offset (of cluster chain) of the root directory.
        /// </summary>
        /// <returns>True if function successfully complete else false.</returns>
        private bool ReadRootDirectory()
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            long rootDirectoryDiskOffset = -1;
            operationResult = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryDiskOffset);
            if (operationResult)
            {
                byte[] buffer = null;
                // Only the root's first cluster is read here; ReadAllEntries follows the FAT for
                // the rest of the chain.
                operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);

                if (operationResult)
                {
                    // Entries found in the root directory get parent 0, the root's node number.
                    operationResult = ReadAllEntries(ref buffer, 0, RootDirectoryCluster);
                }
            }

            return operationResult;

        }

        /// <summary>
        /// Processes all pending folders recursively from the last added pending folder
        /// to first folder.
        /// </summary>
        /// <param name="pendingFolders">Contains the folders object with pending state.</param>
        /// <param name="pendingFoldersCluster">Contains the folder objects;s cluster number with pending state.</param>
        /// <returns>True if function complete is success else false. </returns>
        private bool ProcessPendingFolders(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, uint> pendingFoldersCluster)
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder folder = null;
            long folderNodeNumber = -1;
            uint folderCluster = 0;

            #endregion

            #region Local Variable declaration(s)
            int iPercent = 1;
            int iProgressLimit = 1;
            int progress = 0;
            #endregion

            // Progress is measured against the queue size at the start plus one. Example: 3
            // pending give a limit of 4, so passes report 50, 75, then 100 shown as 90; folders
            // queued while reading push the ratio past 100, where no update is sent.
            if (pendingFolders != null && pendingFolders.Count > 0)
                iProgressLimit = pendingFolders.Count + 1;

            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                if (_isStopScan)
                    break;

                #region Get percent job done
                //Get percentage Job Done
                iPercent++;
                progress = (int)((iPercent * 100.00) / iProgressLimit);

                if (eUpdatePercent != null)
                {
                    if (progress >= 0 && progress <= 100)
                    {
                        if (progress == 100)
                            progress = 90;

                        eUpdatePercent(progress);
                    }
                }
                #endregion

                // get the folder from the bottom
                folderNodeNumber = pendingFolders.Keys.ElementAt<long>(pendingFolders.Keys.Count - 1);

                // The key taken is the last one in the dictionary's enumeration order, and both
                // the folder and its cluster are removed before reading so the loop advances.
                if (pendingFolders.ContainsKey(folderNodeNumber))
                {
                    folder = pendingFolders[folderNodeNumber];
                    operationResult = pendingFolders.Remove(folder.FolderID.FolderNodeNumber);
                }
                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(folderNodeNumber))
                {
                    folderCluster = pendingFoldersCluster[folderNodeNumber];

                    operationResult = pendingFoldersCluster.Remove(folderNodeNumber);
                }

                // A first cluster that counts as a chain end, such as 0, leaves nothing to read
                // for that folder.
                if (!IsClusterChainEnd(folderCluster))
                {
                    if (_allProcessedFolderNodeNumbers == null)
                        _allProcessedFolderNodeNumbers = new List<long>();

                    // to avoid processing a folder number more than once.
                    if (!_allProcessedFolderNodeNumbers.Contains(folderNodeNumber))
                    {
                        _allProcessedFolderNodeNumbers.Add(folderNodeNumber);

                        long rootDirectoryDiskOffset = -1;
                        operationResult = GetDiskOffsetFrom(_volumeBootRecord, folderCluster, out rootDirectoryDiskOffset);
                        if (operationResult)
                        {
                            byte[] buffer = null;
                            operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            if (operationResult)
                            {
                                // Entries in this folder get its node number as parent and inherit
                                // its deleted flag; subfolders found there are queued into the
                                // same dictionaries this loop drains.
                                operationResult = ReadAllEntries(ref buffer, folderNodeNumber, folderCluster, folder.Deleted);
                            }
                        }
                    }
                }
            }


            return operationResult;
        }

        /// <summary>
        /// Reads all entries from a buffer and dumps the file and folder data to respective lists.
        /// </summary>
        /// <param name="buffer">Contains the buffer which needs to be examined for file,(stream extension & file name) and folder entries.</param>
        /// <param name="isDeleted">Contains the value stating whether data is deleted or not.</param>
        /// <returns>True of function execution successfully completes else false.</returns>
        private bool ReadAllEntries(ref byte[] buffer, long parentNodeNumber, uint currentClusterNumber, bool isDeleted = false, bool isOtherCluster = false, object previousNode = null, byte previousNameLength = 0, uint previousClusterAddressOfFirstDataBlock = 0, long previousDataLength = -1, string previousName = "", byte previousNodeEntryFlag = 0x00)
        {
            #region Function specific declaration(s)
            bool operationResult = true;
            #endregion

            if (buffer != null && buffer.Length != 0)
            {
                // remember the clusters of this directory chain so that a looping chain is read only once
                if (!isOtherCluster || _visitedChainClusters == null)
                {
                    // A new directory (isOtherCluster false) resets the visited set to its first
                    // cluster; continuation calls keep adding to it, so a FAT loop within one
                    // directory is read once.
                    if (_visitedChainClusters == null)
                        _visitedChainClusters = new HashSet<uint>();
                    _visitedChainClusters.Clear();
                    _visitedChainClusters.Add(currentClusterNumber);
                }

                // Parser state starts from the arguments, so an entry set split across a cluster
                // boundary resumes where the previous cluster stopped.
                int startIndex = 0;
                object currentNode = previousNode;
                byte nameLength = previousNameLength;
                uint clusterAddressOfFirstDataBlock = previousClusterAddressOfFirstDataBlock;
                long dataLength = previousDataLength;
                string name = previousName;

                byte nodeEntryFlag = previousNodeEntryFlag;

                // Steps through 32-byte directory entries; a 4096-byte cluster holds 128 of them.
                while (!(startIndex + 32 > buffer.Length))
                {
                    if (_isStopScan)
                        break;

                    #region File Directory Entry
                    // nodeEntryFlag records a file entry in bit 0x01, a stream extension in 0x02
                    // and a complete name in 0x04; a node is emitted only when all three are set.
                    if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_DIRECTORY_ENTRY)
                    {
                        nodeEntryFlag = (byte)(nodeEntryFlag | 0x01);
                        // Creates a fresh SysFile or SysFolder from the attributes, replacing any
                        // node still in progress; an exception from a bad timestamp leaves this
                        // method through this call.
                        InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, isDeleted);
                    }
                    else if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_DIRECTORY_ENTRY_DELETED)
                    {
                        nodeEntryFlag = (byte)(nodeEntryFlag | 0x01);
                        // For deleted entries a bad timestamp drops only this entry set: the node
                        // becomes null, the flags still complete, and the set is consumed without
                        // being reported.
                        try
                        {
                            InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, true);
                        }
                        catch (Exception)
                        {
                            // leave out this entry set only
                            currentNode = null;
                        }
                    }
                    #endregion
                    #region Stream Extension Entry
					else if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.STREAM_EXTENSION_DIRECTORY || buffer[startIndex] == (byte)ENTRY_TYPE_CODE.STREAM_EXTENSION_DIRECTORY_DELETED)
                    {
                        nodeEntryFlag = (byte)(nodeEntryFlag | 0x02);
                        // The name length, first cluster and data length are kept until the name
                        // completes.
                        InitializeStreamExtensionDirectory(buffer, startIndex, out nameLength, out clusterAddressOfFirstDataBlock, out dataLength, true);
                    }
                    #endregion
                    #region File Name Directory Entry
                    else if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY || buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY_DELETED)
                    {
                        // Each name entry carries 15 UTF-16 characters in the 30 bytes after its
                        // two-byte header, and the NUL padding is stripped. A 20-character name
                        // spans two entries: 15 characters, then 5 characters plus 10 NULs.
                        name += Encoding.Unicode.GetString(buffer, startIndex + 2, 30);
                        name = name.Replace("\0", string.Empty);
                        _partialName = name;

                        // The name is complete when the next slot in this buffer is not another
                        // name entry; if this was the buffer's last slot, the gathered length is
                        // compared with the stored name length instead.
                        if (nameLength > 0 && startIndex + 32 < buffer.Length)
                        {
                            bool nameExtensionEntry = false;
                            if (buffer[startIndex + 32] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY)
                                nameExtensionEntry = true;
                            if (buffer[startIndex + 32] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY_DELETED)
                                nameExtensionEntry = true;

                            if (!nameExtensionEntry)
                                nodeEntryFlag = (byte)(nodeEntryFlag | 0x04);
                        }
                        else if (nameLength > 0 && name.Length >= nameLength)
                            nodeEntryFlag = (byte)(nodeEntryFlag | 0x04); // the cluster's last slot holds the name's last entry
                    }

                    #endregion
                    //FLAG=111 FILE
                    //FILE
                    //Stream
                    //Name
                    if ((nodeEntryFlag & (byte)(0x01 | 0x02 | 0x04)) == (byte)(0x01 | 0x02 | 0x04))
                    {
                        // With a null node, from a dropped deleted set, the gathered fields are
                        // simply discarded.
                        if (currentNode != null)
                        {
                            if (currentNode is SysFolder)
                            {
                                SysFolder currentFolder = currentNode as SysFolder;
                                currentFolder.ShortName = name;
                                currentFolder.Name = name;
                                // The folder is registered first and then queued with its first
                                // cluster under its final node number, so the pending loop reads
                                // its contents later.
                                RaiseFolderFoundEvent(currentFolder);
                                AddFolderToPendingState(currentFolder, clusterAddressOfFirstDataBlock);
                            }
                            else if (currentNode is SysFile)
                            {
                                SysFile file = currentNode as SysFile;
                                file.ShortName = name;
                                file.Name = name;
                                // The stream extension holds the size, so both sizes come from the
                                // data length; the run list built from the first cluster goes into
                                // VMReaderStream for later data reads.
                                file.SizeOnDisk = file.ActualSize = dataLength;
                                file.IsDataResident = false;
                                file.ReaderStream = clusterAddressOfFirstDataBlock;
                                List<DataRunAttribute> dataRuns = null;
                                operationResult = ConvertexFATFileClustersChainToDataRuns(file, out dataRuns);
                                file.VMReaderStream = dataRuns;

                                RaiseFileFoundEvent(file);
                            }
                        }
                        // Clears the state so the next file entry starts a new set.
                        currentNode = null;
                        nameLength = 0;
                        clusterAddressOfFirstDataBlock = 0;
                        dataLength = 0;
                        name = "";
                        nodeEntryFlag = 0x00;
                    }

                    // there will no more entries 
                    // no more sub node count
                    if (buffer[startIndex] == 0x00 && nodeEntryFlag == 0)
                    {
                        // An entry type of 0x00 with no set in progress ends the directory; the
                        // loop stops before the buffer end, so the next cluster is not read.
                        break;
                    }

                    startIndex = startIndex + 32;
                }

                // Only a buffer scanned to its end continues into the next cluster of the chain.
                if (!(startIndex < buffer.Length))
                {
                    uint nextCluster = EndOfClusterChain4;

                    // Read next cluster using FAT
                    operationResult = ReadNextClusterFromFAT(currentClusterNumber, out nextCluster);
                    // A chain end or an already-visited cluster stops the walk; a failed FAT
                    // lookup leaves UInt32.MaxValue, which also counts as an end.
                    if (!IsClusterChainEnd(nextCluster) && _visitedChainClusters.Add(nextCluster))
                    {
                        long nextClusterDiskOffset = -1;
                        operationResult = GetDiskOffsetFrom(_volumeBootRecord, nextCluster, out nextClusterDiskOffset);
                        if (operationResult)
                        {
                            operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(nextClusterDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            // Each following cluster adds one level of recursion, carrying the
                            // partial entry set and the visited set across the boundary.
                            if (operationResult)
                                ReadAllEntries(ref buffer, parentNodeNumber, nextCluster, isDeleted, true, currentNode, nameLength, clusterAddressOfFirstDataBlock, dataLength, name, nodeEntryFlag);
                        }
                    }
                }
            }

            return operationResult;
        }
        #endregion


        #region Formatted Scanner From Here
        #region Formatted Scan Function
        /// <summary>
        /// Formatted Scan Function
        /// </summary>
        /// <param name="p_objScanParams"></param>
        /// <returns></returns>
        public bool FormattedScan(FSReaderScanParams p_objScanParams)
        {
            // Cleared first so a stop left over from an earlier scan does not end this one at
            // once.
            _isStopScan = false;

            #region "Variable(s) declaration"
            bool operationResult = false;
            #endregion

            #region "Function Body"

            // reset the instantiated array(s)
            Reset();

            #region New Code for Formatted Scan
            //TO READ THE ROOT DIRECTORY
            operationResult = ReadRootDirectoryFormattedScan();
            // The root directory read also creates the root and orphan folders, so nothing below
            // runs unless that succeeded.
            if (operationResult)
            {
                // Folders found under the root are read before the sweep, and the queues are
                // emptied so the sweep starts with none pending.
                operationResult = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                if (_allPendingFolders != null)
                    _allPendingFolders.Clear();
                if (_allPendingFolderClusters != null)
                    _allPendingFolderClusters.Clear();
                //TO TRAVERSE THE REMAINING BLOCKS
                operationResult = TraverseRemainingBlock_Improved();

                // Resets a static flag on RawDataReader after the sweep; being static, it is
                // shared by every reader in the process.
                RawDataReader.m_IsFirstSweepThroughVolumeComplete = false;
            }
            #endregion
            #endregion

            return operationResult;
        }
        #endregion

        #region Create Folder Methods
        /// <summary>
        /// Create Root Folder
        /// </summary>
        /// <returns></returns>
        private bool CreateRootFolder(long folderNodeNumber)
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder rootFolder = null;

            #endregion

            // In the formatted scan the root's node number is the root directory's disk offset and
            // its parent is itself, which ReadPathFormattedScan treats as the root case.
            rootFolder = new SysFolder();
            rootFolder.Name = "Partition";
            rootFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + rootFolder.Name + "(" + "exFAT)";
            rootFolder.FolderType = SysFolderType.Directory;
            rootFolder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            rootFolder.FolderID.FolderNodeNumber = folderNodeNumber;
            rootFolder.ParentFolderID = folderNodeNumber;

            // add folder
            RaiseFolderFoundEventFormattedScan(rootFolder);

            return operationResult;
        }

        /// <summary>
        /// Create Orphan Folder
        /// </summary>
        /// <returns></returns>
        private bool CreateOrphanFolder(long parentFolderNodeNumber)
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder rootFolder = null;

            #endregion

            rootFolder = new SysFolder();
            rootFolder.Name = "Orphan-Folder";
            rootFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + rootFolder.Name;
            rootFolder.FolderType = SysFolderType.Directory;
            rootFolder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), OrphanFolderNodeNumber.ToString());
            rootFolder.FolderID.FolderNodeNumber = OrphanFolderNodeNumber;
            // The parent is the root's number, so RaiseFolderFoundEventFormattedScan stores the
            // orphan folder at once.
            rootFolder.ParentFolderID = parentFolderNodeNumber;

            // add folder
            RaiseFolderFoundEventFormattedScan(rootFolder);

            return operationResult;
        }
        #endregion


        #region For Raw 

        private bool CreateRawFilesDirectory()
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder rawFilesFolder = null;

            #endregion

            // Holds carved files under node -2, a child of the formatted-scan root; it is marked
            // deleted like the files placed in it.
            rawFilesFolder = new SysFolder();
            rawFilesFolder.Deleted = true;
            rawFilesFolder.Name = "Raw Files";
            rawFilesFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + rawFilesFolder.Name;
            rawFilesFolder.FolderType = SysFolderType.Directory;
            rawFilesFolder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), (-2L).ToString());
            rawFilesFolder.FolderID.FolderNodeNumber = -2;
            rawFilesFolder.ParentFolderID = _rootDirectoryOffsetFormattedScan;

            // add folder
            RaiseFolderFoundEventFormattedScan(rawFilesFolder);

            m_boolIsRawFilesNodeCreated = true;

            return operationResult;
        }

        private bool CreateExtensionFolder(Int32 f_intFileTypeID, String p_strFileName)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            SysFolder rawFilesFolder = null;
            #endregion

            try
            {
                rawFilesFolder = new SysFolder();
                rawFilesFolder.Deleted = true;
                // The folder name is the text after the last dot in upper case: img001.jpg gives
                // JPG, and a name with no dot gives LastIndexOf -1, so the whole name is used.
                rawFilesFolder.Name = p_strFileName.Substring(p_strFileName.LastIndexOf(".") + 1).ToUpper();
                rawFilesFolder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + rawFilesFolder.Name;
                rawFilesFolder.FolderType = SysFolderType.Directory;
                rawFilesFolder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), RawDataReader.InverseID(f_intFileTypeID).ToString());
                // The node number is RawDataReader.InverseID of the type id, the same value
                // AssignParentFolderToFile uses for the file's parent, and its parent is the Raw
                // Files folder at -2.
                rawFilesFolder.FolderID.FolderNodeNumber = RawDataReader.InverseID(f_intFileTypeID);
                rawFilesFolder.ParentFolderID = -2;
                RaiseFolderFoundEventFormattedScan(rawFilesFolder);

                operationResult = true;
            }
            catch (Exception ex)
            {
                // Any failure is logged and returned as false, so the caller does not assign the
                // file.
                LoggerInstance.Error(ex);
            }

            return operationResult;
        }

        private void AssignParentFolderToFile(Int32 p_intFileTypeID, SysFile f_objFileFromRaw)
        {
            Int64 l_lngExtensionCode = -1;

            // Carved files are marked deleted and take their parent id from the same InverseID
            // value used for their type's folder.
            l_lngExtensionCode = RawDataReader.InverseID(p_intFileTypeID);
            f_objFileFromRaw.Deleted = true;
            f_objFileFromRaw.FileID = new FileID();
            // Takes the next node number and then advances the iterator, so no later entry set
            // reuses it.
            f_objFileFromRaw.FileID.FileNodeNumber = _nodeIterator;
            f_objFileFromRaw.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), l_lngExtensionCode.ToString());
            _nodeIterator++;

            RaiseFileFoundEventFormattedScan(f_objFileFromRaw);
        }
        #endregion



        /// <summary>
        /// Reads the complete path of given file node at which it is stored on disk.
        /// </summary>
        /// <param name="node">Contains the SysFile or SysFolder object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool ReadPathFormattedScan(object node)
        {
            #region Function specific declaration(s)
            // Same path building as ReadPath, with the root recognised by
            // _rootDirectoryOffsetFormattedScan instead of 0; the root's parent is itself, so it
            // falls in the first branch.
            bool operationResult = false;
            #endregion

            if (node is SysFolder)
            {
                SysFolder folder = node as SysFolder;
                if (folder.PathSequence == null)
                    folder.PathSequence = new Dictionary<long, string>();

                if (folder.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)";
                    }
                    else
                    {
                        folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + "\\" + folder.Name;
                    }
                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                    {
                        folder.PathSequence.Add(folder.ParentFolderID, (_allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder).Name);
                    }
                }
                else
                {
                    operationResult = true;

                    string path = "";

                    // The orphan folder is again the fallback start, so CreateOrphanFolder must
                    // have run before a deeper path is built; entries from the sweep carry parent
                    // -1 and build their paths through it.
                    SysFolder tempFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                        tempFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);

                    while (operationResult)
                    {
                        if (_isStopScan)
                            break;

                        if (tempFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + path + "\\" + folder.Name;
                            folder.PathSequence.Add(tempFolder.FolderID.FolderNodeNumber, tempFolder.Name);
                            break;
                        }
                        else
                        {
                            path = "\\" + tempFolder.Name + path;
                            folder.PathSequence.Add(tempFolder.FolderID.FolderNodeNumber, tempFolder.Name);
                        }

                        if (_allFolders.ContainsKey(tempFolder.ParentFolderID))
                            tempFolder = _allFolders[tempFolder.ParentFolderID][tempFolder.ParentFolderID] as SysFolder;

                        else
                        {
                            folder.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + tempFolder.FolderPath + "\\" + folder.Name;
                            folder.PathSequence.Add(tempFolder.FolderID.FolderNodeNumber, tempFolder.Name);
                            break;
                        }
                    }
                    operationResult = true;
                }
            }
            else if (node is SysFile)
            {
                SysFile file = node as SysFile;
                SysFolder folder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                if (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                {
                    folder = _allFolders[file.FileID.ParentFolderID.FolderNodeNumber][file.FileID.ParentFolderID.FolderNodeNumber] as SysFolder;
                }

                // read path
                if (folder.ParentFolderID == _rootDirectoryOffsetFormattedScan)
                {
                    if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + "\\" + file.Name;
                    }
                    else
                    {
                        file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + "\\" + folder.Name + "\\" + file.Name;
                    }
                }
                else
                {
                    operationResult = true;

                    string path = "";

                    SysFolder tempFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

                    if (_allFolders.ContainsKey(folder.ParentFolderID))
                        tempFolder = _allFolders[folder.ParentFolderID][folder.ParentFolderID] as SysFolder;

                    while (operationResult)
                    {
                        if (_isStopScan)
                            break;

                        if (tempFolder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                        {
                            file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + "Partition" + "(" + "exFAT)" + path + "\\" + folder.Name + "\\" + file.Name;
                            break;
                        }
                        else
                        {
                            path = "\\" + tempFolder.Name + path;
                        }

                        if (_allFolders.ContainsKey(tempFolder.ParentFolderID))
                            tempFolder = _allFolders[tempFolder.ParentFolderID][tempFolder.ParentFolderID] as SysFolder;
                        else
                        {
                            file.FolderPath = "\\" + _currentPartitionInfo.PartitionLabel + "\\" + tempFolder.FolderPath + "\\" + file.Name;
                            break;
                        }
                    }
                    operationResult = true;

                }

                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                file.FilePath.Add(file.FolderPath);
            }

            return operationResult;
        }

        /// <summary>
        /// Adds the folder to given dictionary.
        /// </summary>
        /// <param name="folder">Contains the SysFolder object.</param>
        /// <param name="allFolders">Contains the Dictionary object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool AddFolderFormattedScan(SysFolder folder, ref Dictionary<long, Dictionary<long, Object>> allFolders)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (folder != null)
            {
                if (allFolders == null)
                    allFolders = new Dictionary<long, Dictionary<long, Object>>();

                // update root folder
                if (folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan)
                    folder.Name = "Partition" + "(" + "exFAT)";

                // The path is built first so it can be compared; a folder whose path was already
                // stored, by a folder or a file, is not stored, though
                // RaiseFolderFoundEventFormattedScan still raises its found event.
                operationResult = ReadPathFormattedScan(folder);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (string pathString in RegisteredPath)
                    {
                        if (String.Equals(pathString, folder.FolderPath))
                        {
                            return false;
                        }
                    }
                }

                // Renumbers until free, as in AddFolder, drawing from the same _nodeIterator.
                while (allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                {
                    folder.FolderID.FolderNodeNumber = _nodeIterator++;
                }

                if (!_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    _allFolders.Add(folder.FolderID.FolderNodeNumber, null);

                if (allFolders[folder.FolderID.FolderNodeNumber] == null)
                    allFolders[folder.FolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();

                allFolders[folder.FolderID.FolderNodeNumber].Add(folder.FolderID.FolderNodeNumber, folder);

                // The path is recorded only once the folder is stored, so a rejected folder does
                // not block a later one.
                if (RegisteredPath == null)
                    RegisteredPath = new List<string>();
                if (RegisteredPath != null)
                    RegisteredPath.Add(folder.FolderPath);
                operationResult = true;
            }

            return operationResult;
        }

        /// <summary>
        /// Create Folder Event For Formatted Scanner
        /// </summary>
        /// <param name="folder"></param>
        private void RaiseFolderFoundEventFormattedScan(SysFolder folder)
        {
            #region Variable(s) Declaration
            bool isFolderAdded = false;
            bool isDuplicateFolderFound = false;
            bool isFolderObjectlessAdded = false;
            #endregion

            if (folder != null)
            {
                if (_allFolders == null)
                    _allFolders = new Dictionary<long, Dictionary<long, Object>>();

                // The root, its direct children (parent equal to the root's offset) and children
                // of registered folders are stored; others wait as pending, as in
                // RaiseFolderFoundEvent.
                if ((folder.FolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan || folder.ParentFolderID == _rootDirectoryOffsetFormattedScan) || _allFolders.ContainsKey(folder.ParentFolderID))
                {
                    AddFolderFormattedScan(folder, ref _allFolders);

                    // raise folder found event
                    if (eFolderFoundEvent != null)
                        eFolderFoundEvent(folder);

                    isFolderAdded = true;
                }
                else
                {
                    if (_allPendingFolders == null)
                        _allPendingFolders = new Dictionary<long, SysFolder>();

                    isFolderObjectlessAdded = true;

                    if (!_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        _allPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    }
                    else
                        isFolderObjectlessAdded = true;

                    if (_allFolders.ContainsKey(folder.FolderID.FolderNodeNumber))
                    {
                        // duplicate folder 
                        if (_allDuplicateFolders == null)
                            _allDuplicateFolders = new Dictionary<long, SysFolder>();
                        _allDuplicateFolders.Add(folder.FolderID.FolderNodeNumber, folder);

                        isDuplicateFolderFound = true;
                    }


                }

                //--------------Write any folder found to CSV Report
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                {
                    if (isFolderAdded)
                    {
                        _csvWriter[2].AddRow(folder);
                    }
                    if (isDuplicateFolderFound)
                    {
                        _csvWriter[4].AddRow(folder);
                    }

                    if (isFolderObjectlessAdded)
                    {
                        _csvWriter[6].AddRow(folder);
                    }
                }
                //---------------
            }

        }

        /// <summary>
        /// Adds the file to given FileID Hashset.
        /// </summary>
        /// <param name="file">Contains the SysFile object.</param>
        /// <param name="allFiles">Contains the reference HashSet object.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool AddFileFormattedScan(SysFile file, ref HashSet<long> allFiles)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (file != null)
            {
                if (allFiles == null)
                    allFiles = new HashSet<long>();

                if (file.FilePath == null)
                    file.FilePath = new List<string>();

                // A file whose path equals any stored path is not stored; its caller still raises
                // the found event and writes it to the files report.
                operationResult = ReadPathFormattedScan(file);
                if (RegisteredPath != null && RegisteredPath.Count > 0)
                {
                    foreach (string pathString in RegisteredPath)
                    {
                        if (String.Equals(pathString, file.FolderPath))
                        {
                            return false;
                        }
                    }
                }



                while (allFiles.Contains(file.FileID.FileNodeNumber))
                {
                    file.FileID.FileNodeNumber = _nodeIterator++;
                }

                if (!_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber))
                    _allFolders.Add(file.FileID.ParentFolderID.FolderNodeNumber, null);

                if (_allFolders[file.FileID.ParentFolderID.FolderNodeNumber] == null)
                    _allFolders[file.FileID.ParentFolderID.FolderNodeNumber] = new Dictionary<Int64, Object>();

                _allFolders[file.FileID.ParentFolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                _allFiles.Add(file.FileID.FileNodeNumber);

                if (RegisteredPath == null)
                    RegisteredPath = new List<string>();

                if (RegisteredPath != null)
                    RegisteredPath.Add(file.FolderPath);

                operationResult = true;

            }
            return operationResult;
        }


        /// <summary>
        /// Create File Event For Formatted Scanner
        /// </summary>
        /// <param name="file"></param>
        private void RaiseFileFoundEventFormattedScan(SysFile file)
        {
            #region Variable(s) Declaration
            bool isFileAdded = false;
            bool isFileObjectlessAdded = false;
            bool isDuplicateFileFound = false;
            #endregion

            if (file != null)
            {
                if (_allFiles == null)
                    _allFiles = new HashSet<long>();

                // folder is not, yet found, add it to pending list
                if (file.FileID.ParentFolderID.FolderNodeNumber == _rootDirectoryOffsetFormattedScan || (_allFolders.ContainsKey(file.FileID.ParentFolderID.FolderNodeNumber)))
                {
                    // Files under the root's offset or a registered folder are stored; others go
                    // to the pending files exactly as in RaiseFileFoundEvent.
                    AddFileFormattedScan(file, ref _allFiles);

                    isFileAdded = true;

                    // raise file found event
                    if (eFileFoundEvent != null)
                        eFileFoundEvent(file);

                }
                else
                {
                    if (_allPendingFiles == null)
                        _allPendingFiles = new Dictionary<long, SysFile>();

                    isFileObjectlessAdded = true;

                    if (!_allPendingFiles.ContainsKey(file.FileID.FileNodeNumber))
                    {
                        _allPendingFiles.Add(file.FileID.FileNodeNumber, file);
                    }

                    if (_allFiles.Contains(file.FileID.FileNodeNumber))
                    {
                        // duplicate file 
                        if (_allDuplicateFiles == null)
                            _allDuplicateFiles = new Dictionary<long, SysFile>();

                        _allDuplicateFiles.Add(file.FileID.FileNodeNumber, file);

                        isDuplicateFileFound = true;
                    }
                }

                //--------------Write any file found to CSV Report
                if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
                {
                    if (isFileAdded)
                    {
                        _csvWriter[1].AddRow(file);
                    }
                    if (isDuplicateFileFound)
                    {
                        _csvWriter[3].AddRow(file);
                    }

                    if (isFileObjectlessAdded)
                    {
                        _csvWriter[5].AddRow(file);
                    }
                }
                //---------------
            }
        }


        /// <summary>
        /// Reads the root directory file list recursively from the start offset 
        /// to the last offset (of cluster chain) of the root directory.
        /// </summary>
        /// <returns>True if function successfully complete else false.</returns>
        private bool ReadRootDirectoryFormattedScan()
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            long rootDirectoryDiskOffset = -1;
            operationResult = GetRootDirectoryDiskOffset(_volumeBootRecord, out rootDirectoryDiskOffset);
            if (operationResult)
            {
                byte[] buffer = null;
                // Reads the root's first cluster; ReadAllEntriesFormattedScan follows the rest of
                // its chain.
                operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);

                if (_allProcessedDiskOffsets == null)
                    _allProcessedDiskOffsets = new HashSet<long>();

                // The root's first cluster is marked so the sweep does not parse it again.
                if (!_allProcessedDiskOffsets.Contains(rootDirectoryDiskOffset))
                    _allProcessedDiskOffsets.Add(rootDirectoryDiskOffset);

                // Must be set before the root and orphan folders are created, because the found
                // and path methods compare node numbers against it.
                _rootDirectoryOffsetFormattedScan = rootDirectoryDiskOffset;
                // create root node
                operationResult = CreateRootFolder(rootDirectoryDiskOffset);
                if (operationResult)
                {
                    // create orphan node
                    operationResult = CreateOrphanFolder(rootDirectoryDiskOffset);
                    if (operationResult)
                    {
                        // Top-level entries get the root's disk offset as parent, so they are
                        // stored directly under the root.
                        operationResult = ReadAllEntriesFormattedScan(ref buffer, rootDirectoryDiskOffset, RootDirectoryCluster);
                    }
                }
            }

            return operationResult;

        }

        /// <summary>
        /// Reads all entries from a buffer and dumps the file and folder data to respective lists.
        /// </summary>
        /// <param name="buffer">Contains the buffer which needs to be examined for file,(stream extension & file name) and folder entries.</param>
        /// <param name="isDeleted">Contains the value stating whether data is deleted or not.</param>
        /// <returns>True of function execution successfully completes else false.</returns>
        private bool ReadAllEntriesFormattedScan(ref byte[] buffer, long parentNodeNumber, uint currentClusterNumber, bool isDeleted = false, bool isOtherCluster = false, object previousNode = null, byte previousNameLength = 0, uint previousClusterAddressOfFirstDataBlock = 0, long previousDataLength = -1, string previousName = "", byte previousNodeEntryFlag = 0x00)
        {
            #region Function specific declaration(s)
            bool operationResult = true;
            #endregion

            if (buffer != null && buffer.Length != 0)
            {
                // remember the clusters of this directory chain so that a looping chain is read only once
                if (!isOtherCluster || _visitedChainClusters == null)
                {
                    if (_visitedChainClusters == null)
                        _visitedChainClusters = new HashSet<uint>();
                    _visitedChainClusters.Clear();
                    _visitedChainClusters.Add(currentClusterNumber);
                }

                int startIndex = 0;
                object currentNode = previousNode;
                byte nameLength = previousNameLength;
                uint clusterAddressOfFirstDataBlock = previousClusterAddressOfFirstDataBlock;
                long dataLength = previousDataLength;
                string name = previousName;

                byte nodeEntryFlag = previousNodeEntryFlag;

                // Same entry-set parsing as ReadAllEntries, 32 bytes per entry and three flags per
                // set; files additionally contribute their run offsets to m_VHDInternalData.
                while (!(startIndex + 32 > buffer.Length))
                {
                    if (_isStopScan)
                        break;

                    #region File Directory Entry
                    if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_DIRECTORY_ENTRY)
                    {
                        nodeEntryFlag = (byte)(nodeEntryFlag | 0x01);
                        InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, isDeleted);
                    }
                    else if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_DIRECTORY_ENTRY_DELETED)
                    {
                        nodeEntryFlag = (byte)(nodeEntryFlag | 0x01);
                        try
                        {
                            InitializeFileDirectoryEntry(buffer, startIndex, parentNodeNumber, ref currentNode, true);
                        }
                        catch (Exception)
                        {
                            // leave out this entry set only
                            currentNode = null;
                        }
                    }
                    #endregion
                    #region Stream Extension Entry
					else if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.STREAM_EXTENSION_DIRECTORY || buffer[startIndex] == (byte)ENTRY_TYPE_CODE.STREAM_EXTENSION_DIRECTORY_DELETED)
                    {
                        nodeEntryFlag = (byte)(nodeEntryFlag | 0x02);
                        InitializeStreamExtensionDirectory(buffer, startIndex, out nameLength, out clusterAddressOfFirstDataBlock, out dataLength, true);
                    }
                    #endregion
                    #region File Name Directory Entry
                    else if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY || buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY_DELETED)
                    {
                        name += Encoding.Unicode.GetString(buffer, startIndex + 2, 30);
                        name = name.Replace("\0", string.Empty);
                        _partialName = name;

                        if (nameLength > 0 && startIndex + 32 < buffer.Length)
                        {
                            bool nameExtensionEntry = false;
                            if (buffer[startIndex + 32] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY)
                                nameExtensionEntry = true;
                            if (buffer[startIndex + 32] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY_DELETED)
                                nameExtensionEntry = true;

                            if (!nameExtensionEntry)
                                nodeEntryFlag = (byte)(nodeEntryFlag | 0x04);
                        }
                        else if (nameLength > 0 && name.Length >= nameLength)
                            nodeEntryFlag = (byte)(nodeEntryFlag | 0x04); // the cluster's last slot holds the name's last entry
                    }

                    #endregion
                    //FLAG=111 FILE
                    //FILE
                    //Stream
                    //Name
                    if ((nodeEntryFlag & (byte)(0x01 | 0x02 | 0x04)) == (byte)(0x01 | 0x02 | 0x04))
                    {
                        if (currentNode != null)
                        {
                            if (currentNode is SysFolder)
                            {
                                SysFolder currentFolder = currentNode as SysFolder;
                                currentFolder.ShortName = name;
                                currentFolder.Name = name;
                                RaiseFolderFoundEventFormattedScan(currentFolder);
                                AddFolderToPendingState(currentFolder, clusterAddressOfFirstDataBlock);


                            }
                            else if (currentNode is SysFile)
                            {
                                SysFile file = currentNode as SysFile;
                                file.ShortName = name;
                                file.Name = name;
                                file.SizeOnDisk = file.ActualSize = dataLength;
                                file.IsDataResident = false;
                                file.ReaderStream = clusterAddressOfFirstDataBlock;
                                List<DataRunAttribute> dataRuns = null;
                                operationResult = ConvertexFATFileClustersChainToDataRuns(file,out dataRuns);

                                // Files with no runs, such as zero-length ones, add nothing here.
                                if (dataRuns != null && dataRuns.Count > 0)
                                {
                                    #region  Check For VHD Partition

                                    // Records each run's disk offset once, however many files are
                                    // found.
                                    foreach (DataRunAttribute attribute in dataRuns)
                                    {
                                        if (m_VHDInternalData == null)
                                            m_VHDInternalData = new List<long>();
                                        if (!m_VHDInternalData.Contains(attribute.VCNOffset))
                                            m_VHDInternalData.Add(attribute.VCNOffset);
                                    }

                                    #endregion
                                }

                                file.VMReaderStream = dataRuns;

                                RaiseFileFoundEventFormattedScan(file);
                            }
                        }
                        currentNode = null;
                        nameLength = 0;
                        clusterAddressOfFirstDataBlock = 0;
                        dataLength = 0;
                        name = "";
                        nodeEntryFlag = 0x00;
                    }

                    // there will no more entries 
                    // no more sub node count
                    if (buffer[startIndex] == 0x00 && nodeEntryFlag == 0)
                    {
                        break;
                    }

                    startIndex = startIndex + 32;
                }


                // The next cluster comes from the FAT as in ReadAllEntries; a chain end, a failed
                // lookup or a visited cluster ends this directory.
                if (!(startIndex < buffer.Length))
                {
                    uint nextCluster = EndOfClusterChain4;

                    // Read next cluster using FAT
                    operationResult = ReadNextClusterFromFAT(currentClusterNumber, out nextCluster);
                    if (!IsClusterChainEnd(nextCluster) && _visitedChainClusters.Add(nextCluster))
                    {
                        long nextClusterDiskOffset = -1;
                        operationResult = GetDiskOffsetFrom(_volumeBootRecord, nextCluster, out nextClusterDiskOffset);
                        if (operationResult)
                        {
                            operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(nextClusterDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);
                            if (operationResult)
                                ReadAllEntriesFormattedScan(ref buffer, parentNodeNumber, nextCluster, isDeleted, true, currentNode, nameLength, clusterAddressOfFirstDataBlock, dataLength, name, nodeEntryFlag);
                        }
                    }
                }
            }

            return operationResult;
        }

        /// <summary>
        /// Reads queued folders like ProcessPendingFolders, but takes the first key, sends no
        /// progress, marks each folder's first cluster in _allProcessedDiskOffsets for the sweep
        /// and empties the cluster queue at the end.
        /// </summary>
        private bool ProcessPendingFoldersFormattedScan(Dictionary<long, SysFolder> pendingFolders, Dictionary<long, uint> pendingFoldersCluster)
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            SysFolder folder = null;
            long folderNodeNumber = -1;
            uint folderCluster = 0;

            #endregion

            #region Local Variable declaration(s)
            int iPercent = 1;
            int iProgressLimit = 1;
            int progress = 0;
            #endregion

            if (pendingFolders != null && pendingFolders.Count > 0)
                iProgressLimit = pendingFolders.Count + 1;
            while (pendingFolders != null && pendingFolders.Count > 0)
            {
                if (_isStopScan)
                    break;

                #region Get percent job done
                //Get percentage Job Done
                iPercent++;
                progress = (int)((iPercent * 100.00) / iProgressLimit);
                #endregion

                // get the first pending folder
                folderNodeNumber = pendingFolders.Keys.ElementAt<long>(0);

                // The key taken is the first one in enumeration order; the folder and its cluster
                // are removed before reading so the loop advances.
                if (pendingFolders.ContainsKey(folderNodeNumber))
                {
                    folder = pendingFolders[folderNodeNumber];
                    operationResult = pendingFolders.Remove(folder.FolderID.FolderNodeNumber);
                }
                if (pendingFoldersCluster != null && pendingFoldersCluster.Count > 0 && pendingFoldersCluster.ContainsKey(folderNodeNumber))
                {
                    folderCluster = pendingFoldersCluster[folderNodeNumber];

                    operationResult = pendingFoldersCluster.Remove(folderNodeNumber);
                }

                if (!IsClusterChainEnd(folderCluster))
                {
                    if (_allProcessedFolderNumbers == null)
                        _allProcessedFolderNumbers = new List<long>();

                    // to avoid processing a folder number more than once.
                    if (!_allProcessedFolderNumbers.Contains(folderNodeNumber))
                    {
                        _allProcessedFolderNumbers.Add(folderNodeNumber);

                        long rootDirectoryDiskOffset = -1;
                        operationResult = GetDiskOffsetFrom(_volumeBootRecord, folderCluster, out rootDirectoryDiskOffset);
                        if (operationResult)
                        {
                            byte[] buffer = null;
                            operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(rootDirectoryDiskOffset, out buffer, (Int32)_currentPartitionInfo.BytesPerCluster);

                            // Only the folder's first cluster is marked; later clusters of its
                            // chain are read by ReadAllEntriesFormattedScan without being marked
                            // here.
                            if (_allProcessedDiskOffsets == null)
                                _allProcessedDiskOffsets = new HashSet<long>();

                            if (!_allProcessedDiskOffsets.Contains(rootDirectoryDiskOffset))
                                _allProcessedDiskOffsets.Add(rootDirectoryDiskOffset);

                            if (operationResult)
                            {
                                operationResult = ReadAllEntriesFormattedScan(ref buffer, folderNodeNumber, folderCluster, folder.Deleted, false, false);
                            }

                        }
                    }
                }
            }

            // Any clusters left queued, for instance after a stop, are dropped.
            if (pendingFoldersCluster != null)
                pendingFoldersCluster.Clear();

            return operationResult;
        }


        /// <summary>
        /// Try and Find Remaining Blocks
        /// </summary>
        /// <returns></returns>
        private bool TraverseRemainingBlock_Improved()
        {
            bool operationResult = false;

            Int32 l_intFileTypeID = 0;

            //-------------Initial Offset-------------
            long volumeBootRecordRelativeOffset = -1;
            // The sweep starts at the root directory's disk offset, so nothing before that point
            // in the partition is examined.
            operationResult = GetRootDirectoryDiskOffset(_volumeBootRecord, out volumeBootRecordRelativeOffset);

            // The end is one sector short of the partition end: a 1 GiB partition at 1,048,576
            // with 512-byte sectors stops at 1,048,576 + 1,073,741,824 − 512 = 1,074,789,888.
            long l_lngCurrentOffset = volumeBootRecordRelativeOffset;
            //-----------------End Offset-------------
            long l_lngEndOffset = _currentPartitionInfo.Offset + _currentPartitionInfo.TotalSpace - _currentPartitionInfo.BytesPerSectors;
            //---------------------

            //-------For Progress-----------
            Int32 l_intProgress = 0;
            if (eUpdatePercent != null)
                eUpdatePercent(l_intProgress);
            //--------End Progress---------
            while (l_lngCurrentOffset < l_lngEndOffset)
            {
                #region "While Body"

                if (_isStopScan)
                    break;

                operationResult = false;
                byte[] buffer = null;

                try
                {
                    // Reads up to 32 MiB at a time, less for the last piece; a null buffer skips
                    // the full 32 MiB.
                    operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(l_lngCurrentOffset, out buffer, (Int32)Math.Min(32 * 1024 * 1024, l_lngEndOffset - l_lngCurrentOffset));//To Read 32 Mb At a time, the rest at the end

                    if (buffer == null)
                    {
                        l_lngCurrentOffset = l_lngCurrentOffset + (32 * 1024 * 1024);
                        continue;
                    }
                }
                catch (Exception err)
                {
                    // A read that throws also skips 32 MiB, so one bad region does not end the
                    // sweep.
                    l_lngCurrentOffset = l_lngCurrentOffset + (32 * 1024 * 1024);
                    continue;
                }

                Int32 l_intBufferOffset = 0;
                // Walks the chunk one cluster at a time, copying each into its own buffer; a 32
                // MiB chunk with 4096-byte clusters gives 8192 clusters.
                while (!(l_intBufferOffset + (_currentPartitionInfo.BytesPerCluster) > buffer.Length))
                {
                    byte[] l_bytBuffer = new byte[_currentPartitionInfo.BytesPerCluster];
                    Array.Copy(buffer, l_intBufferOffset, l_bytBuffer, 0, _currentPartitionInfo.BytesPerCluster);

                    // Clusters read earlier as directories or recorded before are skipped; each
                    // new one is recorded before it is examined.
                    if (!(_allProcessedDiskOffsets.Contains(l_lngCurrentOffset + l_intBufferOffset)))
                    {
                        #region "Function specific"

                        if (_allProcessedDiskOffsets == null)
                            _allProcessedDiskOffsets = new HashSet<long>();

                        if (!_allProcessedDiskOffsets.Contains(l_lngCurrentOffset + l_intBufferOffset))
                            _allProcessedDiskOffsets.Add(l_lngCurrentOffset + l_intBufferOffset);
                        else
                        {
                            // already processed data pack;
                            break;
                        }

                        // Each new cluster is searched for NTFS record signatures before the
                        // directory test, whatever else it holds.
                        operationResult = ExamineClusterForNTFSFiles(ref l_bytBuffer, l_lngCurrentOffset + l_intBufferOffset);
                        // A cluster counts as directory data only when its first three entries are
                        // a file, stream extension and name entry.
                        operationResult = IsDirectoryClusterFound(ref l_bytBuffer);
                        if (operationResult)
                        {
                            // The cluster number reverses GetDiskOffsetFrom. Example: partition at
                            // 1,048,576, heap 1,048,576 bytes into it, 4096-byte clusters, offset
                            // 2,109,440: (2,109,440 − 2,097,152) / 4096 + 2 = 5. Entries get
                            // parent -1, the orphan folder, and are marked deleted.
                            operationResult = ReadAllEntriesFormattedScan(ref l_bytBuffer, -1, (uint)((l_lngCurrentOffset + l_intBufferOffset - _currentPartitionInfo.Offset - (long)_volumeBootRecord.Value.ClusterHeapOffset * _currentPartitionInfo.BytesPerSectors) / _currentPartitionInfo.BytesPerCluster + 2), true, false, false);

                            // process folder pending
                            if (operationResult)
                                operationResult = ProcessPendingFoldersFormattedScan(_allPendingFolders, _allPendingFolderClusters);
                            // Subfolders queued from this cluster have been read just above, and
                            // the queues are emptied so each directory cluster found by the sweep
                            // starts with none.
                            if (_allPendingFolders != null)
                                _allPendingFolders.Clear();
                            if (_allPendingFolderClusters != null)
                                _allPendingFolderClusters.Clear();

                        }
                        else if (FileTypeSignatures.IsRawDataFound(ref l_bytBuffer, out l_intFileTypeID))
                        {
                            // A cluster matching a known file signature is carved only when
                            // RawDataReader.CheckDuplication returns true for its offset.
                            if (RawDataReader.CheckDuplication(l_lngCurrentOffset + l_intBufferOffset) == true)
                            {
                                SysFile l_objSysFile = null;
                                // RawDataReader builds the SysFile starting at this offset and may
                                // change the type id; _allProcessedDiskOffsets is passed by
                                // reference to it.
                                operationResult = RawDataReader.GenerateFileFromRawData(_storageReaderInstance, CurrentPartitionInfo.BytesPerCluster, (l_lngCurrentOffset + l_intBufferOffset), out l_objSysFile, ref l_intFileTypeID, ref _allProcessedDiskOffsets);

                                // The Raw Files folder is created with the first successful carve
                                // only.
                                if (operationResult)
                                    if (false == m_boolIsRawFilesNodeCreated)
                                        operationResult = CreateRawFilesDirectory();


                                //STEP2
                                if (operationResult)
                                {
                                    // Each carved file goes into a folder per type, created first
                                    // when RawDataReader reports none in _allFolders; when
                                    // creation fails the file is not assigned.
                                    if (false == RawDataReader.CheckIfFolderForExtensionIsCreated(l_intFileTypeID, ref _allFolders))
                                    {
                                        if (CreateExtensionFolder(l_intFileTypeID, l_objSysFile.Name))
                                            AssignParentFolderToFile(l_intFileTypeID, l_objSysFile);
                                    }
                                    else
                                        AssignParentFolderToFile(l_intFileTypeID, l_objSysFile);
                                }
                            }
                        }
                        #endregion
                    }
                    l_intBufferOffset = l_intBufferOffset + (Int32)_currentPartitionInfo.BytesPerCluster;
                }

                #region Write Progress
                if (eUpdatePercent != null)
                {
                    // Progress is the chunk start as a share of the end offset, so it starts above
                    // zero by the part of the partition before the root directory.
                    l_intProgress = (Int32)((l_lngCurrentOffset * 100.00) / (l_lngEndOffset));

                    if (l_intProgress >= 0 && l_intProgress <= 100)
                    {
                        eUpdatePercent(l_intProgress);
                    }
                }
                #endregion

                // Advances by the bytes actually read for this chunk.
                l_lngCurrentOffset = l_lngCurrentOffset + buffer.Length;
                #endregion
            }

            return operationResult;
        }
        #endregion

        #region ObtainStrayFileOffset
        /// <summary>
        /// Obtain the invalid ntfs files
        /// </summary>
        /// <param name="p_lstStrayFilesOffset"></param>
        /// <returns></returns>
        public bool ObtainStrayFileOffset(out List<long> p_lstStrayFilesOffset)
        {
            #region Function Specific
            bool operationResult = false;
            #endregion

            p_lstStrayFilesOffset = null;
            // Hands out the list itself, not a copy; returns false with null when no signature was
            // found.
            if (m_lstStrayNTFSFiles != null && m_lstStrayNTFSFiles.Count > 0)
            {
                p_lstStrayFilesOffset = m_lstStrayNTFSFiles;
                operationResult = true;
            }
            return operationResult;
        }

        /// <summary>
        /// Check if NTFS file(s) sign exists in buffer
        /// </summary>
        /// <param name="p_byteDataBuffer"></param>
        /// <param name="p_longOffset"></param>
        /// <returns></returns>
        internal bool ExamineClusterForNTFSFiles(ref byte[] p_byteDataBuffer, long p_longOffset)
        {
            bool o_blnIsStrayFilesFound = false;

            if (p_byteDataBuffer != null && false == (p_byteDataBuffer.Length < 4))
            {
                // Tests each position that has five bytes after it for the five-byte signature and
                // records the absolute offset of each match once: a match at index 512 in a
                // cluster at 2,109,440 records 2,109,952.
                for (int iIndex = 0; iIndex < p_byteDataBuffer.Length; iIndex++)
                {
                    if (iIndex < p_byteDataBuffer.Length - 4)
                        if (p_byteDataBuffer[iIndex] == 0X46 && p_byteDataBuffer[iIndex + 1] == 0X49 && p_byteDataBuffer[iIndex + 2] == 0X4C &&
                            p_byteDataBuffer[iIndex + 3] == 0X45 && p_byteDataBuffer[iIndex + 4] == 0X30)
                        {
                            o_blnIsStrayFilesFound = true;

                            if (null == m_lstStrayNTFSFiles)
                                m_lstStrayNTFSFiles = new List<long>();
                            if (false == m_lstStrayNTFSFiles.Contains(p_longOffset + iIndex))
                                m_lstStrayNTFSFiles.Add(p_longOffset + iIndex);

                        }//FILE0
                }
            }


            return (o_blnIsStrayFilesFound);
        }
        #endregion

        #region Clone Reader
        /// <summary>
        /// Clone Reader
        /// </summary>
        /// <param name="p_objStorageReader"></param>
        /// <param name="p_objPartitionInfo"></param>
        /// <param name="p_objSysStorageReader"></param>
        /// <returns></returns>
        internal bool CloneReader(out TORTEZA.Storage.IStorageReader p_objStorageReader, out PartitionInfo p_objPartitionInfo, out SysReader p_objSysStorageReader)
        {
            bool operationResult = false;
            p_objStorageReader = null;
            p_objPartitionInfo = null;
            p_objSysStorageReader = null;

            try
            {
                // Returns the same three instances by reference, so the caller shares them with
                // this reader.
                p_objStorageReader = _storageReaderInstance;
                p_objPartitionInfo = _currentPartitionInfo;
                p_objSysStorageReader = _sysStorageReaderInstance;
                operationResult = true;
            }
            catch (Exception exception)
            {
                throw;
            }
            return operationResult;
        }

        #endregion

        #region Utilities
        /// <summary>
        /// Initiazes the SysFile or SysFolder object with the values read from given buffer at specific start offset.
        /// </summary>
        /// <param name="buffer">Contains the file entry buffer from where the meta-data needs to be read.</param>
        /// <param name="startIndex">Contains the start offset in the passed buffer.</param>
        /// <param name="currentNode">Contains the refernce out parameter of SysFile or SysFolder object instantiated by this function.</param>
        /// <returns>True if function successfully completes else false.</returns>
        private bool InitializeFileDirectoryEntry(byte[] buffer, Int32 startIndex, long parentNodeNumber,ref object currentNode, bool isDeleted = false)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (buffer != null && buffer.Length != 0 && !(startIndex + 32 > buffer.Length))
            {
                // Each entry set takes a number from _nodeIterator, even one dropped later.
                long nodeNumber = _nodeIterator++;

                // File attributes at offset 4, the three timestamps at 8, 12 and 16, and the 10 ms
                // counts for creation and modification at 20 and 21.
                Int16 fileAttributes = BitConverter.ToInt16(buffer, startIndex + 4);
                uint creationDateTime = BitConverter.ToUInt32(buffer, startIndex + 8);
                uint lastModifiedDateTime = BitConverter.ToUInt32(buffer, startIndex + 12);
                uint lastAccessedDateTime = BitConverter.ToUInt32(buffer, startIndex + 16);
                // Integer division turns the 10 ms count into whole seconds: 150 × 10 / 1000 = 1,
                // and any count below 100 gives 0.
                Int32 milliSeconds = (Int32)(buffer[startIndex + 20] * 10 / 1000);
                Int32 lastmilliSeconds = (Int32)(buffer[startIndex + 21] * 10 / 1000);

                // The directory attribute bit decides between SysFolder and SysFile.
                if ((fileAttributes & (Int16)FILE_ATTRIBUTES.DIRECTORY) == (Int16)FILE_ATTRIBUTES.DIRECTORY)
                {
                    currentNode = new SysFolder();
                    (currentNode as SysFolder).Deleted = isDeleted;
                    (currentNode as SysFolder).FolderID = new FolderID();
                    (currentNode as SysFolder).FolderID.FolderNodeNumber = nodeNumber;
                    (currentNode as SysFolder).FolderID.PartitionID = new PartitionId();
                    (currentNode as SysFolder).FolderID.PartitionID.PartitionIdOrOffset = _currentPartitionInfo.PartitionID.PartitionIdOrOffset;
                    (currentNode as SysFolder).FolderID.PartitionID.ReaderId = _currentPartitionInfo.PartitionID.ReaderId;
                    (currentNode as SysFolder).ParentFolderID = parentNodeNumber;
                    // Timestamps use the packed FAT layout: bits 25–31 years since 1980, 21–24
                    // month, 16–20 day, 11–15 hour, 5–10 minute, 0–4 two-second count. Example:
                    // 0x4ACF53CC gives 2017-06-15 10:30:24. A field such as month 0 makes DateTime
                    // throw.
                    try
                    {
                        (currentNode as SysFolder).Created = new DateTime((int)((creationDateTime & 0xFE000000) >> 25) + 1980,
                                                                         ((int)(creationDateTime & 0x01E00000) >> 21),
                                                                         ((int)(creationDateTime & 0x001F0000) >> 16),
                                                                         ((int)(creationDateTime & 0x0000F800) >> 11),
                                                                         ((int)(creationDateTime & 0x000007E0) >> 5),
                                                                         ((int)(creationDateTime & 0x0000001F) * 2) + milliSeconds);

                        (currentNode as SysFolder).Modified = new DateTime((int)((lastModifiedDateTime & 0xFE000000) >> 25) + 1980,
                                                                         ((int)(lastModifiedDateTime & 0x01E00000) >> 21),
                                                                         ((int)(lastModifiedDateTime & 0x001F0000) >> 16),
                                                                         ((int)(lastModifiedDateTime & 0x0000F800) >> 11),
                                                                         ((int)(lastModifiedDateTime & 0x000007E0) >> 5),
                                                                         ((int)(lastModifiedDateTime & 0x0000001F) * 2) + lastmilliSeconds);

                        (currentNode as SysFolder).LastAccess = new DateTime((int)((lastAccessedDateTime & 0xFE000000) >> 25) + 1980,
                                                                        ((int)(lastAccessedDateTime & 0x01E00000) >> 21),
                                                                        ((int)(lastAccessedDateTime & 0x001F0000) >> 16),
                                                                        ((int)(lastAccessedDateTime & 0x0000F800) >> 11),
                                                                        ((int)(lastAccessedDateTime & 0x000007E0) >> 5),
                                                                        ((int)(lastAccessedDateTime & 0x0000001F) * 2));
                    }
                    catch (Exception ex)    //If there are any exceptions, Write to CSV 
                    {
                        //---------------
                        if (ConfigurationSettings.IsErrorReportsGenerated)
                        {
                            bool boolFolderEntry = true;
                            if (boolFolderEntry)
                            {
                                // The failed-items report gets the half-built folder and the error
                                // message before the exception is rethrown.
                                _csvWriter[0].AddRow((currentNode as SysFolder), ex.Message);
                            }
                        }

                        // Rethrown to ReadAllEntries, which drops the set for deleted entries and
                        // otherwise lets the exception leave the scan.
                        throw;
                    //---------------
                    }


                }
                else
                {
                    // File branch: same numbering and timestamps, with the parent number stored
                    // inside a new FolderID.
                    currentNode = new SysFile();
                    (currentNode as SysFile).Deleted = isDeleted;
                    (currentNode as SysFile).FileID = new FileID();
                    (currentNode as SysFile).FileID.FileNodeNumber = nodeNumber;
                    (currentNode as SysFile).FileID.ParentFolderID = new FolderID();
                    (currentNode as SysFile).FileID.ParentFolderID.PartitionID = _currentPartitionInfo.PartitionID;
                    (currentNode as SysFile).FileID.ParentFolderID.FolderNodeNumber = parentNodeNumber;

                    try
                    {
                        (currentNode as SysFile).Created = new DateTime((int)((creationDateTime & 0xFE000000) >> 25) + 1980,
                                                             ((int)(creationDateTime & 0x01E00000) >> 21),
                                                             ((int)(creationDateTime & 0x001F0000) >> 16),
                                                             ((int)(creationDateTime & 0x0000F800) >> 11),
                                                             ((int)(creationDateTime & 0x000007E0) >> 5),
                                                             ((int)(creationDateTime & 0x0000001F) * 2) + milliSeconds);

                        (currentNode as SysFile).Modified = new DateTime((int)((lastModifiedDateTime & 0xFE000000) >> 25) + 1980,
                                                                         ((int)(lastModifiedDateTime & 0x01E00000) >> 21),
                                                                         ((int)(lastModifiedDateTime & 0x001F0000) >> 16),
                                                                         ((int)(lastModifiedDateTime & 0x0000F800) >> 11),
                                                                         ((int)(lastModifiedDateTime & 0x000007E0) >> 5),
                                                                         ((int)(lastModifiedDateTime & 0x0000001F) * 2) + lastmilliSeconds);

                        (currentNode as SysFile).LastAccess = new DateTime((int)((lastAccessedDateTime & 0xFE000000) >> 25) + 1980,
                                                                        ((int)(lastAccessedDateTime & 0x01E00000) >> 21),
                                                                        ((int)(lastAccessedDateTime & 0x001F0000) >> 16),
                                                                        ((int)(lastAccessedDateTime & 0x0000F800) >> 11),
                                                                        ((int)(lastAccessedDateTime & 0x000007E0) >> 5),
                                                                        ((int)(lastAccessedDateTime & 0x0000001F) * 2));

                    }
                    catch (Exception ex)    //If there are any exceptions, Write to CSV 
                    {
                        //---------------
                        if (ConfigurationSettings.IsErrorReportsGenerated)
                        {
                            bool boolFileEntry = true;
                            if (boolFileEntry)
                            {
                                _csvWriter[0].AddRow((currentNode as SysFile), ex.Message);
                            }
                        }
                        //---------------
                        throw;
                    }
                }
            }
            // The result stays false even on success; callers read currentNode instead.
            return operationResult;
        }

        /// <summary>
        /// Initializes the stream extension directory.
        /// </summary>
        /// <param name="buffer">Contains the stream extension directory data buffer.</param>
        /// <param name="startIndex">Contains the start index from where buffer needs to be read.</param>
        /// <param name="nameLength">Contains the out parameter containing the number of characters in a file name</param>
        /// <param name="clusterAddressOfFirstDataBlock">Contains the cluster address of first data block (first cluster of data).</param>
        /// <param name="dataLength">Contains the size of contents of cluster chain starting at ClusterAddressOfFirstDataBlock.</param>
        /// <returns></returns>
        private bool InitializeStreamExtensionDirectory(byte[] buffer, Int32 startIndex, out byte nameLength, out uint clusterAddressOfFirstDataBlock, out long dataLength, bool isDeleted = false)
        {
            #region "Variable(s) declaration"

            bool operationResult = false;
            nameLength = 0;
            clusterAddressOfFirstDataBlock = 0;
            dataLength = -1;

            #endregion

            if (buffer != null && buffer.Length != 0 && !(startIndex + 32 > buffer.Length))
            {
                // Name length in characters at offset 3, first cluster at 20 and data length at
                // 24; the isDeleted argument does not change what is read.
                nameLength = buffer[startIndex + 3];
                clusterAddressOfFirstDataBlock = BitConverter.ToUInt32(buffer, startIndex + 20);
                dataLength = BitConverter.ToInt64(buffer, startIndex + 24);

                operationResult = true;
            }
            return operationResult;
        }

        /// <summary>
        /// Retreives the volume label from passed buffer.
        /// </summary>
        /// <param name="buffer">Contains the root directory file entry buffer from where partition label needs to be searched.</param>
        /// <param name="volumeLabel">Contains the volume label.</param>
        /// <returns>True if function succussfully retrieves volume label.</returns>
        private bool GetVolumeLabel(byte[] buffer, out string volumeLabel)
        {
            #region Function specific declaration(s)

            bool operationResult = false;
            volumeLabel = null;

            #endregion

            if (buffer != null && buffer.Length != 0)
            {
                Int32 startIndex = 0;

                while (startIndex < buffer.Length)
                {
                    if (_isStopScan)
                        break;

                    // stop searching if found 0x00/no value starting char
                    if (buffer[startIndex] == 0x00)
                    {
                        // A type byte of 0x00 marks the end of the directory's entries, so the
                        // search stops there.
                        break;
                    }

                    // Only the first cluster passed in is searched, 32 bytes per entry.
                    if (buffer[startIndex] == (byte)ENTRY_TYPE_CODE.VOLUME_LABEL)
                    {
                        // The label entry holds its length in characters at offset 1 and UTF-16
                        // text from offset 2: a length of 5 reads 10 bytes.
                        Int32 volumeLabelSize = buffer[startIndex + 1] * 2;
                        volumeLabel = Encoding.Unicode.GetString(buffer, startIndex + 2, volumeLabelSize);
                        operationResult = true;
                        break;
                    }

                    startIndex = startIndex + 32;
                }
            }

            return operationResult;
        }
        /// <summary>
        /// Gets the FAT table buffer.
        /// </summary>
        /// <returns></returns>
        private byte[] GetFileAllocationTable()
        {
            #region Function specific declaration(s)

            bool operationResult = true;
            byte[] buffer = null;

            #endregion

            if (_fileAllocationTable != null)
                buffer = _fileAllocationTable;
            else
            {
                // The FAT starts FATOffset sectors into the partition and is FATLength sectors
                // long: FATOffset 128 and FATLength 64 with 512-byte sectors read 32,768 bytes at
                // partition offset + 65,536.
                long fatDiskOffset = _currentPartitionInfo.Offset + (Int64)_volumeBootRecord.Value.FATOffset * _currentPartitionInfo.BytesPerSectors;
                long fatSize = (Int64)_volumeBootRecord.Value.FATLength * _currentPartitionInfo.BytesPerSectors;
                // A FAT of zero length or larger than Int32.MaxValue bytes is not read and null is
                // returned; a later call tries again.
                if (fatSize > 0 && fatSize <= Int32.MaxValue)
                {
                    operationResult = _storageReaderInstance.GetDataBufferFromDiskOffset(fatDiskOffset, out _fileAllocationTable, (Int32)fatSize);
                    if (operationResult) buffer = _fileAllocationTable;
                }
            }

            return buffer;
        }

        /// <summary>
        /// Creates a csv reports.
        /// </summary>
        /// <returns></returns>
        private bool CreateCSVReports()
        {
            #region Function specific declaration(s)

            bool operationResult = false;

            #endregion

            if (ConfigurationSettings.IsErrorReportsGenerated)
            {
                // Report names are FAT16Reader's report folder, a date string, the partition label
                // and the report kind, such as Scan Report(Failed Items).csv.
                _csvWriter[0] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - Scan Report(Failed Items).csv");
                _count++;                
                operationResult = true;
            }

            if (ConfigurationSettings.IsCSVReportGeneratedForexFAT)
            {
                // the found, duplicate and pending files and folders, at the indexes the found events write
                string[] reportNames = { "Files", "Folders", "Duplicate Files", "Duplicate Folders", "Pending Files", "Pending Folders" };
                // Writer i + 1 gets reportNames[i], from Files at slot 1 to Pending Folders at
                // slot 6, the slots the found methods write.
                for (int i = 0; i < reportNames.Length; i++)
                    _csvWriter[i + 1] = new CSVWriter(FAT16Reader.AllCSVReportDirectoryPath + ConfigurationSettings.GetDateTimeForReports() + " " + CurrentPartitionInfo.PartitionLabel + " - Scan Report(" + reportNames[i] + ").csv");
                operationResult = true;
            }

            return operationResult;
        }
        #endregion

        #region ExFAT specific

        /// <summary>
        /// Reads Boot Sector for ExFat Volume
        /// </summary>
        /// <param name="buffer"></param>
        /// <param name="volumeBootRecord"></param>
        /// <returns></returns>
        private bool ReadBootSector(ref byte[] buffer, out VolumeBootRecord? volumeBootRecord)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            volumeBootRecord = null;
            #endregion

            // Parses only when the storage reader finds the boot signature; fields are read
            // little-endian, the cursor moving through offsets 0, 3, 11, 64, 72 and onward up to
            // 112.
            if (_storageReaderInstance.IsBootSignatureFound(ref buffer))
            {
                int index = 0;
                VolumeBootRecord vbr = new VolumeBootRecord();

                vbr.JumpBoot = BitConverter.ToUInt32(buffer, index);
                // JumpBoot reads four bytes but the cursor moves three, to where FileSystemName
                // starts.
                index = index + 3;

                vbr.FileSystemName = BitConverter.ToUInt64(buffer, index);
                index = index + 8;

                // Skips the 53 reserved bytes, landing at offset 64.
                index = index + 53; // must be zero

                vbr.PartitionOffset = BitConverter.ToUInt64(buffer, index);
                index = index + 8;

                vbr.VolumeLength = BitConverter.ToUInt64(buffer, index);
                index = index + 8;

                vbr.FATOffset = BitConverter.ToUInt32(buffer, index);
                index = index + 4;

                vbr.FATLength = BitConverter.ToUInt32(buffer, index);
                index = index + 4;

                vbr.ClusterHeapOffset = BitConverter.ToUInt32(buffer, index);
                index = index + 4;

                vbr.ClusterCount = BitConverter.ToUInt32(buffer, index);
                index = index + 4;

                vbr.RootDirectoryFirstCluster = BitConverter.ToUInt32(buffer, index);
                index = index + 4;

                // The serial sits at offset 100, the same bytes GetPartitionInformation formats as
                // the reader id.
                vbr.VolumeSerialNumber = BitConverter.ToUInt32(buffer, index);
                index = index + 4;

                vbr.FileSystemRevision = BitConverter.ToUInt16(buffer, index);
                index = index + 2;

                vbr.VolumeFlags = BitConverter.ToUInt16(buffer, index);
                index = index + 2;

                vbr.BytesPerSector = buffer[index];
                index++;

                vbr.SectorsPerCluster = buffer[index];
                index++;

                vbr.NumberOfFATS = buffer[index];
                index++;

                vbr.DriveSelect = buffer[index];
                index++;

                vbr.PercentageInUse = buffer[index];
                index++;

                // BytesPerSectorShift ranges from 9 to 12 and a cluster holds at most 32 MB (shift sum up to 25)
                if (vbr.BytesPerSector < 9 || vbr.BytesPerSector > 12 || (vbr.BytesPerSector + vbr.SectorsPerCluster) > 25)
                    return operationResult;

                // Reached only with accepted shifts, so a rejected boot sector leaves
                // volumeBootRecord null and returns false.
                volumeBootRecord = vbr;
                operationResult = true;
            }

            return operationResult;
        }

        /// <summary>
        /// Converts bytes per sector from exponent to 2^exponent
        /// </summary>
        /// <param name="volumeBootRecord"></param>
        /// <param name="bytesPerSector"></param>
        /// <returns></returns>
        private bool GetBytesPerSectorFrom(VolumeBootRecord volumeBootRecord, out long bytesPerSector)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            bytesPerSector = -1;
            #endregion

            try
            {
                // BytesPerSector stores BytesPerSectorShift
                bytesPerSector = (long)Math.Pow(2, volumeBootRecord.BytesPerSector);
                operationResult = true;
            }
            catch (Exception ex)
            {
                operationResult = false;
            }
            return operationResult;
        }

        /// <summary>
        /// Converts sectors per cluster from exponent to 2^exponent
        /// </summary>
        /// <param name="volumeBootRecord"></param>
        /// <param name="sectorPerCluster"></param>
        /// <returns></returns>
        private bool GetSectorPerClusterFrom(VolumeBootRecord volumeBootRecord, out long sectorPerCluster)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            sectorPerCluster = -1;
            #endregion

            try
            {
                // SectorsPerCluster stores SectorsPerClusterShift
                sectorPerCluster = (long)Math.Pow(2, volumeBootRecord.SectorsPerCluster);
                operationResult = true;
            }
            catch (Exception ex)
            {
                operationResult = false;
            }
            return operationResult;
        }

        /// <summary>
        /// Calculates the cluster heap offset
        /// </summary>
        /// <param name="volumeBootRecord"></param>
        /// <param name="dataRegionStartOffset"></param>
        /// <returns></returns>
        private bool GetClusterHeapOffsetInBytes(VolumeBootRecord? volumeBootRecord, out long dataRegionStartOffset)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            dataRegionStartOffset = -1;
            #endregion

            if (volumeBootRecord.HasValue)
            {
                // Byte offset of the cluster heap from the partition start, not the disk start;
                // callers add the partition offset. 2048 sectors × 512 gives 1,048,576.
                dataRegionStartOffset = (long)(volumeBootRecord.Value.ClusterHeapOffset) * CurrentPartitionInfo.BytesPerSectors;
                operationResult = true;
            }
            return operationResult;
        }
        /// <summary>
        /// Gets the disk offset for a file or folder.
        /// </summary>
        /// <param name="volumeBootRecord"></param>
        /// <param name="startClusterNumber"></param>
        /// <param name="diskOffset"></param>
        /// <returns></returns>
        private bool GetDiskOffsetFrom(VolumeBootRecord? volumeBootRecord, uint startClusterNumber, out long diskOffset)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            diskOffset = -1;
            #endregion

            if (volumeBootRecord.HasValue)
            {
                operationResult = GetClusterHeapOffsetInBytes(volumeBootRecord, out diskOffset);
                // Cluster 2 is the first in the heap: cluster 10 with 4096-byte clusters lies
                // 32,768 bytes past the heap start.
                if (operationResult)
                    diskOffset = diskOffset + (_currentPartitionInfo.Offset + ((startClusterNumber - 2u) * _currentPartitionInfo.BytesPerCluster));
            }
            return operationResult;
        }

        /// <summary>
        /// Gets the next cluster number in the chain using the FAT entry value of current cluster
        /// </summary>
        /// <param name="startClusterNumber">Contains the start cluster offset</param>
        /// <param name="nextClusterNumber">Contains the next cluster number.</param>
        /// <returns></returns>
        private bool ReadNextClusterFromFAT(uint startClusterNumber, out uint nextClusterNumber)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            nextClusterNumber = UInt32.MaxValue;
            #endregion

            // read fat
            byte[] fileAllocationBuffer = GetFileAllocationTable();
            if (fileAllocationBuffer != null && fileAllocationBuffer.Length != 0)
            {
                // Each FAT entry is four bytes, so cluster 5's entry is bytes 20 to 23; an entry
                // past the table's end returns false and leaves UInt32.MaxValue.
                long offset = (long)startClusterNumber * 4;
                if (!(fileAllocationBuffer.Length < offset + 4))
                {
                    nextClusterNumber = BitConverter.ToUInt32(fileAllocationBuffer, (Int32)offset);
                    operationResult = true;
                }
            }
            return operationResult;
        }

        /// <summary>
        /// Calculates the file data runs from the start cluster of the file, through the FAT where the FAT links the cluster on, else to the next cluster (a contiguous file).
        /// </summary>
        /// <param name="currentFile">Contains the file whose ReaderStream holds the start cluster.</param>
        /// <param name="dataRuns">Contains the data list containing offset relative to volume of file chain cluster.</param>
        /// <returns>True if function successfully completed else false.</returns>
        private bool ConvertexFATFileClustersChainToDataRuns(SysFile currentFile, out List<DataRunAttribute> dataRuns)
        {
            #region Function specific declaration(s)
            bool operationResult = true;
            dataRuns = null;
            #endregion

            long size = 0;
            // ReaderStream holds the first cluster taken from the stream extension.
            uint cluster = (uint)currentFile.ReaderStream;
            // Adds one run per cluster until the runs cover the file size; a zero-length file gets
            // no runs and dataRuns stays null.
            while (size < currentFile.ActualSize)
            {
                if (_isStopScan)
                    break;

                // the last cluster of the cluster heap is ClusterCount + 1
                if (_volumeBootRecord.HasValue && (long)cluster > (long)_volumeBootRecord.Value.ClusterCount + 1)
                    break;

                // Each run's offset is the absolute disk offset of its cluster, from
                // GetDiskOffsetFrom.
                long tempOffset = -1;
                GetDiskOffsetFrom(_volumeBootRecord, cluster, out tempOffset);

                size += _currentPartitionInfo.BytesPerCluster;
                DataRunAttribute run = new DataRunAttribute();
                run.VCNOffset = tempOffset;
                run.ClusterLength = _currentPartitionInfo.BytesPerCluster;

                // Example: 10,000 bytes with 4096-byte clusters gives runs of 4096 and 4096, then
                // 12,288 − 10,000 = 2,288 bytes less, so 1,808.
                if (size > currentFile.ActualSize)
                {
                    long diff = size - currentFile.ActualSize;
                    if (diff > 0)
                    {
                        run.ClusterLength = run.ClusterLength - diff;
                    }
                }

                if (dataRuns == null)
                    dataRuns = new List<DataRunAttribute>();

                dataRuns.Add(run);
                // Follows the FAT when it names a next cluster, else takes the next cluster on
                // disk; a FAT entry of 0, as a contiguous file may have, counts as a chain end and
                // so gives cluster + 1.
                cluster = ReadNextClusterFromFAT(cluster, out uint nextCluster) && !IsClusterChainEnd(nextCluster) ? nextCluster : cluster + 1;
                if (!operationResult)
                {
                    break;
                }
            }
            return operationResult;
        }

        /// <summary>
        /// Checks if cluster chain of a file has ended.
        /// </summary>
        /// <param name="nextClusterNumber">Contains the value read from FAT table.</param>
        /// <returns>True if cluster chain is over else false.</returns>
        private bool IsClusterChainEnd(uint nextClusterNumber)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            // 0, 1 and 0x0FFFFFFF match directly, and the default branch adds every value above
            // 0xFFFFFFEF; so 0xFFFFFFFF ends a chain while 7 does not.
            switch (nextClusterNumber)
            {
                case EndOfClusterChain1:
                case EndOfClusterChain2:
                case EndOfClusterChain4:
                    operationResult = true;
                    break;

                default:
                    if (nextClusterNumber > EndOfClusterChain3 || nextClusterNumber == 0)
                        operationResult = true;
                    break;

            }
            return operationResult;
        }

        /// <summary>
        /// Checks if the cluster contains directories.
        /// </summary>
        /// <param name="buffer">Contains the cluster data buffer.</param>
        /// <returns>True if cluster is of directory, false if not. </returns>
        private bool IsDirectoryClusterFound(ref byte[] buffer)
        {
            #region Function specific declaration(s)
            bool operationResult = false;
            #endregion

            if (buffer != null && !(buffer.Length < 32))
            {
                int startIndex = 0;
                // Tests the types at offsets 0, 32 and 64 only, so a cluster counts only when an
                // entry set starts at its very first slot.
                if ((buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_DIRECTORY_ENTRY || buffer[startIndex] == (byte)ENTRY_TYPE_CODE.FILE_DIRECTORY_ENTRY_DELETED) && (buffer[startIndex + 32] == (byte)ENTRY_TYPE_CODE.STREAM_EXTENSION_DIRECTORY || buffer[startIndex + 32] == (byte)ENTRY_TYPE_CODE.STREAM_EXTENSION_DIRECTORY_DELETED) && (buffer[startIndex + 64] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY || buffer[startIndex + 64] == (byte)ENTRY_TYPE_CODE.FILE_NAME_DIRECTORY_DELETED))
                    operationResult = true;
            }

            return operationResult;
        }
        #endregion

        #region GetFolderObjects for Recovery

        public object[] GetFolderObjects(FolderID p_objFolderID)
        {
            // The stop flag is cleared before and after, so a StopScan during this call ends the
            // loop without carrying into later calls.
            _isStopScan = false;

            Object[] objObject = null;

            if (_isStopScan)
                return objObject;

            if (_allFolders != null && _allFolders.Count > 0)
            {
                // The bucket holds the folder itself and its files; each file is passed to the
                // storage reader's file event, then the whole bucket, folder included, is
                // returned.
                Dictionary<long, Object> objDeletedFile = _allFolders[p_objFolderID.FolderNodeNumber];
                foreach (object sysItem in objDeletedFile.Values)
                {
                    if (_isStopScan)
                        break;

                    if (sysItem is SysFile)
                        _storageReaderInstance.FileSystemReader_eFileFoundEvent(sysItem as SysFile);
                }

                if (objDeletedFile != null && objDeletedFile.Values != null && objDeletedFile.Values.Count > 0)
                    objObject = objDeletedFile.Values.ToArray();
            }

            _isStopScan = false;

            return objObject;
        }


        #endregion        

        #region EXTRACTION PART

        /// <summary>
        /// Resets the instantiated dictionary items.
        /// </summary>
        private void Reset()
        {
            // Clears the scan dictionaries and lists and restarts numbering at 1; the FAT cache,
            // processed disk offsets, stray NTFS offsets, run offsets, visited clusters and the
            // Raw Files flag are left as they are.
            if (_allFiles != null && _allFiles.Count > 0)
                _allFiles.Clear();

            if (_allFolders != null && _allFolders.Count > 0)
                _allFolders.Clear();

            if (_allPendingFiles != null && _allPendingFiles.Count > 0)
                _allPendingFiles.Clear();

            if (_allPendingFolders != null && _allPendingFolders.Count > 0)
                _allPendingFolders.Clear();

            if (_allDuplicateFiles != null && _allDuplicateFiles.Count > 0)
                _allDuplicateFiles.Clear();

            if (_allDuplicateFolders != null && _allDuplicateFolders.Count > 0)
                _allDuplicateFolders.Clear();

            if (_allPendingFolderClusters != null && _allPendingFolderClusters.Count > 0)
                _allPendingFolderClusters.Clear();

            if (_allProcessedFolderNumbers != null && _allProcessedFolderNumbers.Count > 0)
                _allProcessedFolderNumbers.Clear();

            if (_allProcessedFolderNodeNumbers != null && _allProcessedFolderNodeNumbers.Count > 0)
                _allProcessedFolderNodeNumbers.Clear();

            if (RegisteredPath != null && RegisteredPath.Count > 0)
                RegisteredPath.Clear();

            _count = 1;
            _nodeIterator = 1;
        }

        /// <summary>
        /// Stops current scan.
        /// </summary>
        public void StopScan()
        {
            // Only sets the flag; running loops see it at their next check and the scan methods
            // return with what they have built so far.
            _isStopScan = true;
        }
        #endregion
    }
}
