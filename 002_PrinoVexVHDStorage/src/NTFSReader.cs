/*
 * Lists the files and folders of an NTFS partition by reading its MFT. GetPartitionInformation
 * takes the sector, cluster and MFT record sizes, the MFT start and the volume label from the boot
 * sector. For a stray FILE record with no boot sector, ProcessStrayFiles and then
 * CheckForMFTOffset derive the MFT start instead. ScanMFT reads record 0's run list and walks
 * every record in blocks, applying the update sequence fixups. It keeps folders pending until all
 * records are read, then raises them parent first, and raises files last. The results sit in
 * _allFolders, which GetFile, Remove and GetFolderObjects query after a scan.
 */
using System;
using System.Collections.Generic;

using TORTEZA.FileSystemItems;
using System.Linq;
using System.Text;
using PrinoVex.IO;
using TORTEZA.FileSystemReader;
using TORTEZA.Storage;
using log4net;
using System.Runtime.CompilerServices;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Reads an NTFS partition from its MFT. Folders and files take their MFT record number as node number.
    /// </summary>
    public class NTFSReader : IFileSystemReader
    {

        private IStorageReader _storageReaderInstance;
        private PartitionInfo _currentPartitionInfo;
        private SysReader _sysStorageReaderInstance;

        /// <summary>
        /// Absolute disk offset of MFT record 0; -1 until GetPartitionInformation or
        /// CheckForMFTOffset sets it.
        /// </summary>
        private Int64 _mftStartOffset = -1;
        /// <summary>
        /// Size of one FILE record in bytes; stays 1024 when no boot sector has been read, as on
        /// the StartScan path.
        /// </summary>
        private Int32 _mftRecordSize = DefaultMFTRecordSize;
        /// <summary>
        /// Disk offset of the record last read by ProcessStrayFiles, from which CheckForMFTOffset
        /// counts back to record 0.
        /// </summary>
        private Int64 _strayRecordOffset = -1;

        /// <summary>
        /// Per folder node number, its items keyed by node number; each inner dictionary also holds
        /// the folder itself under its own number, which is how GetParentFolder fetches a folder.
        /// </summary>
        private Dictionary<Int64, Dictionary<Int64, Object>> _allFolders;
        /// <summary>
        /// Folders read from the MFT but not yet added, by record number; RaiseFolder takes each
        /// out before resolving its parent.
        /// </summary>
        private Dictionary<Int64, SysFolder> _allPendingFolders;
        /// <summary>
        /// Node numbers of folders whose parent chain ends at a record below 12 other than the
        /// root; items under them are dropped.
        /// </summary>
        private HashSet<Int64> _allMetadataFolders;

        public const Int64 RootFolderNodeNumberInNTFS = 5;
        /// <summary>
        /// Not an MFT record number: the orphan folder has no record, and -1 can't clash with one.
        /// </summary>
        public const Int64 OrphanFolderNodeNumber = -1;
        private const Int64 FirstUserRecordNumber = 12;     //Records 0-11 are the NTFS metadata files
        private const Int32 DefaultMFTRecordSize = 1024;
        private const Int32 UpdateSequenceStride = 512;
        /// <summary>
        /// With 1024-byte records one read covers 256 KB of the MFT.
        /// </summary>
        private const Int32 RecordsPerRead = 256;

        private const UInt32 StandardInformationType = 0x10;
        private const UInt32 FileNameType = 0x30;
        private const UInt32 VolumeNameType = 0x60;
        private const UInt32 DataType = 0x80;
        private const UInt32 EndOfAttributes = 0xFFFFFFFF;
        /// <summary>
        /// Flags at 0x16 of the record header: bit 0 set while the record is in use, bit 1 for a
        /// directory.
        /// </summary>
        private const Byte InUseFlag = 0x01;
        private const Byte DirectoryFlag = 0x02;
        /// <summary>
        /// Namespace byte of a $FILE_NAME value: 2 is a DOS 8.3 name only, 3 a name valid in both
        /// Win32 and DOS.
        /// </summary>
        private const Byte DOSNameSpace = 2;
        private const Byte Win32AndDOSNameSpace = 3;

        /// <summary>
        /// Set by StopScan and polled by the scan loops; volatile so a write made on another thread
        /// is seen.
        /// </summary>
        private volatile bool _isStopScan = false;

        private static readonly ILog LoggerInstance = LogManager.GetLogger(typeof(NTFSReader));

        public Int64 PartitionOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.Offset; }
        }
        /// <summary>
        /// Volume serial number as 16 hex digits once GetPartitionInformation has run; it goes into
        /// every FolderID made here.
        /// </summary>
        public String ReaderID
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _currentPartitionInfo.PartitionID.ReaderId; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { _currentPartitionInfo.PartitionID.ReaderId = value; }
        }

        public Int64 MFTStartOffset
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return _mftStartOffset; }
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
        /// Reads nothing from disk; run GetPartitionInformation before NormalScan or FormattedScan
        /// so the MFT start and record size are known.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public NTFSReader(IStorageReader storageReaderInstance, PartitionInfo currentPartitionInfo, SysReader sysStorageReaderInstance)
        {
            _storageReaderInstance = storageReaderInstance;
            _currentPartitionInfo = currentPartitionInfo;
            _sysStorageReaderInstance = sysStorageReaderInstance;
        }

        /// <summary>
        /// Fails only when the boot sector is missing or shorter than 512 bytes; an unreadable
        /// $Volume record just leaves the label empty. The info is stored either way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean GetPartitionInformation(ref PartitionInfo currentPartitionInfo)
        {
            Byte[] bootSector = currentPartitionInfo.BootSector;
            Boolean isPartitionInfoFound = bootSector != null && bootSector.Length >= 512;
            if (isPartitionInfoFound)
            {
                // Set Reader ID: the volume serial number
                currentPartitionInfo.PartitionID.ReaderId = BitConverter.ToUInt64(bootSector, 0x48).ToString("X16");
                // Bytes per sector, a UInt16 at 0x0B, e.g. 512.
                currentPartitionInfo.BytesPerSectors = (Int64)BitConverter.ToUInt16(bootSector, 0x0B);
                // A sectors per cluster byte above 0x80 is a negative power of two
                currentPartitionInfo.SectorsPerCluster = bootSector[0x0D] > 0x80 ? 1L << (256 - bootSector[0x0D]) : (Int64)bootSector[0x0D];
                // E.g. 512 bytes times 8 sectors gives 4096-byte clusters.
                currentPartitionInfo.BytesPerCluster = currentPartitionInfo.BytesPerSectors * currentPartitionInfo.SectorsPerCluster;
                // A negative clusters per MFT record value gives the record size as a power of two
                SByte clustersPerMFTRecord = (SByte)bootSector[0x40];
                // E.g. 0xF6 reads as -10 and gives 1 << 10 = 1024 bytes; a positive 1 with
                // 4096-byte clusters gives 4096.
                _mftRecordSize = clustersPerMFTRecord < 0 ? 1 << -clustersPerMFTRecord : clustersPerMFTRecord * (Int32)currentPartitionInfo.BytesPerCluster;
                // 0x30 holds the MFT's first cluster relative to the partition, e.g. cluster
                // 786432 at 4096 bytes is 3221225472 bytes past the partition offset.
                _mftStartOffset = currentPartitionInfo.Offset + BitConverter.ToInt64(bootSector, 0x30) * currentPartitionInfo.BytesPerCluster;

                // Get Partition Label from $Volume (record 3, in the first extent of the MFT)
                currentPartitionInfo.PartitionLabel = String.Empty;
                Byte[] record;
                // ReadRecord also checks the FILE signature and applies the fixups, so a damaged
                // record 3 leaves the label empty.
                if (ReadRecord(_mftStartOffset + 3 * _mftRecordSize, out record))
                {
                    foreach (Int32 attribute in GetAttributes(record, VolumeNameType))
                    {
                        // $VOLUME_NAME is resident: its UTF-16 value starts at the value offset,
                        // and its byte length is the UInt32 at 0x10 of the header. If there are
                        // several, the last one wins.
                        currentPartitionInfo.PartitionLabel = Encoding.Unicode.GetString(record, GetValueOffset(record, attribute), BitConverter.ToInt32(record, attribute + 0x10));
                    }
                }
            }
            _currentPartitionInfo = currentPartitionInfo;

            return isPartitionInfoFound;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SysFile GetFile(FileID fileID)
        {
            Object item = null;
            Dictionary<Int64, Object> folderItems;
            // Finds the item in its parent folder's dictionary; null when no scan has run, the
            // parent is unknown, or the item is the folder itself.
            if (_allFolders != null && _allFolders.TryGetValue(fileID.ParentFolderID.FolderNodeNumber, out folderItems)) folderItems.TryGetValue(fileID.FileNodeNumber, out item);
            return item as SysFile;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean Remove(FileID fileID)
        {
            // Removes files only; the short-circuit makes sure the parent's dictionary exists
            // before it is indexed.
            return GetFile(fileID) != null && _allFolders[fileID.ParentFolderID.FolderNodeNumber].Remove(fileID.FileNodeNumber);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean NormalScan(FSReaderScanParams p_objScanParams)
        {
            // In-use records only; FormattedScan also takes records whose in-use flag is clear.
            return ScanMFT(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean FormattedScan(FSReaderScanParams p_objScanParams)
        {
            return ScanMFT(true);
        }

        #region stray MFT records

        /// <summary>
        /// Reads the FILE record at a disk offset as a SysFile or SysFolder, its node number being the record's own number.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean ProcessStrayFiles(Int64 diskOffset, out Object fileOrFolder)
        {
            Byte[] record;
            fileOrFolder = null;
            _strayRecordOffset = diskOffset;
            // The record's own number is the UInt32 at 0x2C of its header. _strayRecordOffset is
            // set even when the read fails.
            if (ReadRecord(diskOffset, out record)) fileOrFolder = GetRecordItem(record, diskOffset, BitConverter.ToUInt32(record, 0x2C));

            return fileOrFolder != null;
        }

        /// <summary>
        /// Whether the record last read by ProcessStrayFiles has record 0 of its MFT where its record number places it; that becomes the MFT start.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean CheckForMFTOffset(Object fileOrFolder)
        {
            Byte[] record;
            // The node number of a file or folder from GetRecordItem is its record number.
            Int64 recordNumber = fileOrFolder is SysFile ? (fileOrFolder as SysFile).FileID.FileNodeNumber : (fileOrFolder as SysFolder).FolderID.FolderNodeNumber;
            // E.g. record 40 found at 0x100A000 with 1024-byte records puts record 0 at 0x100A000
            // - 40 * 1024 = 0x1000000.
            Int64 mftStartOffset = _strayRecordOffset - recordNumber * _mftRecordSize;
            // The candidate must lie inside the partition, read as a FILE record and carry record
            // number 0.
            Boolean isMFTFound = mftStartOffset >= _currentPartitionInfo.Offset && ReadRecord(mftStartOffset, out record) && BitConverter.ToUInt32(record, 0x2C) == 0;
            if (isMFTFound) _mftStartOffset = mftStartOffset;

            return isMFTFound;
        }

        /// <summary>
        /// Scans, as NormalScan does, the MFT that holds the FILE record at a disk offset, with no NTFS boot sector.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Boolean StartScan(Int64 diskOffset)
        {
            Object fileOrFolder;
            // Each step needs the one before: the stray record gives the offset, and that offset
            // gives the MFT start ScanMFT reads.
            return ProcessStrayFiles(diskOffset, out fileOrFolder) && CheckForMFTOffset(fileOrFolder) && ScanMFT(false);
        }

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ScanMFT(Boolean isDeletedIncluded)
        {
            // Each scan starts from empty maps, so items of an earlier scan are gone and stop
            // requests made before the call are cleared.
            _isStopScan = false;
            _allFolders = new Dictionary<Int64, Dictionary<Int64, Object>>();
            _allPendingFolders = new Dictionary<Int64, SysFolder>();
            _allMetadataFolders = new HashSet<Int64>();
            List<SysFile> allFiles = new List<SysFile>();
            List<DataRunAttribute> mftExtents;
            // Fails when record 0 can't be read or has no unnamed non-resident $DATA attribute.
            Boolean isScanned = ReadMFTExtents(out mftExtents);
            if (isScanned)
            {
                // Create Root Folder and Orphan Folder
                SysFolder rootFolder = CreateFolder(RootFolderNodeNumberInNTFS, RootFolderNodeNumberInNTFS, "Partition(NTFS)");
                // E.g. a volume labelled Data gives the path \Data\Partition(NTFS).
                rootFolder.FolderPath = @"\" + _currentPartitionInfo.PartitionLabel + @"\" + rootFolder.Name;
                // The root is added directly, as it has no parent to resolve. Record 5 falls below
                // 12 and is skipped in the loop, so it is never added twice.
                AddFolder(rootFolder);
                // The orphan folder's parent 5 is already in _allFolders, so it is raised at once
                // under the root.
                RaiseFolder(CreateFolder(OrphanFolderNodeNumber, RootFolderNodeNumberInNTFS, "Orphan-Folder"));

                // Read the MFT a block of records at a time; folders wait until all are read, so parents are raised before their children
                Int64 recordNumber = 0;
                // ClusterLength holds bytes here, as GetDataRuns multiplies by cluster size, so
                // e.g. a 262144-byte MFT holds 256 records. Used only for progress.
                Int64 recordCount = mftExtents.Sum(extent => extent.ClusterLength) / _mftRecordSize;
                foreach (DataRunAttribute extent in mftExtents)
                {
                    for (Int64 blockOffset = 0; blockOffset + _mftRecordSize <= extent.ClusterLength && !_isStopScan; blockOffset += RecordsPerRead * _mftRecordSize)
                    {
                        Byte[] block;
                        // The last block of an extent may be shorter than 256 records.
                        Int32 blockSize = (Int32)Math.Min(RecordsPerRead * _mftRecordSize, extent.ClusterLength - blockOffset);
                        _storageReaderInstance.GetDataBufferFromDiskOffset(extent.VCNOffset + blockOffset, out block, blockSize);
                        // recordNumber advances for every slot, skipped or not, so it stays equal
                        // to the MFT record index across all extents.
                        for (Int32 index = 0; index + _mftRecordSize <= blockSize; index += _mftRecordSize, recordNumber++)
                        {
                            // Records 0-11 are skipped. A null or short block skips its records
                            // but still counts them.
                            if (recordNumber < FirstUserRecordNumber || block == null || index + _mftRecordSize > block.Length) continue;
                            // A copy of one record, so the fixups, which index from the record's
                            // start, work on it alone.
                            Byte[] record = new Byte[_mftRecordSize];
                            Array.Copy(block, index, record, 0, _mftRecordSize);
                            if (!ApplyFixups(record) || (!isDeletedIncluded && (record[0x16] & InUseFlag) == 0)) continue;
                            // The disk offset passed is where this record starts, later kept as
                            // the file's ReaderStream.
                            Object item = GetRecordItem(record, extent.VCNOffset + blockOffset + index, recordNumber);
                            if (item is SysFolder) _allPendingFolders.Add(recordNumber, item as SysFolder);
                            else if (item is SysFile) allFiles.Add(item as SysFile);
                        }
                        // Progress runs to 90 at most, e.g. 512 of 1024 records reports 45.
                        if (eUpdatePercent != null) eUpdatePercent((Int32)(recordNumber * 90 / Math.Max(recordCount, 1)));
                    }
                }
                // A snapshot, since RaiseFolder removes entries while this loop runs. A folder
                // already raised as some folder's parent is no longer pending and is skipped.
                foreach (SysFolder folder in _allPendingFolders.Values.ToList())
                {
                    if (_isStopScan) break;
                    if (_allPendingFolders.ContainsKey(folder.FolderID.FolderNodeNumber)) RaiseFolder(folder);
                }
                // Files go after all folders, so each parent is either in _allFolders or resolves
                // to the orphan folder or to null.
                foreach (SysFile file in allFiles)
                {
                    if (_isStopScan) break;
                    RaiseFile(file);
                }
            }

            return isScanned;
        }

        /// <summary>
        /// The MFT's extents from the run list of its own record 0. An MFT that is not where its runs say (its records
        /// were found elsewhere) is read as one extent from where its record 0 was found.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadMFTExtents(out List<DataRunAttribute> mftExtents)
        {
            Byte[] record;
            mftExtents = null;
            if (ReadRecord(_mftStartOffset, out record))
            {
                foreach (Int32 attribute in GetAttributes(record, DataType))
                {
                    // Byte 8 of an attribute header is the non-resident flag and byte 9 the name
                    // length; only the unnamed non-resident $DATA describes the MFT.
                    if (record[attribute + 8] == 0 || record[attribute + 9] != 0) continue;
                    // The real data size in bytes sits at 0x30 of a non-resident header.
                    Int64 mftSize = BitConverter.ToInt64(record, attribute + 0x30);
                    mftExtents = GetDataRuns(record, attribute, mftSize);
                    // If the first run doesn't start where record 0 was read, as when
                    // CheckForMFTOffset found it, the MFT is taken as one extent of mftSize bytes
                    // from there.
                    if (mftExtents == null || mftExtents[0].VCNOffset != _mftStartOffset)
                    {
                        DataRunAttribute mftExtent = new DataRunAttribute();
                        mftExtent.VCNOffset = _mftStartOffset;
                        mftExtent.ClusterLength = mftSize;
                        mftExtents = new List<DataRunAttribute>() { mftExtent };
                    }
                    break;
                }
            }

            return mftExtents != null;
        }

        /// <summary>
        /// A FILE record in use or not as a SysFolder or SysFile; null for a record with no name, an extension record or a damaged one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Object GetRecordItem(Byte[] record, Int64 diskOffset, Int64 recordNumber)
        {
            // Offsets from a damaged record can run past the array; the exception is logged and
            // the record gives null.
            try
            {
                String name = null;
                String shortName = null;
                Int64 parentNodeNumber = 0;
                foreach (Int32 attribute in GetAttributes(record, FileNameType))
                {
                    Int32 value = GetValueOffset(record, attribute);
                    // In a $FILE_NAME value the name length in characters is at 0x40, the
                    // namespace at 0x41 and the UTF-16 name from 0x42.
                    String fileName = Encoding.Unicode.GetString(record, value + 0x42, record[value + 0x40] * 2);
                    if (record[value + 0x41] == DOSNameSpace || record[value + 0x41] == Win32AndDOSNameSpace) shortName = fileName;
                    // The first name not in the DOS namespace gives the name and parent, so a
                    // record with both long and short names shows the long one.
                    if (record[value + 0x41] != DOSNameSpace && name == null)
                    {
                        name = fileName;
                        // The parent reference keeps the record number in its low 48 bits; e.g.
                        // 0x0005000000000005 gives parent 5.
                        parentNodeNumber = (Int64)(BitConverter.ToUInt64(record, value) & 0xFFFFFFFFFFFF);
                    }
                }
                // A nonzero base record reference at 0x20 marks an extension record, which is left
                // out.
                if (name == null || BitConverter.ToUInt64(record, 0x20) != 0) return null;

                // First throws when there is no $STANDARD_INFORMATION, so such a record ends in
                // the catch as null.
                Int32 information = GetValueOffset(record, GetAttributes(record, StandardInformationType).First());
                if ((record[0x16] & DirectoryFlag) != 0)
                {
                    SysFolder folder = CreateFolder(recordNumber, parentNodeNumber, name);
                    folder.ShortName = shortName;
                    folder.Deleted = (record[0x16] & InUseFlag) == 0;
                    // In $STANDARD_INFORMATION the file attributes are at 0x20 and the times at 0
                    // (created), 0x08 (modified) and 0x18 (accessed); the MFT change time at 0x10
                    // is not read.
                    folder.Attributes = BitConverter.ToInt32(record, information + 0x20);
                    folder.Created = GetDateTime(record, information);
                    folder.Modified = GetDateTime(record, information + 0x08);
                    folder.LastAccess = GetDateTime(record, information + 0x18);
                    return folder;
                }

                SysFile file = new SysFile();
                file.FileID = new FileID();
                file.FileID.FileNodeNumber = recordNumber;
                // The parent here is the raw record number; RaiseFile replaces it with the folder
                // the file is finally placed in.
                file.FileID.ParentFolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), parentNodeNumber.ToString());
                file.Name = name;
                file.ShortName = shortName;
                file.Deleted = (record[0x16] & InUseFlag) == 0;
                file.Attributes = BitConverter.ToInt32(record, information + 0x20);
                file.Created = GetDateTime(record, information);
                file.Modified = GetDateTime(record, information + 0x08);
                file.LastAccess = GetDateTime(record, information + 0x18);
                file.ReaderStream = diskOffset;
                foreach (Int32 attribute in GetAttributes(record, DataType))
                {
                    if (record[attribute + 9] != 0) continue;   //a named stream
                    // A file without an unnamed $DATA keeps the defaults of a new SysFile for its
                    // sizes and streams.
                    file.IsDataResident = record[attribute + 8] == 0;
                    if (file.IsDataResident)
                    {
                        // For resident data VMReaderStream holds the value's offset within the
                        // record and the size is the value length.
                        file.ActualSize = file.SizeOnDisk = BitConverter.ToUInt32(record, attribute + 0x10);
                        file.VMReaderStream = (Int64)GetValueOffset(record, attribute);
                    }
                    else
                    {
                        // Allocated size is at 0x28 and real size at 0x30; for non-resident data
                        // VMReaderStream holds the decoded runs.
                        file.SizeOnDisk = BitConverter.ToInt64(record, attribute + 0x28);
                        file.ActualSize = BitConverter.ToInt64(record, attribute + 0x30);
                        file.VMReaderStream = GetDataRuns(record, attribute, file.ActualSize);
                    }
                    break;
                }
                return file;
            }
            catch (Exception ex)
            {
                LoggerInstance.Error(ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Decodes a non-resident attribute's run list into runs of absolute disk offsets and byte lengths, the last cut to the size.
        /// A sparse run holds no data on the disk and is left out; null when no run is left.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<DataRunAttribute> GetDataRuns(Byte[] record, Int32 attribute, Int64 size)
        {
            List<DataRunAttribute> dataRuns = null;
            // The run list starts at the offset given by the UInt16 at 0x20 of the attribute
            // header.
            Int32 index = attribute + BitConverter.ToUInt16(record, attribute + 0x20);
            Int64 clusterNumber = 0;
            while (size > 0 && index < record.Length && record[index] != 0)
            {
                // The low nibble of a run header is the byte count of its length, the high nibble
                // that of its offset; e.g. 0x31 is a 1-byte length and a 3-byte offset.
                Int32 lengthSize = record[index] & 0x0F;
                Int32 offsetSize = record[index] >> 4;
                if (index + 1 + lengthSize + offsetSize > record.Length) break;
                // E.g. a length byte 0x10 gives 16 clusters, 65536 bytes at 4096 per cluster, cut
                // to whatever size is left.
                Int64 runLength = Math.Min(ReadRunValue(record, index + 1, lengthSize, false) * _currentPartitionInfo.BytesPerCluster, size);
                // A run with no offset bytes is sparse; its length still comes off the remaining
                // size.
                if (offsetSize > 0)
                {
                    // Each offset is a signed cluster delta from the previous run; e.g. bytes 00
                    // 00 0C give cluster 786432 for a first run.
                    clusterNumber += ReadRunValue(record, index + 1 + lengthSize, offsetSize, true);
                    DataRunAttribute dataRunAttribute = new DataRunAttribute();
                    // VCNOffset holds an absolute disk offset and ClusterLength a byte count.
                    dataRunAttribute.VCNOffset = _currentPartitionInfo.Offset + clusterNumber * _currentPartitionInfo.BytesPerCluster;
                    dataRunAttribute.ClusterLength = runLength;
                    if (dataRuns == null) dataRuns = new List<DataRunAttribute>();
                    dataRuns.Add(dataRunAttribute);
                }
                size -= runLength;
                index += 1 + lengthSize + offsetSize;
            }

            return dataRuns;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Int64 ReadRunValue(Byte[] record, Int32 index, Int32 size, Boolean isSigned)
        {
            // Little-endian, sign-extended from the top bit of the last byte; e.g. signed F0 FF
            // starts at -1 and ends at -16. A size of 0 gives 0.
            Int64 value = isSigned && size > 0 && (record[index + size - 1] & 0x80) != 0 ? -1 : 0;
            for (Int32 byteIndex = size - 1; byteIndex >= 0; byteIndex--) value = (value << 8) | record[index + byteIndex];
            return value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ReadRecord(Int64 diskOffset, out Byte[] record)
        {
            Boolean isRead = _storageReaderInstance.GetDataBufferFromDiskOffset(diskOffset, out record, _mftRecordSize);
            // True only for a full-size record that has the FILE signature and passes the fixups.
            return isRead && record != null && record.Length == _mftRecordSize && ApplyFixups(record);
        }

        /// <summary>
        /// Checks the FILE signature and puts back the last two bytes of each 512-byte stride from the update sequence array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean ApplyFixups(Byte[] record)
        {
            if (record[0] != 'F' || record[1] != 'I' || record[2] != 'L' || record[3] != 'E') return false;
            Int32 sequenceOffset = BitConverter.ToUInt16(record, 0x04);
            Int32 sequenceCount = BitConverter.ToUInt16(record, 0x06);
            // The sequence array must fit in the record, and the first attribute offset at 0x14
            // must lie inside it.
            if (sequenceCount == 0 || sequenceOffset + sequenceCount * 2 > record.Length || BitConverter.ToUInt16(record, 0x14) >= record.Length) return false;
            // Entry 0 is the check value and entry i holds the real last two bytes of stride i;
            // e.g. a 1024-byte record with count 3 fixes bytes 510-511 and 1022-1023.
            for (Int32 index = 1; index < sequenceCount && index * UpdateSequenceStride <= record.Length; index++)
            {
                Int32 strideEnd = index * UpdateSequenceStride - 2;
                if (record[strideEnd] != record[sequenceOffset] || record[strideEnd + 1] != record[sequenceOffset + 1]) return false;   //a torn write
                record[strideEnd] = record[sequenceOffset + index * 2];
                record[strideEnd + 1] = record[sequenceOffset + index * 2 + 1];
            }

            return true;
        }

        /// <summary>
        /// The offsets in the record of its attributes of one type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable<Int32> GetAttributes(Byte[] record, UInt32 attributeType)
        {
            // Lazily walks the attribute chain from the offset at 0x14. A length below 0x18 or
            // past the end ends the walk, so a damaged chain can't loop or overrun.
            Int32 attribute = BitConverter.ToUInt16(record, 0x14);
            while (attribute + 0x18 <= record.Length && BitConverter.ToUInt32(record, attribute) != EndOfAttributes)
            {
                Int32 length = BitConverter.ToInt32(record, attribute + 4);
                if (length < 0x18 || attribute + length > record.Length) yield break;
                if (BitConverter.ToUInt32(record, attribute) == attributeType) yield return attribute;
                attribute += length;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Int32 GetValueOffset(Byte[] record, Int32 attribute)
        {
            // A resident attribute's value offset is the UInt16 at 0x14 of its header.
            return attribute + BitConverter.ToUInt16(record, attribute + 0x14);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DateTime GetDateTime(Byte[] record, Int32 index)
        {
            DateTime dateTime = DateTime.MinValue;
            try
            {
                // NTFS times are FILETIME values, converted to local time; a value out of range is
                // logged and gives DateTime.MinValue.
                dateTime = DateTime.FromFileTime(BitConverter.ToInt64(record, index));
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LoggerInstance.Error(ex.Message);
            }
            return dateTime;
        }

        #region folders and paths

        [MethodImpl(MethodImplOptions.NoInlining)]
        private SysFolder CreateFolder(Int64 folderNodeNumber, Int64 parentFolderNodeNumber, String name)
        {
            SysFolder folder = new SysFolder();
            folder.Name = name;
            folder.FolderType = SysFolderType.Normal;
            folder.FolderID = new FolderID(ReaderID, _currentPartitionInfo.PartitionID.PartitionIdOrOffset.ToString(), folderNodeNumber.ToString());
            // ParentFolderID holds a raw node number until RaiseFolder puts in the folder actually
            // used.
            folder.ParentFolderID = parentFolderNodeNumber;
            return folder;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddFolder(SysFolder folder)
        {
            if (folder.PathSequence == null) folder.PathSequence = new Dictionary<Int64, String>();
            // A folder's path sequence is its parent's plus its own node and name; the root starts
            // with just its own.
            folder.PathSequence.Add(folder.FolderID.FolderNodeNumber, folder.Name);
            // Dictionary.Add throws on a node number already present; each folder is raised once,
            // as RaiseFolder takes it out of the pending set first.
            _allFolders.Add(folder.FolderID.FolderNodeNumber, new Dictionary<Int64, Object>() { { folder.FolderID.FolderNodeNumber, folder } });
            if (eFolderFoundEvent != null) eFolderFoundEvent(folder);
        }

        /// <summary>
        /// Raises a folder after its parent; false when it lies under an NTFS metadata folder ($Extend) and is not shown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Boolean RaiseFolder(SysFolder folder)
        {
            _allPendingFolders.Remove(folder.FolderID.FolderNodeNumber);   //a parent loop back to this folder ends at the orphan folder
            // May recurse: GetParentFolder raises a pending parent first. E.g. for 20 with parent
            // 21 and 21 with parent 20, raising 20 raises 21, whose parent 20 is no longer
            // pending, so 21 goes under the orphan folder and 20 under 21.
            SysFolder parentFolder = GetParentFolder(folder.ParentFolderID);
            if (parentFolder == null) _allMetadataFolders.Add(folder.FolderID.FolderNodeNumber);
            else
            {
                folder.ParentFolderID = parentFolder.FolderID.FolderNodeNumber;
                folder.FolderPath = parentFolder.FolderPath + @"\" + folder.Name;
                folder.PathSequence = new Dictionary<Int64, String>(parentFolder.PathSequence);
                AddFolder(folder);
            }

            return parentFolder != null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseFile(SysFile file)
        {
            // A file whose parent resolves to null, one under the metadata folders, is neither
            // stored nor raised.
            SysFolder parentFolder = GetParentFolder(file.FileID.ParentFolderID.FolderNodeNumber);
            if (parentFolder != null)
            {
                file.FileID.ParentFolderID.FolderNodeNumber = parentFolder.FolderID.FolderNodeNumber;
                file.FolderPath = parentFolder.FolderPath + @"\" + file.Name;
                file.FilePath = new List<String>() { file.FolderPath };
                // Files go into the dictionary of the folder actually used, which may be the
                // orphan folder.
                _allFolders[parentFolder.FolderID.FolderNodeNumber].Add(file.FileID.FileNodeNumber, file);
                if (eFileFoundEvent != null) eFileFoundEvent(file);
            }
        }

        /// <summary>
        /// The raised folder that an item of a parent node goes in: that folder (raised now if still pending), the orphan
        /// folder when the parent is lost, or null under the NTFS metadata folders.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private SysFolder GetParentFolder(Int64 parentNodeNumber)
        {
            SysFolder parentFolder = null;
            // Records below 12 are never read. A parent such as 11 then gives null and marks the
            // child as metadata, while a missing parent of 12 or more, e.g. 2000, gives the orphan
            // folder.
            if (_allFolders.ContainsKey(parentNodeNumber)) parentFolder = _allFolders[parentNodeNumber][parentNodeNumber] as SysFolder;
            else if (_allPendingFolders.TryGetValue(parentNodeNumber, out parentFolder)) parentFolder = RaiseFolder(parentFolder) ? parentFolder : null;
            else if (parentNodeNumber >= FirstUserRecordNumber && !_allMetadataFolders.Contains(parentNodeNumber)) parentFolder = _allFolders[OrphanFolderNodeNumber][OrphanFolderNodeNumber] as SysFolder;

            return parentFolder;
        }

        #endregion

        /// <summary>
        /// This method is for getting all files that are present in the given folder.
        /// </summary>
        /// <param name="p_objFolderID">ID of the folder whose items are required; may be root folder or user defined folder</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Object[] GetFolderObjects(FolderID p_objFolderID)
        {
            // Clears any earlier stop request so a previous StopScan doesn't cut this listing
            // short.
            _isStopScan = false;
            Object[] folderObjects = null;
            Dictionary<Int64, Object> folderItems;
            if (_allFolders != null && _allFolders.TryGetValue(p_objFolderID.FolderNodeNumber, out folderItems))
            {
                foreach (Object item in folderItems.Values)
                {
                    if (_isStopScan) break;
                    // Files are announced through the storage reader's handler, not through this
                    // class's own events.
                    if (item is SysFile) _storageReaderInstance.FileSystemReader_eFileFoundEvent(item as SysFile);
                }
                // The array holds the folder itself along with its files; subfolders are kept in
                // their own dictionaries. Null when the folder is unknown.
                folderObjects = folderItems.Values.ToArray();
            }
            _isStopScan = false;

            return folderObjects;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StopScan()
        {
            // Checked between blocks and items by ScanMFT and GetFolderObjects, each of which
            // clears the flag when it starts.
            _isStopScan = true;
        }
    }

}
