using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using PrinoVex.IO;
using TORTEZA.Storage;

using PrinoVex.VHDXStorage.Core;
using PrinoVex.VHDXEngine.Core;
using TORTEZA.FileSystemItems;
using StorageDAL;
using PrinoVex.VHDStorage;
using TORTEZA.FileSystemReader;


using System.Reflection;


#region Logger

using System.Diagnostics;
using log4net;

using System.Configuration;

#endregion

using System.Data;
using log4net.Config;

#region Exception handling
#endregion

namespace PrinoVex.VHDXStorage
{
    /// <summary>
    /// Each instance owns one open image through SysReaderInstance and passes itself to the
    /// file-system readers it builds from its partition table. A constructed instance always holds
    /// a non-null partition table, because the constructor rethrows whenever _patitionTable is
    /// still null after a failure.
    /// </summary>
    public class VHDXReader : IStorageReader,IDisposable
    {
        #region Private Data Members Section

        /// <summary>
        /// Supplies FilePath through FileSystemReaderParams.DriveFilePath, so it must be assigned
        /// before Open runs in the constructor.
        /// </summary>
        StorageParams _objStorageParams;
        Guid _readGuid;
        /// <summary>
        /// Payload blocks per BAT chunk, derived from the logical sector size and block size once
        /// metadata is read. It stays -1 when metadata parsing fails, and ReadBAT refuses to build
        /// a table while it is not positive.
        /// </summary>
        int _chunkRatio = -1;

        #region VHDXEngine Data Members
        FileParametersStructure? _fileParameters = null;
        Page83_DataStructure? _page83Data = null;
        ParentLocatorHeaderStructure? _parentLocatorHeader = null;
        /// <summary>
        /// Parsed BAT, one entry per eight bytes of the BAT region, up to the count ReadBAT
        /// computes. FileOffsetInMB holds a byte offset into the image file. Entry 0 locates the
        /// first payload block, which is used for the MBR read and as the base of every fixed-disk
        /// read.
        /// </summary>
        BATEntry[] _blockAllocationTable = null;
        /// <summary>
        /// Virtual disk size in bytes from metadata, or zero when the item is missing. ReadBAT
        /// derives the block count from it, and RAWPartitions uses it as the RAW partition's size.
        /// </summary>
        ulong _virtualDiskSize;
        /// <summary>
        /// Logical sector size from metadata; it is the multiplier in the chunk-ratio formula.
        /// </summary>
        uint _virtualDiskLogicalSectorSize;
        uint _virtualDiskPhysicalSectorSize;
        /// <summary>
        /// Filled through out-parameter aliasing: ReadPartitions and ReadPartitionTable write
        /// straight into this field, so it can hold a table even when a later step throws.
        /// </summary>
        TORTEZA.FileSystemItems.PartitionInfo[] _patitionTable = null;
        /// <summary>
        /// Optional override taken from the scan parameters for GetTemporaryStoragePath; null means
        /// the Temp folder next to the assembly is used.
        /// </summary>
        private string _tempStoragePath = null;

        private uint _blockSize;

        #endregion

        #region Scan Data Members

        /// <summary>
        /// Static and public, so it is shared by all instances: the file whose non-resident data is
        /// being streamed. When a read asks for a different node number, NumberOfClustersRead is
        /// reset so the new file starts from zero.
        /// </summary>
        public static TORTEZA.FileSystemItems.SysFile m_objActiveTransferFile = new TORTEZA.FileSystemItems.SysFile();
        /// <summary>
        /// True only while Scan runs. IsFileDeleted and IsFolderDeleted return false outside a
        /// scan, so Recycle Bin items are held back only during scanning.
        /// </summary>
        private bool _isScanningInProgress = false;
        /// <summary>
        /// Gates the database inserts made by the found-item handlers and the Recycle Bin emit
        /// steps. Scan sets it on entry and clears it at the end.
        /// </summary>
        public bool _scanningModeOn = false;
        /// <summary>
        /// Stop flag: StopScan sets it, and the scan, lookup and Recycle Bin loops break when they
        /// see it. GetFiles, the path overload of GetFolderFiles, and Scan clear it before
        /// starting.
        /// </summary>
        private bool _isStopGetFolderObjects = false;
        /// <summary>
        /// Parent folder node numbers of files inserted during a scan, without duplicates.
        /// UpdateDatabaseForFolderID writes them to the database and clears the list.
        /// </summary>
        private List<long> _lstAllFolderContainsItem = null;
        private List<long> m_ListNextPartitionOffset = null;
        public StorageDAL.DataAccessLayerClass _DALInstance = null;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(VHDXReader));
        /// <summary>
        /// Recycle Bin files held back during a scan, keyed by file node number. ProcessIEntries
        /// and its helpers rename and emit them, and then set the field to null.
        /// </summary>
        private Dictionary<long, TORTEZA.FileSystemItems.SysFile> _allRecycleBinFiles = null;
        /// <summary>
        /// Node numbers of held-back files whose names start with $I (either case of I);
        /// ProcessIEntries matches each one to a $R item.
        /// </summary>
        private HashSet<long> _allIFilesNodeNumbers = null;
        /// <summary>
        /// Disk byte offsets of partitions already accepted, shared by the MBR, extended, GPT,
        /// lost-partition and RAW paths. The MBR and lost-partition paths skip an offset already in
        /// it. ReadPartitions creates the set.
        /// </summary>
        private HashSet<long> _partitionOffsets = null;
        private HashSet<long> _partitionExtendedOffsets = null;
        /// <summary>
        /// Node numbers of held-back files and folders whose names start with $R or $r.
        /// </summary>
        private HashSet<long> _allRNodeNumbers = null;
        /// <summary>
        /// Recycle Bin folders held back during a scan, keyed by folder node number.
        /// ProcessingRecycledBinFolders moves them to _allRecycleBinPendingFolders.
        /// </summary>
        private Dictionary<long, TORTEZA.FileSystemItems.SysFolder> _allRecycleBinFolders = null;
        /// <summary>
        /// Static, so one progress value is shared by every instance; Scan and GetFolderFiles reset
        /// it to zero.
        /// </summary>
        private static int CurrentPercentage = 0;
        private long _currentReadBytes = 0;
        /// <summary>
        /// Clusters counted for m_objActiveTransferFile. It is passed by ref to
        /// GetDataBufferFromNonResidentData and reset to zero only when the requested file changes,
        /// so its value carries over between reads of the same file.
        /// </summary>
        private long NumberOfClustersRead = 0;
        /// <summary>
        /// Sector offset of the last extended-partition entry seen by ReadPartitions.
        /// </summary>
        private long Extended13HBlock_OffsetInSector = 0;
        /// <summary>
        /// Folders waiting for ProcessPendingRecycledbinFolders to raise them after their paths
        /// were rewritten.
        /// </summary>
        private Dictionary<long, TORTEZA.FileSystemItems.SysFolder> _allRecycleBinPendingFolders = null;
        /// <summary>
        /// File-system readers keyed by reader ID string. Read, GetFolderFiles and Scan look a
        /// reader up by a partition's PartitionID.ReaderId.
        /// </summary>
        private Dictionary<string, TORTEZA.FileSystemReader.IFileSystemReader> _fileSystemReaders = null;
        private Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Same log4net logger as Logger; it writes the scan timing line in Scan_old.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(typeof(VHDXReader));

        #endregion

        #region Private Attributes data members

        /// <summary>
        /// Reader over the image file itself; Open creates it, and Dispose and the finalizer
        /// release it.
        /// </summary>
        public PrinoVex.IO.SysReader SysReaderInstance { get; private set; }

        /// <summary>
        /// Set as a side effect of GetFileParameters while metadata is read. It chooses the BAT
        /// sizing formula, decides whether ReadPartitionTable runs at all, and decides how
        /// GetDataBufferFromDiskOffset maps offsets.
        /// </summary>
        public VHDXTypeEnum CurrentVHDXType { get; private set; }

        public long CurrentReadBytes
        {
            get
            {
                return _currentReadBytes;
            }
        }

        public uint BlockSize
        {
            get
            {
                return _blockSize;
            }
        }

        #endregion
        #endregion

        #region Ctor
        /// <summary>
        /// Builds a ready reader in one pass: it opens the file, parses the VHDX structures, then
        /// locates the partitions and their readers. Any failure while _patitionTable is still null
        /// disposes the file reader and rethrows. A failure after the table exists is only logged,
        /// leaving a reader with whatever partitions and readers were set up by then.
        /// </summary>
        public VHDXReader(StorageParams p_objStorageParams)
        {
            // Loads log4net settings from the application configuration on each construction.
            log4net.Config.XmlConfigurator.Configure();

            //Assign Storage param
            _objStorageParams = p_objStorageParams;
            try
            {
                // A missing file, or a SysReader that fails to open, becomes a
                // NotImplementedException carrying the path. The general handler below logs it and
                // rethrows, since no partition table exists yet.
                if (!Open())
                {
                    throw new NotImplementedException(FilePath + " open error.");
                }

                if (eUpdatePercent != null) eUpdatePercent(0);
                
                // ReaderID has to exist before partition discovery, because GetGPTEntries and
                // ReadPartialInformation copy it into each PartitionID.
                ReaderID = System.Guid.NewGuid().ToString();

                FileParametersStructure? fileParameters = null;
                Page83_DataStructure? page83Data = null;
                ParentLocatorHeaderStructure? parentLocatorHeader = null;
                ulong virtualDiskSize;
                uint virtualDiskLogicalSectorSize;
                uint virtualDiskPhysicalSectorSize;
                BATEntry[] blockAllocationTable;
                int chunckRatio = -1;
                
                // The out locals are only working copies; ReadVHDXStructures stores the values in
                // the fields that later steps use. Its result is not checked, because a missing
                // header throws instead of returning false.
                bool bResult = ReadVHDXStructures(out fileParameters,
                                                out page83Data,
                                                out parentLocatorHeader,
                                                out virtualDiskSize,
                                                out virtualDiskLogicalSectorSize,
                                                out virtualDiskPhysicalSectorSize,
                                                out blockAllocationTable, out chunckRatio);

                #region Reading Partitions

                // Must follow ReadVHDXStructures, since partition discovery reads through the BAT,
                // block size and disk type set there.
                ReadPartitions(out _patitionTable, SysReaderInstance);

                #endregion
            }
            catch (PossiblyCorruptFileException ex)
            {
                // Releases the file handle before the corruption error reaches the caller.
                Dispose();
                throw;
            }
            catch (Exception ex)
            {
                // For other exceptions the reader survives only if ReadPartitions already wrote a
                // table into _patitionTable through its out aliasing, for example when building a
                // file-system reader fails after the table array was assigned.
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
                if (_patitionTable == null) { Dispose(); throw; } // a reader with no partition table cannot scan or read
            }
        }

        /// <summary>
        /// Wraps ReadPartitionTable and turns a null table into PossiblyCorruptFileException. A
        /// null table results from a differencing image, from a first BAT entry whose state is not
        /// 6, and from a first block that yields neither partitions nor a RAW fallback.
        /// </summary>
        private bool ReadPartitions(out TORTEZA.FileSystemItems.PartitionInfo[] partitionTable,PrinoVex.IO.SysReader sysReaderInstance)
        {
            bool bResult = false;
            // Because the constructor passes _patitionTable as the out argument, this null is
            // written to the field at once.
            partitionTable = null;


            // _fileSystemReaders is passed as the out argument, so ReadPartitionTable and its
            // helpers write into the field directly; RAWPartitions adds to the same dictionary by
            // name.
            bResult = ReadPartitionTable(out partitionTable, out _fileSystemReaders,sysReaderInstance);

            if (partitionTable == null)
                throw new PossiblyCorruptFileException(Common.NullPartitionErrorCodeMessage,Common.NullPartitionErrorCode);

            return bResult;
        }

        /// <summary>
        /// Forwards percentages from 0 to 100 to eUpdatePercent and drops all other values; the
        /// return value is always true.
        /// </summary>
        public bool RaisePercentageEvent(int percentage)
        {
            bool bReturn = true;
            if (percentage >= 0 && percentage <= 100)
            {
                if (eUpdatePercent != null) eUpdatePercent(percentage);
            }
            return bReturn;
        }

        /// <summary>
        /// Returns true only when it had to create the directory. A path that already exists, or a
        /// null or empty path, gives false; Scan_old ignores the result.
        /// </summary>
        private bool CreateTemporaryStoragePath(string temporaryStoragePath)
        {
            bool bReturn = false;

            if (!string.IsNullOrEmpty(temporaryStoragePath))
            {
                if (!System.IO.Directory.Exists(temporaryStoragePath))
                {
                    System.IO.DirectoryInfo returnedDirInfo = System.IO.Directory.CreateDirectory(temporaryStoragePath);

                    if (returnedDirInfo != null && returnedDirInfo.Exists)
                        bReturn = true;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Uses _tempStoragePath when it is set. Otherwise it returns a Temp folder beside the
        /// executing assembly: D:\Tools\x.dll gives D:\Tools\Temp.
        /// </summary>
        private string GetTemporaryStoragePath()
        {
            if (string.IsNullOrEmpty(_tempStoragePath))
            {
                string imagePath = Assembly.GetExecutingAssembly().Location;
                string exePath = imagePath.Remove(imagePath.LastIndexOf("\\"));
                string outputFolder = imagePath.Remove(imagePath.LastIndexOf("\\")) + "\\Temp";
                return outputFolder;
            }
            else
            {
                return _tempStoragePath;
            }
        }

        #endregion

        #region Private Methods

        #region File Operations
        
        
        /// <summary>
        /// Open the file
        /// </summary>
        /// <returns></returns>
        private bool Open()
        {
            // Returns false without creating a SysReader when FilePath is null or names no
            // existing file; otherwise the result is whatever SysReader.Open reports.
            bool bReturn = false;

            if (FilePath == null || !File.Exists(FilePath))
                return bReturn;
            // Assigned before Open is called, so Dispose can still release it if opening fails.
            SysReaderInstance = new SysReader(FilePath);
            bReturn = SysReaderInstance.Open();

            return bReturn;
        }

        #endregion

        #region VHD Specific
        /// <summary>
        /// Runs the VHDX parse in the order the format needs: the 1 MiB header area, region table
        /// 1, the metadata region and then the BAT, storing each result in fields. Metadata must
        /// come first, because GetFileParameters sets CurrentVHDXType and the block size that
        /// ReadBAT sizes the table with. A failed metadata or BAT read leaves the matching fields
        /// unset, yet the method still returns true once the header was found.
        /// </summary>
        private bool ReadVHDXStructures(out FileParametersStructure? fileParameters,
                                        out Page83_DataStructure? page83Data,
                                        out ParentLocatorHeaderStructure? parentLocatorHeader,
                                        out ulong virtualDiskSize,
                                        out uint virtualDiskLogicalSectorSize,
                                        out uint virtualDiskPhysicalSectorSize,
                                        out BATEntry[] blockAllocationTable,out int chunckRatio)
        {
            bool bResult = false;
            byte[] vhdxHeader = null;
            fileParameters = null;
            page83Data = null;
            parentLocatorHeader = null;
            virtualDiskSize = 0;
            virtualDiskLogicalSectorSize = 0;
            virtualDiskPhysicalSectorSize = 0;
            blockAllocationTable = null;
            chunckRatio = -1;

            if ((bResult = ReadVHDXHeader(out vhdxHeader)) == true)
            {
                // Only the region table at 0x30000 is consulted here; GetRegionTable2Entries reads
                // the copy at 0x40000.
                RegionTableEntry[] regionTableEntries = GetRegionTable1Entries(ref vhdxHeader);

                // A metadata region entry that lies outside the file, or no entry at all, makes
                // ReadMetaData return false and leaves every metadata field and _chunkRatio at its
                // default.
                RegionTableEntry? imgMetaDataRegionEntry = GetMetaDataRegionEntry(ref regionTableEntries);

                if ((bResult = ReadMetaData(ref imgMetaDataRegionEntry, out fileParameters,
                                            out page83Data, out parentLocatorHeader,
                                            out virtualDiskSize,
                                            out virtualDiskLogicalSectorSize,
                                            out virtualDiskPhysicalSectorSize)) == true)
                {
                    _fileParameters = fileParameters;
                    _page83Data = page83Data;
                    _parentLocatorHeader = parentLocatorHeader;
                    _virtualDiskSize = virtualDiskSize;
                    _virtualDiskLogicalSectorSize = virtualDiskLogicalSectorSize;
                    _virtualDiskPhysicalSectorSize = virtualDiskPhysicalSectorSize;
                    // Chunk ratio = 2^23 × logical sector size / block size. With 512-byte sectors
                    // and 32 MiB blocks: 8,388,608 × 512 / 33,554,432 = 128 payload blocks per
                    // chunk. A 4096-byte sector size with 1 MiB blocks gives 32,768.
                    _chunkRatio = (int)((Math.Pow(2, 23) * _virtualDiskLogicalSectorSize) / _fileParameters.Value.BlockSize);
                }
                // The BAT lookup runs even when metadata failed; ReadBAT then returns false
                // because _fileParameters or _chunkRatio is not usable.
                RegionTableEntry? imgBATRegionEntry = GetBATRegionEntry(ref regionTableEntries);
                if ((bResult = ReadBAT(ref imgBATRegionEntry, out blockAllocationTable)) == true)
                {
                    _blockAllocationTable = blockAllocationTable;
                }


                // Reached only after the header check passed, so the method reports success
                // whatever the metadata and BAT outcomes were.
                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Reads the BAT region and converts it into BATEntry values, sizing the table from the
        /// virtual disk size, block size, chunk ratio and disk type. The count is capped by what
        /// the region actually holds, so a short region yields a shorter table instead of a read
        /// past the buffer.
        /// </summary>
        private bool ReadBAT(ref RegionTableEntry? batRegionEntry, out BATEntry[] blockAllocationTable)
        {
            bool bResult = false;
            blockAllocationTable = null;
            byte[] BATData = null;

            // Rejects a missing entry, and one whose offset and length run past the end of the
            // image.
            if (!batRegionEntry.HasValue || !IsRegionWithinFile(batRegionEntry.Value))
                return bResult;

            // These values come from ReadMetaData; without them neither the block count nor the
            // chunk layout can be computed.
            if (!_fileParameters.HasValue || _fileParameters.Value.BlockSize == 0 || _chunkRatio <= 0)
                return bResult;

            // The region length is cast to int. An empty or null result from the read leaves the
            // table null and the method false.
            SysReaderInstance.Read(out BATData, (long)batRegionEntry.Value.fileOffset, (int)batRegionEntry.Value.Length);




            if (BATData != null && BATData.Length != 0)
            {

                // Number of payload blocks, rounded up: a 10 GiB disk with 32 MiB blocks has 320
                // blocks, and a disk one byte larger has 321.
                ulong totalBlocks = _virtualDiskSize % _fileParameters.Value.BlockSize == 0 ? _virtualDiskSize / _fileParameters.Value.BlockSize : (_virtualDiskSize / _fileParameters.Value.BlockSize) + 1;
                // Chunks needed to cover all blocks, rounded up: 320 blocks at a ratio of 128
                // gives 3.
                ulong numOfChuckRatio = (totalBlocks + (ulong)_chunkRatio - 1) / (ulong)_chunkRatio;
                ulong totalBATEntries = 0;

                // Differencing images count a full chunk of payload entries plus one sector-bitmap
                // entry per chunk: 3 × (128 + 1) = 387 entries for the example above.
                if (CurrentVHDXType == VHDXTypeEnum.Differencing)
                {
                    totalBATEntries = numOfChuckRatio * ((ulong)_chunkRatio + 1);
                }
                else if (CurrentVHDXType == VHDXTypeEnum.Dynamic)
                {
                    // Payload entries plus one interleaved bitmap entry after each completed
                    // chunk: 320 + (319 / 128) = 322 entries.
                    totalBATEntries = totalBlocks + ((totalBlocks - 1) / (ulong)(long)_chunkRatio);
                }
                else
                {
                    // Fixed images use the same count as dynamic ones.
                    totalBATEntries = totalBlocks + ((totalBlocks - 1) / (ulong)(long)_chunkRatio);
                }

                // Each BAT entry is eight bytes, so a 1 MiB region holds at most 131,072 entries,
                // and the computed count is trimmed to that.
                ulong maxBATEntries = (ulong)(BATData.Length / 8);
                if (totalBATEntries > maxBATEntries)
                    totalBATEntries = maxBATEntries;

                // GetBATEntries reads exactly this many entries from the start of the region.
                blockAllocationTable = GetBATEntries(ref BATData, (int)totalBATEntries);

                if (blockAllocationTable != null && blockAllocationTable.Length != 0)
                    bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Decodes consecutive 64-bit little-endian BAT entries into state, reserved bits and an
        /// offset. The offset is not shifted: the mask keeps bits 0 to 44 and then clears the state
        /// and reserved bits. The value is therefore already a byte address in the image, which
        /// GetDataBufferFromDiskOffset and ReadPartitionTable use directly.
        /// </summary>
        private BATEntry[] GetBATEntries(ref byte[] BATData, int totalBATEntries)
        {
            BATEntry[] blockAllocationTable = null;
            if (BATData != null && BATData.Length != 0)
            {

                blockAllocationTable = new BATEntry[totalBATEntries];
                int index = 0;
                int dataIndex = 0;
                while (index < totalBATEntries)
                {
                    blockAllocationTable[index] = new BATEntry();
                    byte St = 7;
                    // State is the low three bits of the entry's first byte.
                    blockAllocationTable[index].State = (byte)(BATData[dataIndex] & St);
                    ulong Resn = 0x3FFFF;
                    // Reserved keeps the low 18 bits of the whole entry, which include the state
                    // bits.
                    blockAllocationTable[index].Reserved = BitConverter.ToUInt64(BATData, dataIndex) & Resn;
                    ulong fOMB = 0x1FFFFFFFFFFF;
                    // Example: raw entry 0x0000000000300006 gives state 6, Reserved 6 and
                    // FileOffsetInMB 0x300000, which is byte 3,145,728 (3 MiB) of the image file.
                    blockAllocationTable[index].FileOffsetInMB = ((long)(BitConverter.ToUInt64(BATData, dataIndex) & fOMB) & ~blockAllocationTable[index].State) & ~(long)blockAllocationTable[index].Reserved;
                    dataIndex += 8;
                    index++;
                }
            }

            return blockAllocationTable;
        }

        /// <summary>
        /// Checks offset and length against the file size without overflow, by comparing the length
        /// with the bytes left after the offset. File length 100, offset 90 and length 20 fail,
        /// because 20 &gt; 10.
        /// </summary>
        private bool IsRegionWithinFile(RegionTableEntry regionEntry)
        {
            ulong fileLength = (ulong)SysReaderInstance.GetLength();
            return regionEntry.fileOffset <= fileLength && (ulong)regionEntry.Length <= fileLength - regionEntry.fileOffset;
        }

        /// <summary>
        /// Reads the metadata region, walks its table of entries and decodes each recognised item
        /// by its GUID. Items that never appear keep their zero or null defaults, and the method
        /// still returns true once the region and table were read.
        /// </summary>
        private bool ReadMetaData(ref RegionTableEntry? metaDataRegionEntry, 
                                        out FileParametersStructure? fileParameters,
                                        out Page83_DataStructure? page83Data_Structure,
                                        out ParentLocatorHeaderStructure? parentLocatorHeader,
                                        out ulong virtualDiskSize,
                                        out uint virtualDiskLogicalSectorSize,
                                        out uint virtualDiskPhysicalSectorSize)
        {
            bool bResult = false;
            fileParameters = null;
            virtualDiskSize = 0;
            
            page83Data_Structure = null;
            virtualDiskLogicalSectorSize = 0;
            virtualDiskPhysicalSectorSize = 0;

            parentLocatorHeader = null;

            byte[] metaData = null;
            if (!metaDataRegionEntry.HasValue || !IsRegionWithinFile(metaDataRegionEntry.Value))
                return bResult;

            // Item offsets in the table are relative to the start of this buffer, and the Get*
            // helpers index it directly.
            SysReaderInstance.Read(out metaData, (long)metaDataRegionEntry.Value.fileOffset, (int)metaDataRegionEntry.Value.Length);
            if (metaData != null && metaData.Length != 0)
            {
                // A bad signature, an entry count of zero, or a table longer than the region gives
                // null and a false result.
                MetaDataTableEntry[] entries = GetMetaDataEntries(ref metaData);
                if (entries == null)
                    return bResult;
                // Each entry is tested against the known item GUIDs in order and feeds at most one
                // item. If an item GUID appears twice, the later entry's value wins; unknown GUIDs
                // are skipped.
                for (int i = 0; i < entries.Length; i++)
                {
                    if (this.IsFileParametersFoundInMetaDataRegion(ref entries[i]))
                        fileParameters = this.GetFileParameters(ref entries[i], ref metaData);

                    else if (this.IsVirtualDiskSizeInMetaDataRegion(ref entries[i]))
                        virtualDiskSize = this.GetVirtualDiskSize(ref entries[i], ref metaData);

                    else if (this.IsPage83DataInMetaDataRegion(ref entries[i]))
                        page83Data_Structure = this.GetPage83Data(ref entries[i], ref metaData);

                    else if (this.IsVirtualDiskLogicalSectorSizeInMetaDataRegion(ref entries[i]))
                        virtualDiskLogicalSectorSize = this.GetVirtualDiskLogicalSectorSize(ref entries[i], ref metaData);

                    else if (this.IsVirtualDiskPhysicalSectorSizeInMetaDataRegion(ref entries[i]))
                        virtualDiskPhysicalSectorSize = this.GetVirtualDiskPhysicalSectorSize(ref entries[i], ref metaData);

                    else if (this.IsParentLocatorHeaderInMetaDataRegion(ref entries[i]))
                        parentLocatorHeader = GetParentLocatorHeader(ref entries[i], ref metaData);

                }
                bResult = true;
            }


            return bResult;
        }
        /// <summary>
        /// Compares the entry's GUID, stored in four parts, with the parent locator constants in
        /// Common. The other Is*InMetaDataRegion methods follow the same pattern with their own
        /// constants.
        /// </summary>
        private bool IsParentLocatorHeaderInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool bResult = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.ParentLocatorMetaData[0] &&
                metaDataTableEntry.ItemId.Data2 == Common.ParentLocatorMetaData[1] &&
                metaDataTableEntry.ItemId.Data3 == Common.ParentLocatorMetaData[2] &&
                metaDataTableEntry.ItemId.Data4 == Common.ParentLocatorMetaData[3])
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Reads the four-byte physical sector size at the entry's offset in the metadata buffer.
        /// It returns 0 when the offset is zero or when the four bytes would pass the buffer's end.
        /// </summary>
        private uint GetVirtualDiskPhysicalSectorSize(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length != 0 && (long)metaDataTableEntry.Offset + 4 <= metaData.Length)
            {
                int dataIndex = (int)metaDataTableEntry.Offset;
                uint physicalSectorSize = BitConverter.ToUInt32(metaData, dataIndex);
                return physicalSectorSize;
            }
            else
                return 0;
        }

        /// <summary>
        /// True when the entry carries the virtual disk size item.
        /// </summary>
        private bool IsVirtualDiskSizeInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool bResult = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.VirtualDiskSizeMetaData[0] &&
                metaDataTableEntry.ItemId.Data2 == Common.VirtualDiskSizeMetaData[1] &&
                metaDataTableEntry.ItemId.Data3 == Common.VirtualDiskSizeMetaData[2] &&
                metaDataTableEntry.ItemId.Data4 == Common.VirtualDiskSizeMetaData[3])
                bResult = true;
            return bResult;

        }

        /// <summary>
        /// Same bounds rule as the physical sector size: the offset must be above zero and offset +
        /// 4 must fall inside the buffer, else 0 is returned. The result feeds the chunk ratio, so
        /// a 0 here makes _chunkRatio 0 and ReadBAT declines to read the BAT.
        /// </summary>
        private uint GetVirtualDiskLogicalSectorSize(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length != 0 && (long)metaDataTableEntry.Offset + 4 <= metaData.Length)
            {
                int dataIndex = (int)metaDataTableEntry.Offset;
                uint logicalSectorSize = BitConverter.ToUInt32(metaData, dataIndex);
                return logicalSectorSize;
            }
            else
                return 0;
        }

        /// <summary>
        /// Decodes the 20-byte parent locator header: a 16-byte locator-type GUID, two reserved
        /// bytes and a two-byte key-value count. It returns null when the header would run past the
        /// buffer; the key-value entries that follow are not read here.
        /// </summary>
        private ParentLocatorHeaderStructure? GetParentLocatorHeader(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {

            if (metaDataTableEntry.Offset > 0 && metaData.Length != 0 && (long)metaDataTableEntry.Offset + 20 <= metaData.Length)
            {
                int dataIndex = (int)metaDataTableEntry.Offset;
                ParentLocatorHeaderStructure parentLocatorHeader;
                parentLocatorHeader = new ParentLocatorHeaderStructure();
                parentLocatorHeader.LocatorType = new GUID();
                parentLocatorHeader.LocatorType.Data1 = BitConverter.ToUInt32(metaData, dataIndex);
                dataIndex += 4;
                parentLocatorHeader.LocatorType.Data2 = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                parentLocatorHeader.LocatorType.Data3 = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                parentLocatorHeader.LocatorType.Data4 = BitConverter.ToUInt32(metaData, dataIndex);
                dataIndex += 8;
                parentLocatorHeader.Reserved = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                parentLocatorHeader.KeyValueCount = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;

                return parentLocatorHeader;
            }
            else
                return null;
        }

        /// <summary>
        /// Decodes the page 83 identifier GUID at the entry's offset; it returns null when the
        /// offset is zero or when 12 bytes would not fit.
        /// </summary>
        private Page83_DataStructure? GetPage83Data(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length != 0 && (long)metaDataTableEntry.Offset + 12 <= metaData.Length)
            {
                int dataIndex = (int)metaDataTableEntry.Offset;
                Page83_DataStructure page83Data_Structure;
                page83Data_Structure = new Page83_DataStructure();
                page83Data_Structure.Page83Data = new GUID();
                page83Data_Structure.Page83Data.Data1 = BitConverter.ToUInt32(metaData, dataIndex);
                dataIndex += 4;
                page83Data_Structure.Page83Data.Data2 = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                page83Data_Structure.Page83Data.Data3 = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                page83Data_Structure.Page83Data.Data4 = BitConverter.ToUInt32(metaData, dataIndex);
                dataIndex += 8;

                return page83Data_Structure;
            }
            else
                return null;
        }

        /// <summary>
        /// Reads the eight-byte virtual disk size; it returns 0 when the entry's offset is zero or
        /// when the value would pass the buffer's end.
        /// </summary>
        private ulong GetVirtualDiskSize(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            ulong virtualDiskSize;
            if (metaDataTableEntry.Offset > 0 && metaData.Length != 0 && (long)metaDataTableEntry.Offset + 8 <= metaData.Length)
            {
                int dataIndex = (int)metaDataTableEntry.Offset;
                virtualDiskSize = BitConverter.ToUInt64(metaData, dataIndex);
                dataIndex += 4;
                return virtualDiskSize;
            }
            else
                return 0;
        }

        /// <summary>
        /// Reads the block size and the flags word of the file parameters item and, as a side
        /// effect, decides CurrentVHDXType from the flags. ReadBAT, ReadPartitionTable and
        /// GetDataBufferFromDiskOffset all branch on that type, so this item must be decoded before
        /// the BAT is read.
        /// </summary>
        private FileParametersStructure? GetFileParameters(ref MetaDataTableEntry metaDataTableEntry, ref byte[] metaData)
        {
            if (metaDataTableEntry.Offset > 0 && metaData.Length != 0 && (long)metaDataTableEntry.Offset + 8 <= metaData.Length)
            {
                int dataIndex = (int)metaDataTableEntry.Offset;

                FileParametersStructure fileParameters;
                fileParameters = new FileParametersStructure();
                fileParameters.BlockSize = BitConverter.ToUInt32(metaData, dataIndex);
                dataIndex += 4;
                uint initVal = 1;
                // Bit 0 of the flags word is LeaveBlocksAllocated and bit 1 is HasParent. Each is
                // kept as the masked value, so HasParent is 0 or 2.
                fileParameters.LeaveBlocksAllocated = BitConverter.ToUInt32(metaData, dataIndex) & initVal;
                initVal = 2;
                fileParameters.HasParent = BitConverter.ToUInt32(metaData, dataIndex) & initVal;
                initVal = 0x7FFFFFFF;
                fileParameters.Reserved = (BitConverter.ToUInt32(metaData, dataIndex) & initVal) & ~fileParameters.LeaveBlocksAllocated & ~fileParameters.HasParent;
                dataIndex += 4;

                // LeaveBlocksAllocated wins, so an image with both bits set is treated as Fixed;
                // neither bit set means Dynamic.
                if (fileParameters.LeaveBlocksAllocated >= 1)
                    CurrentVHDXType = VHDXTypeEnum.Fixed;
                else if (fileParameters.HasParent >= 1)
                    CurrentVHDXType = VHDXTypeEnum.Differencing;
                else
                    CurrentVHDXType = VHDXTypeEnum.Dynamic;
                return fileParameters;
            }
            else
                return null;
        }

        /// <summary>
        /// True when the entry carries the physical sector size item.
        /// </summary>
        private bool IsVirtualDiskPhysicalSectorSizeInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool bResult = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.PhysicalSectorSizeMetaData[0] &&
                metaDataTableEntry.ItemId.Data2 == Common.PhysicalSectorSizeMetaData[1] &&
                metaDataTableEntry.ItemId.Data3 == Common.PhysicalSectorSizeMetaData[2] &&
                metaDataTableEntry.ItemId.Data4 == Common.PhysicalSectorSizeMetaData[3])
                bResult = true;
            return bResult;

        }

        /// <summary>
        /// True when the entry carries the page 83 data item.
        /// </summary>
        private bool IsPage83DataInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool bResult = false;

            if (metaDataTableEntry.ItemId.Data1 == Common.Page83DataMetaData[0] &&
                metaDataTableEntry.ItemId.Data2 == Common.Page83DataMetaData[1] &&
                metaDataTableEntry.ItemId.Data3 == Common.Page83DataMetaData[2] &&
                metaDataTableEntry.ItemId.Data4 == Common.Page83DataMetaData[3])
                bResult = true;

            return bResult;
        }

        /// <summary>
        /// True when the entry carries the file parameters item, whose decoding also fixes the disk
        /// type.
        /// </summary>
        private bool IsFileParametersFoundInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool bResult = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.FileParametersMetaData[0] &&
                metaDataTableEntry.ItemId.Data2 == Common.FileParametersMetaData[1] &&
                metaDataTableEntry.ItemId.Data3 == Common.FileParametersMetaData[2] &&
                metaDataTableEntry.ItemId.Data4 == Common.FileParametersMetaData[3])
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// True when the entry carries the logical sector size item.
        /// </summary>
        private bool IsVirtualDiskLogicalSectorSizeInMetaDataRegion(ref MetaDataTableEntry metaDataTableEntry)
        {
            bool bResult = false;
            if (metaDataTableEntry.ItemId.Data1 == Common.LogicalSectorSizeMetaData[0] &&
                metaDataTableEntry.ItemId.Data2 == Common.LogicalSectorSizeMetaData[1] &&
                metaDataTableEntry.ItemId.Data3 == Common.LogicalSectorSizeMetaData[2] &&
                metaDataTableEntry.ItemId.Data4 == Common.LogicalSectorSizeMetaData[3])
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Decodes the metadata table: a 32-byte header followed by EntryCount entries of 32 bytes
        /// each. The whole table must fit, so 5 entries need 32 + 5 × 32 = 192 bytes. Otherwise,
        /// and also with zero entries or a bad header, null is returned.
        /// </summary>
        private MetaDataTableEntry[] GetMetaDataEntries(ref byte[] metaData)
        {
            MetaDataTableEntry[] entries = null;

            MetaDataTableHeader? header = GetMetaDataTableHeader(ref metaData);
            if (header.HasValue && header.Value.EntryCount > 0 && 32 + (long)header.Value.EntryCount * 32 <= metaData.Length)
            {
                int dataIndex = 32;
                int index = 0;

                entries = new MetaDataTableEntry[header.Value.EntryCount];
                while (index < header.Value.EntryCount)
                {
                    entries[index] = new MetaDataTableEntry();
                    // Entry layout: a 16-byte item GUID, a 4-byte offset, a 4-byte length, a
                    // 4-byte flags word and 4 reserved bytes.
                    entries[index].ItemId.Data1 = BitConverter.ToUInt32(metaData, dataIndex);
                    dataIndex += 4;
                    entries[index].ItemId.Data2 = BitConverter.ToUInt16(metaData, dataIndex);
                    dataIndex += 2;
                    entries[index].ItemId.Data3 = BitConverter.ToUInt16(metaData, dataIndex);
                    dataIndex += 2;
                    entries[index].ItemId.Data4 = BitConverter.ToUInt64(metaData, dataIndex);
                    dataIndex += 8;
                    entries[index].Offset = BitConverter.ToUInt32(metaData, dataIndex);
                    dataIndex += 4;
                    entries[index].Length = BitConverter.ToUInt32(metaData, dataIndex);
                    dataIndex += 4;
                    // The flags word is split by mask: bit 0 is IsUser, bit 1 IsVirtualDisk and
                    // bit 2 IsRequired, each stored as its masked value (0 or 1, 0 or 2, 0 or 4).
                    entries[index].IsUser = BitConverter.ToUInt32(metaData, dataIndex) & (uint)1;
                    entries[index].IsVirtualDisk = BitConverter.ToUInt32(metaData, dataIndex) & (uint)2;
                    entries[index].IsRequired = BitConverter.ToUInt32(metaData, dataIndex) & (uint)4;
                    entries[index].Reserved = BitConverter.ToUInt32(metaData, dataIndex) & (uint)0x20000000;
                    dataIndex += 4;
                    entries[index].Reserved2 = BitConverter.ToUInt32(metaData, dataIndex);
                    dataIndex += 4;
                    index++;
                }
            }

            return entries;
        }

        /// <summary>
        /// Parses the 32-byte header at the start of the metadata region: an 8-byte signature, 2
        /// reserved bytes, a 2-byte entry count and 20 reserved bytes. It returns null for a buffer
        /// under 32 bytes, or when the signature differs from the expected constant.
        /// </summary>
        private MetaDataTableHeader? GetMetaDataTableHeader(ref byte[] metaData)
        {
            MetaDataTableHeader header;

            header = new MetaDataTableHeader();

            if (metaData == null || metaData.Length < 32)
                return null;

            int dataIndex = 0;
            header.Signature = BitConverter.ToUInt64(metaData, dataIndex);
            if (!(header.Signature == 0x617461646174656D))
                return null;
            else
            {
                dataIndex += 8;
                header.Reserved = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                header.EntryCount = BitConverter.ToUInt16(metaData, dataIndex);
                dataIndex += 2;
                //Reserved data alignment:
                header.Reserved2 = new uint[5];
                Int16 index = 0;
                while (index < header.Reserved2.Length)
                {
                    header.Reserved2[index] = BitConverter.ToUInt32(metaData, dataIndex);
                    dataIndex += 4;
                    index++;
                }

                return header;
            }


        }

        /// <summary>
        /// Scans every region entry and returns the last one carrying the metadata region GUID, or
        /// null when none does.
        /// </summary>
        private RegionTableEntry? GetMetaDataRegionEntry(ref RegionTableEntry[] entries)
        {
            RegionTableEntry? returnEntry = null;
            for (int index = 0; index < entries.Length; index++)
            {
                if (this.IsMetaDataRegion(ref entries[index]))
                    returnEntry = entries[index];
            }
            return returnEntry;
        }

        /// <summary>
        /// Same scan for the BAT region GUID: the last match wins and no match gives null.
        /// </summary>
        private RegionTableEntry? GetBATRegionEntry(ref RegionTableEntry[] entries)
        {
            RegionTableEntry? returnEntry = null;
            for (int index = 0; index < entries.Length; index++)
            {
                if (this.IsBATRegion(ref entries[index]))
                    returnEntry = entries[index];
            }
            return returnEntry;
        }

        /// <summary>
        /// Compares the entry's four GUID parts with the BAT region constants in Common.
        /// </summary>
        private bool IsBATRegion(ref RegionTableEntry regionTableEntry)
        {
            bool bResult = false;

            if (regionTableEntry.guid.Data1 == Common.BlockAllocationTableRegion[0] && regionTableEntry.guid.Data2 == Common.BlockAllocationTableRegion[1] &&
                regionTableEntry.guid.Data3 == Common.BlockAllocationTableRegion[2] && regionTableEntry.guid.Data4 == Common.BlockAllocationTableRegion[3])
                bResult = true;

            return bResult;
        }

        /// <summary>
        /// The try/catch only logs, so a comparison failure counts as no match.
        /// </summary>
        private bool IsMetaDataRegion(ref RegionTableEntry regionTableEntry)
        {
            bool bResult = false;
            try
            {
                if (regionTableEntry.guid.Data1 == Common.MetaDataRegion[0] && regionTableEntry.guid.Data2 == Common.MetaDataRegion[1] &&
                    regionTableEntry.guid.Data3 == Common.MetaDataRegion[2] && regionTableEntry.guid.Data4 == Common.MetaDataRegion[3])
                    bResult = true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.StackTrace);
            }
            return bResult;
        }

        /// <summary>
        /// Parses the region table stored at 0x30000 (192 KiB) inside the 1 MiB header buffer. The
        /// header is 16 bytes, so entries start at 0x30010 and take 32 bytes each. A missing header
        /// signature, or entries that would pass the buffer end, gives null.
        /// </summary>
        private RegionTableEntry[] GetRegionTable1Entries(ref byte[] vhdxHeader)
        {
            RegionTableHeader? Region_Table1_Header = this.GetRegionTable1Header(ref vhdxHeader);

            if (!Region_Table1_Header.HasValue)
                return null;


            RegionTableEntry[] entries = null;
            uint index = 0;

            // Bound check in long arithmetic: 3 entries end at 0x30010 + 96 = 0x30070, well inside
            // 1 MiB. A corrupt count of 30,000 would end at 1,156,624 bytes and is rejected.
            if (0x30010 + (long)Region_Table1_Header.Value.EntryCount * 32 > vhdxHeader.Length)
                return null;

            // EntryCount is unsigned, so a count of zero simply produces an empty array.
            if (Region_Table1_Header.Value.EntryCount >= 0)
            {
                entries = new RegionTableEntry[Region_Table1_Header.Value.EntryCount];
                int dataIndex = 0x30010;

                while (index < Region_Table1_Header.Value.EntryCount)
                {
                    entries[index] = new RegionTableEntry();
                    entries[index].guid = new GUID();
                    // Each entry holds a 16-byte region GUID, an 8-byte file offset, a 4-byte
                    // length and 4 bytes of flags.
                    entries[index].guid.Data1 = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                    dataIndex += 4;
                    entries[index].guid.Data2 = BitConverter.ToUInt16(vhdxHeader, dataIndex);
                    dataIndex += 2;
                    entries[index].guid.Data3 = BitConverter.ToUInt16(vhdxHeader, dataIndex);
                    dataIndex += 2;
                    entries[index].guid.Data4 = BitConverter.ToUInt64(vhdxHeader, dataIndex);
                    dataIndex += 8;

                    entries[index].fileOffset = BitConverter.ToUInt64(vhdxHeader, dataIndex);
                    dataIndex += 8;

                    entries[index].Length = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                    dataIndex += 4;

                    UInt32 Req = 1;
                    UInt32 resn = 31;

                    entries[index].Required = BitConverter.ToUInt32(vhdxHeader, dataIndex) & Req;
                    entries[index].Required = BitConverter.ToUInt32(vhdxHeader, dataIndex) & resn;

                    dataIndex += 4;
                    index++;
                }
            }

            return entries;
        }

        /// <summary>
        /// Reads the 16-byte region table header at 0x30000: signature, checksum, entry count and a
        /// reserved word. A signature other than the fixed constant returns null.
        /// </summary>
        private RegionTableHeader? GetRegionTable1Header(ref byte[] vhdxHeader)
        {
            RegionTableHeader Region_Table1_Header;

            Region_Table1_Header = new RegionTableHeader();


            int dataIndex = 0x30000;
            Region_Table1_Header.Signature = BitConverter.ToUInt32(vhdxHeader, dataIndex);
            if (!(0x69676572 == Region_Table1_Header.Signature))
                return null;
            else
            {
                dataIndex += 4;
                Region_Table1_Header.Checksum = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                dataIndex += 4;
                Region_Table1_Header.EntryCount = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                dataIndex += 4;
                Region_Table1_Header.Reserved = BitConverter.ToUInt32(vhdxHeader, dataIndex);
            }

            return Region_Table1_Header;
        }

        /// <summary>
        /// Parses the second region table copy at 0x40000 (256 KiB), with the same 32-byte entry
        /// layout and bounds rule as table 1.
        /// </summary>
        private RegionTableEntry[] GetRegionTable2Entries(ref byte[] vhdxHeader)
        {
            RegionTableHeader? Region_Table2_Header = this.GetRegionTable2Header(ref vhdxHeader);

            if (!Region_Table2_Header.HasValue)
                return null;


            RegionTableEntry[] entries = null;
            uint index = 0;

            if (0x40010 + (long)Region_Table2_Header.Value.EntryCount * 32 > vhdxHeader.Length)
                return null;

            if (Region_Table2_Header.Value.EntryCount >= 0)
            {
                entries = new RegionTableEntry[Region_Table2_Header.Value.EntryCount];
                int dataIndex = 0x40010;

                while (index < Region_Table2_Header.Value.EntryCount)
                {
                    entries[index] = new RegionTableEntry();
                    entries[index].guid = new GUID();
                    entries[index].guid.Data1 = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                    dataIndex += 4;
                    entries[index].guid.Data2 = BitConverter.ToUInt16(vhdxHeader, dataIndex);
                    dataIndex += 2;
                    entries[index].guid.Data3 = BitConverter.ToUInt16(vhdxHeader, dataIndex);
                    dataIndex += 2;
                    entries[index].guid.Data4 = BitConverter.ToUInt64(vhdxHeader, dataIndex);
                    dataIndex += 8;

                    entries[index].fileOffset = BitConverter.ToUInt64(vhdxHeader, dataIndex);
                    dataIndex += 8;

                    entries[index].Length = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                    dataIndex += 4;

                    UInt32 Req = 1;
                    UInt32 resn = 31;

                    entries[index].Required = BitConverter.ToUInt32(vhdxHeader, dataIndex) & Req;
                    entries[index].Required = BitConverter.ToUInt32(vhdxHeader, dataIndex) & resn;

                    dataIndex += 4;
                    index++;
                }
            }

            return entries;
        }

        /// <summary>
        /// Header of the second region table, read the same way as table 1's header.
        /// </summary>
        private RegionTableHeader? GetRegionTable2Header(ref byte[] vhdxHeader)
        {
            RegionTableHeader Region_Table2_Header;

            Region_Table2_Header = new RegionTableHeader();


            int dataIndex = 0x40000;
            Region_Table2_Header.Signature = BitConverter.ToUInt32(vhdxHeader, dataIndex);
            if (!(0x69676572 == Region_Table2_Header.Signature))
                return null;
            else
            {
                dataIndex += 4;
                Region_Table2_Header.Checksum = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                dataIndex += 4;
                Region_Table2_Header.EntryCount = BitConverter.ToUInt32(vhdxHeader, dataIndex);
                dataIndex += 4;
                Region_Table2_Header.Reserved = BitConverter.ToUInt32(vhdxHeader, dataIndex);
            }

            return Region_Table2_Header;
        }

        /// <summary>
        /// Reads the first 1 MiB of the image, which holds the file identifier, headers and region
        /// tables, and checks the file signature. A read shorter than 1 MiB, or a missing
        /// signature, throws PossiblyCorruptFileException, so callers never see false.
        /// </summary>
        private bool ReadVHDXHeader(out byte[] VHDXHeader)
        {
            VHDXHeader = null;
            bool bResult = false;
           
            SysReaderInstance.Read(out VHDXHeader, 0, (1024 * 1024)); // Read 1MB Data // Since The VHDX Header SIze will be 1MB
            if (VHDXHeader.Length == (1024 * 1024))
            {
                if (this.IsFileIdentifierFound(ref VHDXHeader))
                {
                    FileIdentifier? FIdentifier = this.GetFileIdentifier(ref VHDXHeader);

                    bResult = true;
                }
            }

            if (!bResult)
                throw new PossiblyCorruptFileException(Common.HeaderNotFoundExceptionMessage,Common.HeaderSignatureNotFound);

            return bResult;
        }

        /// <summary>
        /// Splits the file identifier into its 8-byte signature and the 512-byte creator field that
        /// follows; it returns null for an empty buffer.
        /// </summary>
        private FileIdentifier? GetFileIdentifier(ref byte[] VHDXHeader)
        {
            if (VHDXHeader != null && VHDXHeader.Length != 0)
            {
                int index = 0;
                FileIdentifier FI;
                FI = new FileIdentifier();
                FI.Signature = BitConverter.ToUInt64(VHDXHeader, 0);
                index += 8;
                int amt = 512;
                FI.Creator = new byte[amt];
                Array.Copy(VHDXHeader, index, FI.Creator, 0, amt);
                return FI;
            }
            else
                return null;
        }

        /// <summary>
        /// Compares the first eight bytes, read as a little-endian ulong, with the VHDX file
        /// signature constant.
        /// </summary>
        private bool IsFileIdentifierFound(ref byte[] VHDXHeader)
        {
            bool bResult = false;

            if (VHDXHeader != null && VHDXHeader.Length != 0)
            {
                UInt64 sign = BitConverter.ToUInt64(VHDXHeader, 0);
                if (sign == 0x656C696678646876) // vhdxfilesignature
                    bResult = true;
            }

            return bResult;
        }


        /// <summary>
        /// Finds the partitions of a fixed or dynamic image from its first payload block. It parses
        /// MBR or GPT entries, probes for lost partitions, drops extended containers, and falls
        /// back to a single RAW partition when nothing is left. Finally it builds a file-system
        /// reader per partition. Differencing images, and images whose first BAT entry is not fully
        /// present, return false with a null table.
        /// </summary>
        private bool ReadPartitionTable(out TORTEZA.FileSystemItems.PartitionInfo[] partitionTable, out Dictionary<string, TORTEZA.FileSystemReader.IFileSystemReader> fileSystemReaders,PrinoVex.IO.SysReader sysReaderInstance)
        {
            bool bResult = false;
            partitionTable = null;
            // The caller passes _fileSystemReaders here, so this null clears the field as well;
            // RAWPartitions and ReadPartialInformation then fill it again.
            fileSystemReaders = null;

            if (CurrentVHDXType == VHDXTypeEnum.Fixed || CurrentVHDXType == VHDXTypeEnum.Dynamic)
            {
                if (_blockAllocationTable != null && _blockAllocationTable.Length != 0)
                {
                    // State 6 marks a payload block fully present in the file. Any other state,
                    // such as an unallocated first block, ends discovery with no partitions.
                    if (_blockAllocationTable[0].State == 6)
                    {
                        byte[] dataBuffer = null;

                        // Reads the entire first payload block, so the MBR, a GPT header and its
                        // entry array all land in one buffer. A read that comes back shorter than
                        // a block ends discovery.
                        bResult = SysReaderInstance.Read(out dataBuffer, _blockAllocationTable[0].FileOffsetInMB, (int)_fileParameters.Value.BlockSize);

                        if (dataBuffer != null && dataBuffer.Length == (int)_fileParameters.Value.BlockSize)
                        {
                            List<TORTEZA.FileSystemItems.PartitionInfo> PartitionTable = null;
                            // Parses the MBR in the first sector and any nested extended tables.
                            // It also creates _partitionOffsets, which the lost-partition probe
                            // below relies on.
                            bResult = ReadPartitions(0, ref dataBuffer, out PartitionTable, null, 0);

                            // Probes fixed sector offsets for file systems whose boot sectors are
                            // present but not listed; those found are appended with the label
                            // Lost-Partition.
                            ReadDeletedPartitions(sysReaderInstance,ref PartitionTable, _blockAllocationTable[0].FileOffsetInMB);

                            #region FileSystem Detection

                            // Extended-partition containers were needed only to reach the logical
                            // partitions inside them, and carry no file system of their own.
                            PartitionTable = RemoveAllExtendedPartitionsIfAny(PartitionTable);

                            // The null-conditional operator makes a null table count as empty,
                            // which sends it to the RAW fallback.
                            if (PartitionTable?.Count > 0)
                            {
                                bResult = true;
                            }
                            else
                            {
                                try
                                {
                                    Logger.Error("Unable To Detect FileSystem or Partition Schem :");
                                    // Exposes the whole virtual disk as one partition, so its data
                                    // can still be read without a recognised layout.
                                    bResult = RAWPartitions(ref PartitionTable, sysReaderInstance, dataBuffer);

                                }

                                catch (Exception ex)
                                {
                                    Logger.Error(ex.StackTrace);
                                    Logger.Error(ex);
                                }
                            }
                            #endregion

                            // Only a non-empty table gets readers. The array written to
                            // partitionTable lands in _patitionTable through the out aliasing
                            // before any reader is built.
                            if (bResult && PartitionTable != null && PartitionTable.Count > 0)
                            {
                                partitionTable = PartitionTable.ToArray();

                                // Creates and registers a reader for each partition. Its result is
                                // true unless it throws, in which case the constructor keeps the
                                // table already written.
                                bResult = ReadPartialInformation(ref partitionTable, out fileSystemReaders, SysReaderInstance);

                            }
                        }
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Registers the whole virtual disk as one partition at offset 0, with file system type
        /// None, a 4096-byte cluster size and the first block as its boot sector, served by a
        /// RAWReader. The reader is stored under a fresh GUID, so ReadPartialInformation, which
        /// skips type None, leaves that registration alone.
        /// </summary>
        private bool RAWPartitions(ref List<PartitionInfo> partitionTable, IO.SysReader p_sysStorageReaderInstance, byte[] dataBuffer)
        {

            PartitionInfo pInfo = new PartitionInfo();
            long p_lngOffset = 0;
            long p_lngOffsetInSectors = 0;
            string readerId = Guid.NewGuid().ToString();
            try
            {
                pInfo.FileSystemType = FileSystemType.None;
                pInfo.TotalSpace = (long)_virtualDiskSize; // the virtual disk, not the image file
                pInfo.BootSector = dataBuffer;
                pInfo.Offset = p_lngOffset;
                pInfo.OffsetInSectors = p_lngOffsetInSectors;
                pInfo.PartitionID = new PartitionId(readerId, "0");
                pInfo.PartitionLabel = Common.DefaultPartitionLabel;
                pInfo.PartitionLetter = "RAW";
                // No boot sector describes the cluster size here, so a fixed 4096 bytes is used.
                pInfo.BytesPerCluster = 4096;

                RAWReader diskReader = new RAWReader(this, pInfo, p_sysStorageReaderInstance);
                if (partitionTable == null) partitionTable = new List<PartitionInfo>();
                if (_fileSystemReaders == null) _fileSystemReaders = new Dictionary<string, TORTEZA.FileSystemReader.IFileSystemReader>();
                if (_partitionOffsets == null) _partitionOffsets = new HashSet<long>();

                _fileSystemReaders.Add(readerId, diskReader);
                _partitionOffsets.Add(pInfo.Offset);
                partitionTable.Add(pInfo);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
                Logger.Error("Error while reading RAW Partition form Corrupted boot sector");
            }
            return false;
        }

        /// <summary>
        /// Runs the lost-partition probe from two fixed start sectors, 128 and 2048 (byte offsets
        /// 65,536 and 1,048,576). Each probe runs in its own try block, so a failure at one start
        /// does not stop the other.
        /// </summary>
        private void ReadDeletedPartitions(SysReader sysReaderInstance, ref List<PartitionInfo> partitionTable,long p_MBROffsetInVHDX)
        {
            bool bResult = false;

            List<long> nextProbablePartitionOffsetsInSector = new List<long>(2);
            nextProbablePartitionOffsetsInSector.Add(128);
            nextProbablePartitionOffsetsInSector.Add(2048);

            foreach (long nextProbableOffsetInSector in nextProbablePartitionOffsetsInSector)
            {
                try
                {
                    // Probes from this sector onward and appends whatever it finds to
                    // partitionTable.
                    CheckForDeletedPartitions(sysReaderInstance, nextProbableOffsetInSector, ref partitionTable);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Looks for a boot sector at the given sector. For each recognised file system it records
        /// the partition if new and jumps past its end to look for the next one. A sector with only
        /// the 0x55 0xAA boot signature makes the probe step forward by growing strides; a sector
        /// with no signature at all ends the probe.
        /// </summary>
        private void CheckForDeletedPartitions(SysReader sysReaderInstance, long nextProbablePartitionOffsetInSector, ref List<PartitionInfo> partitionTable)
        {
            long offset = 0;
            long incrementAmt = 0;
            bool maybeMore = false;
            offset = nextProbablePartitionOffsetInSector * 512;
            PartitionInfo tempPartitionInfo = new PartitionInfo();
            do
            {
                byte[] tempBuffer = null;

                // The 512-byte sector is read through the BAT mapping. The buffer is handed back
                // only when a file-system signature or the boot signature is present.
                if (IsFileSystemRecord(offset, sysReaderInstance, ref tempBuffer))
                {
                    // ObtainFileSystemTypeFromSignature returns None when the sector carries just
                    // the boot signature.
                    tempPartitionInfo.FileSystemType = (FileSystemType)(ObtainFileSystemTypeFromSignature(tempBuffer));

                    if (tempPartitionInfo.FileSystemType == FileSystemType.None)
                    {
                        // The stride grows by 1 MiB each time, so from 1 MiB the probe moves to 2
                        // MiB, then 4 MiB, then 7 MiB. The continue jumps to the while test, which
                        // repeats because maybeMore is still false.
                        incrementAmt += 1024 * 1024;
                        offset += incrementAmt;
                        continue;
                    }
                    tempPartitionInfo.BootSector = tempBuffer;
                    tempPartitionInfo.OffsetInSectors = offset / 512;
                    tempPartitionInfo.Offset = offset;
                    // The size comes from the boot sector's own sector count, so a partition
                    // missing from the MBR still gets a length.
                    tempPartitionInfo.TotalSpace = this.ObtainTotalSizeFromRecord(tempPartitionInfo.BootSector, tempPartitionInfo.FileSystemType);
                    // Without a size there is no way to jump past this partition, so the probe
                    // stops.
                    if (tempPartitionInfo.TotalSpace == 0)
                        return;

                    // Offsets already known from the MBR or an earlier probe are not added again,
                    // but the probe still jumps past them.
                    if (!_partitionOffsets.Contains(tempPartitionInfo.Offset))
                    {
                        tempPartitionInfo.PartitionLabelWMI = "Lost-Partition";
                        _partitionOffsets.Add(tempPartitionInfo.Offset);
                        if (partitionTable == null) partitionTable = new List<PartitionInfo>();
                        partitionTable.Add(tempPartitionInfo);
                    }
                    // Next sector to probe: a partition at sector 2048 holding 204,800 sectors
                    // sends the probe to sector 206,848.
                    nextProbablePartitionOffsetInSector = tempPartitionInfo.OffsetInSectors + (tempPartitionInfo.TotalSpace / 512);
                    maybeMore = true;
                    break;
                }

                // A sector with neither kind of signature ends the probe.
                break;
            } while (maybeMore == false); // the loop goes round again only after the step past a boot sector of no known file system
            // Recursion continues the chain one partition at a time, and each level allocates a
            // fresh PartitionInfo.
            if (maybeMore == true)
                CheckForDeletedPartitions(sysReaderInstance, nextProbablePartitionOffsetInSector, ref partitionTable);
        }

        /// <summary>
        /// Derives a volume size in bytes from a boot sector, always multiplying a sector count by
        /// 512 regardless of the sector size recorded in the boot sector. File-system types outside
        /// the four handled give 0, which ends the lost-partition probe.
        /// </summary>
        private long ObtainTotalSizeFromRecord(byte[] p_byteDataBuffer, FileSystemType p_objSystemType)
        {
            long lngResult = 0;
            int intOffset = 0;

            if (p_byteDataBuffer != null)
            {
                if (p_objSystemType == FileSystemType.NTFS)
                {
                    intOffset = 0x28;
                    lngResult = BitConverter.ToInt64(p_byteDataBuffer, intOffset);
                    // The NTFS count at 0x28 excludes one sector, so one is added: a count of
                    // 204,799 becomes 204,800 sectors, or 104,857,600 bytes.
                    lngResult++;
                }
                else if (p_objSystemType == FileSystemType.FAT32)
                {
                    intOffset = 0x20;
                    // FAT32 keeps its 32-bit total sector count at 0x20.
                    lngResult = BitConverter.ToInt32(p_byteDataBuffer, intOffset);
                }
                else if (p_objSystemType == FileSystemType.FAT12)
                {
                    intOffset = 0x20;
                    // When the 32-bit count is zero, the 16-bit count at 0x13 is used instead:
                    // 0xF000 there means 61,440 sectors, or 31,457,280 bytes.
                    lngResult = BitConverter.ToInt32(p_byteDataBuffer, intOffset);
                    if (lngResult == 0)
                        lngResult = BitConverter.ToUInt16(p_byteDataBuffer, 0x13); // a volume under 32 MiB counts its sectors here
                }
                else if (p_objSystemType == FileSystemType.exFAT)
                {
                    intOffset = 0x48;
                    // exFAT stores its volume length in sectors as a 64-bit value at 0x48.
                    lngResult = BitConverter.ToInt64(p_byteDataBuffer, intOffset);
                }

                lngResult *= 512;
            }

            return lngResult;
        }

        /// <summary>
        /// Checks NTFS, exFAT, FAT16 and FAT32 signatures in that order and returns the first match
        /// as the enum's integer value, or None. A FAT16 match is reported as FAT12, which
        /// ObtainTotalSizeFromRecord then handles with its 16-bit fallback.
        /// </summary>
        private int ObtainFileSystemTypeFromSignature(byte[] p_byteDataBuffer)
        {
            int intResult = (int)FileSystemType.None;

            if (IsNTFS(p_byteDataBuffer))
            {
                intResult = (int)FileSystemType.NTFS;
            }
            else if (IsexFAT(p_byteDataBuffer))
            {
                intResult = (int)FileSystemType.exFAT;
            }
            else if (IsFAT16SignatureFound(p_byteDataBuffer))
            {
                intResult = (int)FileSystemType.FAT12;
            }
            else if (IsFAT32SignatureFound(p_byteDataBuffer))
            {
                intResult = (int)FileSystemType.FAT32;
            }

            return intResult;
        }

        /// <summary>
        /// Reads 512 bytes at a disk offset and accepts them when any FAT, exFAT or NTFS signature
        /// matches, or when bytes 510–511 hold 0x55 0xAA; only then is VolumeRecord set. A negative
        /// offset, or a reader with an empty file name, gives false without reading.
        /// </summary>
        private bool IsFileSystemRecord(long startOffset, SysReader sysReaderInstance, ref byte[] VolumeRecord)
        {
            bool bResult = false;
            if (startOffset >= 0 && sysReaderInstance != null && !sysReaderInstance.GetFileName().Equals(String.Empty))
            {

                byte[] dataBuffer = new byte[512];

                bResult = GetDataBufferFromDiskOffset(startOffset, out dataBuffer, 512);
                if ((IsFAT16SignatureFound(dataBuffer) || IsFAT32SignatureFound(dataBuffer) || IsexFATSignatureFound(dataBuffer) || IsNTFSSignatureFound(dataBuffer)) ||
                    (dataBuffer[510] == 0x55 && dataBuffer[511] == 0xAA))
                {
                    VolumeRecord = dataBuffer;
                    bResult = true;
                }
                else
                    bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// exFAT test: bytes 3 through 7 must equal a fixed five-byte name. IsexFAT performs the
        /// same comparison.
        /// </summary>
        internal bool IsexFATSignatureFound(byte[] dataBuffer)
        {
            bool bResult = false;
            if ((dataBuffer[0x3] == 0x45) && (dataBuffer[0x4] == 0x58) && (dataBuffer[0x5] == 0x46)
                    && (dataBuffer[0x6] == 0x41) && (dataBuffer[0x7] == 0x54))
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// NTFS test on bytes 3 through 6; it is identical to IsNTFSSignatureFound.
        /// </summary>
        private bool IsNTFS(byte[] dataBuffer)
        {
            if ((dataBuffer[0x3] == 0x4E) && (dataBuffer[0x4] == 0x54) && (dataBuffer[0x5] == 0x46)
                   && (dataBuffer[0x6] == 0x53))
                return true;
            else
                return false;

        }

        /// <summary>
        /// Compares bytes 0x36–0x3A with a fixed five-byte tag. Callers map a match to
        /// FileSystemType.FAT12.
        /// </summary>
        private bool IsFAT16SignatureFound(byte[] dataBuffer)
        {
            bool bResult = false;
            if ((dataBuffer[0x36] == 0x46) && (dataBuffer[0x37] == 0x41) && (dataBuffer[0x38] == 0x54)
                   && (dataBuffer[0x39] == 0x31) && (dataBuffer[0x3A] == 0x36))
                bResult = true;
            return bResult;

        }

        /// <summary>
        /// Same test as IsexFATSignatureFound. ReadPartialInformation uses it to tell exFAT from
        /// NTFS in a shared branch.
        /// </summary>
        private bool IsexFAT(byte[] dataBuffer)
        {
            if ((dataBuffer[0x3] == 0x45) && (dataBuffer[0x4] == 0x58) && (dataBuffer[0x5] == 0x46)
                   && (dataBuffer[0x6] == 0x41) && (dataBuffer[0x7] == 0x54))
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns a new list without the extended-partition containers, keeping the order. A null
        /// input gives null, and so does an empty list, which the caller treats as no partitions.
        /// </summary>
        private List<PartitionInfo> RemoveAllExtendedPartitionsIfAny(List<PartitionInfo> partitionTable)
        {
            if (partitionTable == null)
                return null;

            List<PartitionInfo> updatedPartitionTable = null;

            if (partitionTable.Count > 0)
                updatedPartitionTable = new List<PartitionInfo>();

            int Index = 0;

            while (Index < partitionTable.Count)
            {
                if ((this.IsPartitionTypeExtended(partitionTable[Index].FileSystemType)))
                {
                    Index++;
                    continue;
                }
                else
                    updatedPartitionTable.Add(partitionTable[Index]);

                Index++;
            }

            return updatedPartitionTable;
        }

        /// <summary>
        /// Parses the four 16-byte MBR entries of a sector. For the disk's own MBR, partitionInfo
        /// is null and offsets are absolute; for an extended table it is the containing partition,
        /// whose start sector is added. Accepted entries are checked against the shared
        /// _partitionOffsets set, and a protective GPT entry switches to GPT parsing. Nested
        /// extended tables are followed at the end through ReadExtendedPrimaryPartitions.
        /// </summary>
        private bool ReadPartitions(int index, ref byte[] dataBuffer, out List<TORTEZA.FileSystemItems.PartitionInfo> partitionTable, TORTEZA.FileSystemItems.PartitionInfo partitionInfo, long nextPartitionDiskOffsetFromExtended)
        {
            if (_partitionOffsets == null) _partitionOffsets = new HashSet<long>();
            bool bResult = true;
            // 450 = 446 (start of the partition table) + 4, the type byte of the first entry; the
            // loop visits 450, 466, 482 and 498.
            index += 450;
            partitionTable = null;

            // A sector without the 0x55 0xAA signature yields no entries and leaves partitionTable
            // null.
            if (this.IsBootSignatureFound(ref dataBuffer))
            {
                while (index < dataBuffer.Length && index < 512)
                {													// This while Loop is for obtaining the Partition Information; an empty entry is stepped over
                    // A type byte of zero marks an empty slot, which is skipped.
                    if (dataBuffer[index] != 0)
                    {
                        long lngOffsetBytes = 0;
                        long numOfRelSectors = 0;
                        long totalSeactors = 0;
                        int temInd = index;
                        TORTEZA.FileSystemItems.PartitionInfo tPartitionInfo = new TORTEZA.FileSystemItems.PartitionInfo();
                        // The raw MBR type byte is cast straight to FileSystemType.
                        tPartitionInfo.FileSystemType = (TORTEZA.FileSystemItems.FileSystemType)dataBuffer[temInd];
                        temInd += 4; // Skip End Address of Partition in CHS
                        // From the type byte, the relative start sector sits four bytes on and the
                        // sector count eight bytes on, at entry offsets 8 and 12.
                        numOfRelSectors = BitConverter.ToUInt32(dataBuffer, temInd);
                        temInd += 4;
                        numOfRelSectors += partitionInfo == null ? 0 : partitionInfo.OffsetInSectors;
                        // Example: an entry with start sector 2048 and 204,800 sectors in the
                        // disk's MBR gives offset 1,048,576 bytes and TotalSpace 104,857,600
                        // bytes. Inside an extended partition starting at sector 10,000,000, the
                        // same entry starts at sector 10,002,048.
                        lngOffsetBytes = numOfRelSectors * 512;
                        totalSeactors = BitConverter.ToUInt32(dataBuffer, temInd);
                        tPartitionInfo.TotalSpace = totalSeactors * 512;
                        temInd += 4;

                        if (partitionTable == null) partitionTable = new List<TORTEZA.FileSystemItems.PartitionInfo>();
                        // The start must hold a sector ending in 0x55 0xAA. The boot sector read
                        // there is stored on the entry either way.
                        if (this.IsValidPartitionOffset(lngOffsetBytes, tPartitionInfo))
                        {
                            tPartitionInfo.Offset = lngOffsetBytes;
                            tPartitionInfo.OffsetInSectors = numOfRelSectors;
                        }
                        else
                        {
                            // Resetting the type marks the entry as having no usable start sector.
                            tPartitionInfo.FileSystemType = TORTEZA.FileSystemItems.FileSystemType.None;
                        }

                        if (tPartitionInfo.FileSystemType == TORTEZA.FileSystemItems.FileSystemType.ExtendedPartition)
                        {
                            // Remembers the start sector of the most recent extended entry.
                            Extended13HBlock_OffsetInSector = tPartitionInfo.OffsetInSectors;     //Stores the extended partition offset
                        }

                        if (dataBuffer[index] == 0xEE) // 0xEE // GPT Partition Can Not have more Partitions in The MBR Entry only single Partiton Entry is seen
                        {
                            // When GPT support is enabled, the GPT header and entries are read
                            // from the same buffer and the MBR's other slots are ignored; when it
                            // is disabled, the sector yields false and no entries.
                            if (ConfigurationSettings.IsGPTSupported)
                            {
                                // GetGPTEntries needs at least 34 sectors in the buffer, which the
                                // whole first payload block passed from ReadPartitionTable
                                // provides.
                                partitionTable = GetGPTEntries(dataBuffer);
                                return (partitionTable != null && partitionTable.Count > 0) ? true : false;    // At This we are Returning Because Only GPT Partition Entry is requried in case if GPT Found
                            }
                            else
                                return false;
                        }
                        else if (dataBuffer[index] == 0x06 && ConfigurationSettings.IsFAT16Supported ||
                                    dataBuffer[index] == 0x04 ||
                                    dataBuffer[index] == 0x07 ||
                                    dataBuffer[index] == 0x0f ||
                                    dataBuffer[index] == 0x05 ||
                                    dataBuffer[index] == 0x0b ||
                                    dataBuffer[index] == 0x0c ||
                                   dataBuffer[index] == 0x0e)		// 0x07 : NTFS|FAT32
                        {
                            // A start already in _partitionOffsets ends the scan of this table at
                            // once, skipping any later entries.
                            if (_partitionOffsets.Contains(tPartitionInfo.Offset))
                            {
                                break; // This is not a valid partition that is already added
                            }
                            else
                            {
                                _partitionOffsets.Add(tPartitionInfo.Offset);
                                partitionTable.Add(tPartitionInfo);
                            }

                        }
                        else
                        {
                            // Other non-zero type bytes are logged and left out of the table.
                            Logger.Error("Unsupported File System Type ID : " + dataBuffer[index]);
                        }
                        bResult = true;
                        nextPartitionDiskOffsetFromExtended = tPartitionInfo.OffsetInSectors + totalSeactors;

                    }
                    //Incrementing the index to read More Partitions if Any //16 is the Number of bytes in the Partition Header
                    index += 16;
                }
            }

            // This loop is used for checking if there are any extended partitions that are included if Any

            bResult = this.ReadExtendedPrimaryPartitions(ref dataBuffer, ref partitionTable);

            // The return value is ReadExtendedPrimaryPartitions' result, which is true when there
            // is no table or no extended entry. ReadPartitionTable replaces it with a value based
            // on the table contents anyway.
            return bResult;
        }

        /// <summary>
        /// Reads 512 bytes at the candidate start through the BAT mapping and accepts the start
        /// when the sector ends in 0x55 0xAA. The sector is kept as the entry's boot sector even
        /// when the start is rejected.
        /// </summary>
        private bool IsValidPartitionOffset(long startOffset, PartitionInfo currentPartitionInfo)
        {
            bool bResult = false;

            if (startOffset >= 0)
            {
                byte[] dataBuffer = null;

                bResult = GetDataBufferFromDiskOffset(startOffset, out dataBuffer, 512);

                bResult = this.IsBootSignatureFound(ref dataBuffer);

                currentPartitionInfo.BootSector = dataBuffer;
            }

            return bResult;
        }

        /// <summary>
        /// Parses GPT from the first payload block: a header check at byte 512, then up to 128
        /// entries of 128 bytes starting at byte 1024, stopping at the first entry whose type GUID
        /// is all zero. Each entry then gets its boot sector and file system type. Only NTFS, FAT
        /// and exFAT entries are kept and added to _partitionOffsets; the others are logged and
        /// dropped.
        /// </summary>
        private List<PartitionInfo> GetGPTEntries(byte[] dataBuffer)
        {
            List<PartitionInfo> partitionTable = null;
            // 34 sectors = 17,408 bytes: the protective MBR, the GPT header and 32 sectors of
            // entries (128 × 128 bytes).
            if (dataBuffer != null && dataBuffer.Length >= (512 * 34))
            {
                if (this.IsGPTHeaderFound(dataBuffer))
                {
                    // GPT entries start at byte 1024, the third sector.
                    int temInd = 1024;
                    int ParitionCount = 128;
                    int iPartitionCount = 0;
                    while (temInd < dataBuffer.Length && iPartitionCount < ParitionCount)
                    {
                        if (!this.IsValidGPTPartition(dataBuffer, temInd))
                        {
                            break; // Exit The Loop if the Partition itself is not Read
                        }
                        // Skips the 16-byte type GUID and the 16-byte unique GUID to reach the
                        // first LBA.
                        temInd += 32;
                        TORTEZA.FileSystemItems.PartitionInfo tPartitionInfo = new TORTEZA.FileSystemItems.PartitionInfo();
                        tPartitionInfo.OffsetInSectors = BitConverter.ToInt64(dataBuffer, temInd);
                        temInd += 8;
                        tPartitionInfo.Offset = tPartitionInfo.OffsetInSectors * 512;
                        tPartitionInfo.PartitionID = new PartitionId();
                        tPartitionInfo.PartitionID.ReaderId = ReaderID;
                        tPartitionInfo.PartitionID.PartitionIdOrOffset = tPartitionInfo.Offset;
                        // Size comes from the inclusive last LBA: first LBA 2048 and last LBA
                        // 206,847 give (206,848 × 512) − 1,048,576 = 104,857,600 bytes.
                        tPartitionInfo.TotalSpace = ((BitConverter.ToInt64(dataBuffer, temInd) + 1) * 512) - tPartitionInfo.Offset;
                        temInd += 8;
                        // Skips the eight-byte attribute field.
                        temInd += 8;
                        byte[] name = new byte[72];
                        Array.Copy(dataBuffer, temInd, name, 0, 72);
                        // The 72-byte name is UTF-16, and its padding NULs are removed.
                        tPartitionInfo.PartitionLabel = System.Text.Encoding.Unicode.GetString(name);
                        tPartitionInfo.PartitionLabel = tPartitionInfo.PartitionLabel.Replace("\0", string.Empty);
                        if (partitionTable == null) partitionTable = new List<PartitionInfo>();
                        partitionTable.Add(tPartitionInfo);
                        temInd += 72;
                        iPartitionCount++;
                    }
                }
            }
            // A second pass keeps only partitions whose boot sector names a supported file system;
            // FAT16X also needs FAT16 support enabled.
            if (partitionTable != null && partitionTable.Count > 0)
            {
                List<PartitionInfo> processedPartitionTable = new List<PartitionInfo>();
                for (int i = 0; i < partitionTable.Count; i++)
                {
                    PartitionInfo pPartitionInfo = partitionTable[i];
                    // ReadBootSector sets the type from the partition's boot sector, since a GPT
                    // entry carries no MBR type byte.
                    this.ReadBootSector(ref pPartitionInfo);
                    if ((pPartitionInfo.FileSystemType == FileSystemType.NTFS ||
                        pPartitionInfo.FileSystemType == FileSystemType.FAT32 ||
                        pPartitionInfo.FileSystemType == FileSystemType.FAT16 ||
                        pPartitionInfo.FileSystemType == FileSystemType.FAT12 ||
                        (pPartitionInfo.FileSystemType == FileSystemType.FAT16X && ConfigurationSettings.IsFAT16Supported)) ||
                        pPartitionInfo.FileSystemType == FileSystemType.exFAT)
                    {
                        _partitionOffsets.Add(pPartitionInfo.Offset);
                        processedPartitionTable.Add(pPartitionInfo);
                    }
                    else
                        Logger.Error("Unsupported FSType : " + pPartitionInfo.FileSystemType.ToString());
                }
                partitionTable = processedPartitionTable;
            }

            return partitionTable;
        }

        /// <summary>
        /// Reads the partition's first sector through the BAT mapping and records the sector size,
        /// the sectors per cluster and their product. It sets BootSector and FileSystemType only
        /// when a known signature is found; the geometry fields are filled even when no signature
        /// matches.
        /// </summary>
        private bool ReadBootSector(ref TORTEZA.FileSystemItems.PartitionInfo partitionInfo)
        {
            bool bResult = false;

            long diskOffset = partitionInfo.Offset;

            byte[] dataBuffer = null;

            bResult = this.GetDataBufferFromDiskOffset(diskOffset, out dataBuffer, 512);

            if (bResult && dataBuffer != null && dataBuffer.Length == 512)
            {
                partitionInfo.BytesPerSectors = BitConverter.ToUInt16(dataBuffer, 0x0B);
                partitionInfo.SectorsPerCluster = dataBuffer[0x0D];
                // Example: 512 bytes per sector and 8 sectors per cluster give 4096-byte clusters.
                partitionInfo.BytesPerCluster = (partitionInfo.BytesPerSectors * partitionInfo.SectorsPerCluster);

                FileSystemType? fileSystemType = this.GetFileSystemType(dataBuffer);

                if (fileSystemType.HasValue)
                {
                    partitionInfo.BootSector = dataBuffer;

                    partitionInfo.FileSystemType = fileSystemType.Value;
                }

            }
            return bResult;
        }

        /// <summary>
        /// Tests in the order NTFS, FAT32, FAT16, exFAT. A FAT16 match is reported as FAT12, and no
        /// match gives null, so the caller keeps the existing type.
        /// </summary>
        private FileSystemType? GetFileSystemType(byte[] dataBuffer)
        {
            FileSystemType? fsType = null;

            if (this.IsNTFSSignatureFound(dataBuffer))
                fsType = FileSystemType.NTFS;
            else if (this.IsFAT32SignatureFound(dataBuffer))
                fsType = FileSystemType.FAT32;
            else if (this.IsFAT16SignatureFound(dataBuffer))
                fsType = FileSystemType.FAT12;
            else if (this.IsexFATSignatureFound(dataBuffer))
                fsType = FileSystemType.exFAT;

            return fsType;
        }

        /// <summary>
        /// NTFS test on bytes 3 through 6 against a fixed tag.
        /// </summary>
        private bool IsNTFSSignatureFound(byte[] dataBuffer)
        {

            bool bResult = false;
            if ((dataBuffer[0x3] == 0x4E) && (dataBuffer[0x4] == 0x54) && (dataBuffer[0x5] == 0x46)
                   && (dataBuffer[0x6] == 0x53))
                bResult = true;

            return bResult;
        }

        /// <summary>
        /// FAT32 test on bytes 0x52–0x56 against a fixed five-byte tag.
        /// </summary>
        private bool IsFAT32SignatureFound(byte[] dataBuffer)
        {
            bool bResult = false;
            if ((dataBuffer[0x52] == 0x46) && (dataBuffer[0x53] == 0x41) && (dataBuffer[0x54] == 0x54)
                   && (dataBuffer[0x55] == 0x33) && (dataBuffer[0x56] == 0x32))
                bResult = true;
            return bResult;
        }

        /// <summary>
        /// Compares the eight bytes at 512–519, the start of the sector after the MBR, with the GPT
        /// header signature.
        /// </summary>
        private bool IsGPTHeaderFound(byte[] dataBuffer)
        {
            bool bResult = false;

            if ((dataBuffer[512] == 0x45) && (dataBuffer[0x201] == 0x46) && (dataBuffer[0x202] == 0x49) &&
                (dataBuffer[0x203] == 0x20) && (dataBuffer[0x204] == 0x50) && (dataBuffer[0x205] == 0x41) &&
                (dataBuffer[0x206] == 0x52) && (dataBuffer[0x207] == 0x54))
                bResult = true;

            return bResult;
        }

        /// <summary>
        /// An entry whose 16-byte type GUID is all zero is unused and ends the entry walk.
        /// </summary>
        private bool IsValidGPTPartition(byte[] dataBuffer, int startIndex)
        {
            bool bResult = true;
            if (dataBuffer[startIndex] == 0x00 && dataBuffer[startIndex + 1] == 0x00 && dataBuffer[startIndex + 2] == 0x00 &&
                dataBuffer[startIndex + 3] == 0x00 && dataBuffer[startIndex + 4] == 0x00 && dataBuffer[startIndex + 5] == 0x00 &&
                dataBuffer[startIndex + 6] == 0x00 && dataBuffer[startIndex + 7] == 0x00 && dataBuffer[startIndex + 8] == 0x00 &&
                dataBuffer[startIndex + 9] == 0x00 && dataBuffer[startIndex + 10] == 0x00 && dataBuffer[startIndex + 11] == 0x00 &&
            dataBuffer[startIndex + 12] == 0x00 && dataBuffer[startIndex + 13] == 0x00 && dataBuffer[startIndex + 14] == 0x00 &&
            dataBuffer[startIndex + 15] == 0x00)
                bResult = false;
            return bResult;
        }

        /// <summary>
        /// For each extended entry in partitionTable, reads the extended boot record at its start
        /// and parses it with ReadPartitions, passing the entry as parent so that logical offsets
        /// become absolute. The entries collected in extendedPartitionTable are appended to
        /// partitionTable. A null or empty table returns true without any work.
        /// </summary>
        private bool ReadExtendedPrimaryPartitions(ref byte[] buffer, ref List<PartitionInfo> partitionTable)
        {
            bool bResult = true;

            if (partitionTable == null || partitionTable.Count == 0)
                return bResult;

            List<PartitionInfo> extendedPartitionTable = null;

            for (int index = 0; index < partitionTable.Count; index++)
            {
                if (this.IsPartitionTypeExtended(partitionTable[index].FileSystemType))
                {
                    buffer = null;

                    // The extended boot record is one 512-byte sector at the container's start.
                    bResult = GetDataBufferFromDiskOffset(partitionTable[index].Offset, out buffer, 512);

                    if (bResult && this.IsBootSignatureFound(ref buffer))
                    {
                        // This nested call recurses into ReadExtendedPrimaryPartitions for its own
                        // table, so chained extended tables are followed.
                        bResult = this.ReadPartitions(0, ref buffer, out extendedPartitionTable, partitionTable[index], 0);
                    }
                }
            }

            if (extendedPartitionTable != null && extendedPartitionTable.Count > 0)
            {

                // Entries are taken from the end of the list, so they are appended in reverse
                // order of discovery.
                while (extendedPartitionTable.Count > 0)
                {
                    PartitionInfo pInfo = extendedPartitionTable[extendedPartitionTable.Count - 1];
                    partitionTable.Add(pInfo);
                    extendedPartitionTable.RemoveAt(extendedPartitionTable.Count - 1);
                }
            }

            return bResult;
        }

        /// <summary>
        /// Both extended-partition enum values count as containers.
        /// </summary>
        private bool IsPartitionTypeExtended(FileSystemType type)
        {
            bool bResult = false;

            if (type == FileSystemType.ExtendedPartition || type == FileSystemType.Extended)
                bResult = true;

            return bResult;
        }

        /// <summary>
        /// Builds a table from the MBR slots of a sector that has the boot signature and no
        /// protective GPT entry, then creates file-system readers for it. Slots are read in order
        /// up to the count of non-empty type bytes, and each offset is the start sector × 512.
        /// </summary>
        private PartitionInfo[] GetPartitionTable(ref byte[] dataBuffer, out Dictionary<string, TORTEZA.FileSystemReader.IFileSystemReader> fileSystemReaders, SysReader sysReaderInstance)
        {
            PartitionInfo[] partitionTable = null;

            fileSystemReaders = null;

            if (IsBootSignatureFound(ref dataBuffer))
            {
                if (!IsGPTFound(ref dataBuffer))
                {
                    short partitionCount = this.GetPartitionCount(ref dataBuffer);

                    if (partitionCount > 0)
                    {
                        partitionTable = new PartitionInfo[partitionCount];

                        short index = 0;
                        // Walks the 16-byte entry at 446: the status byte and start CHS bring the
                        // index to 450 (type), the end CHS to 454 (start sector), then 458 (sector
                        // count), and 462 is the next entry.
                        int bufferReadIndex = 446;
                        while (index < partitionCount)
                        {
                            partitionTable[index] = new PartitionInfo();

                            bufferReadIndex++;
                            bufferReadIndex += 3;//Skip Start Address of Partition in CHS

                            partitionTable[index].FileSystemType = (FileSystemType)dataBuffer[bufferReadIndex];

                            bufferReadIndex++;

                            bufferReadIndex += 3;//Skip End Address of Partition in CHS

                            partitionTable[index].OffsetInSectors = BitConverter.ToUInt32(dataBuffer, bufferReadIndex);
                            bufferReadIndex += 4;

                            partitionTable[index].Offset = partitionTable[index].OffsetInSectors * 512;

                            // uint × int is computed as long in C#, so sizes above 4 GiB do not
                            // wrap.
                            partitionTable[index].TotalSpace = BitConverter.ToUInt32(dataBuffer, bufferReadIndex) * 512;
                            bufferReadIndex += 4;

                            index++;
                        }

                        ReadPartialInformation(ref partitionTable, out fileSystemReaders, SysReaderInstance);
                    }
                }
            }

            return partitionTable;
        }

        /// <summary>
        /// Gives each recognised partition a PartitionID built from this reader's ReaderID and the
        /// partition offset, and creates the matching reader (NTFS, exFAT, FAT32 or FAT16). It lets
        /// that reader fill in partition details, registers it, and sets the label to the image's
        /// file name. Entries of type None and extended containers get no reader.
        /// </summary>
        private bool ReadPartialInformation(ref PartitionInfo[] partitionTable, out Dictionary<string, TORTEZA.FileSystemReader.IFileSystemReader> fileSystemReaders, SysReader sysReader)
        {
            bool bResult = true;
            // Starts from the existing dictionary, so a RAW reader added earlier is kept; when
            // ReadPartitionTable is the caller, this out parameter aliases _fileSystemReaders.
            fileSystemReaders = _fileSystemReaders;
            if (partitionTable != null && partitionTable.Length != 0)
            {
                if (fileSystemReaders == null) fileSystemReaders = new Dictionary<string, TORTEZA.FileSystemReader.IFileSystemReader>();

                for (int index = 0; index < partitionTable.Length; index++)
                {
                    if (partitionTable[index].FileSystemType == FileSystemType.None) continue; // the RAW disk's reader is already registered under its own ID
                    // The ID is rebuilt from ReaderID and the byte offset, replacing any ID that
                    // GetGPTEntries set.
                    partitionTable[index].PartitionID = new PartitionId(ReaderID, partitionTable[index].Offset.ToString());

                    if (this.IsPartitionTypeExtended(partitionTable[index].FileSystemType))
                    {
                        continue;
                    }
                    // Partitions typed NTFS or exFAT share one branch. The boot sector signature
                    // decides which reader is built, and a boot sector matching neither gets no
                    // reader.
                    if (FileSystemType.NTFS == partitionTable[index].FileSystemType || FileSystemType.exFAT == partitionTable[index].FileSystemType)
                    {
                        // An NTFS signature in the boot sector yields an NTFS reader even for a
                        // partition typed exFAT.
                        if (bResult && this.IsNTFSSignatureFound(partitionTable[index].BootSector))
                        {
                            NTFSReader NTFSReader = new NTFSReader(this, partitionTable[index], sysReader);

                            NTFSReader.GetPartitionInformation(ref partitionTable[index]);

                            fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, NTFSReader);
                        }
                        else if (bResult && this.IsexFAT(partitionTable[index].BootSector))
                        {
                            // The type is changed to exFAT when the boot sector carries the exFAT
                            // signature.
                            partitionTable[index].FileSystemType = FileSystemType.exFAT;
                            exFATReader NTFSReader = new exFATReader(this, partitionTable[index], sysReader);

                            NTFSReader.GetPartitionInformation(ref partitionTable[index]);

                            fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, NTFSReader);
                        }
                    }
                    else if (FileSystemType.FAT32 == partitionTable[index].FileSystemType || FileSystemType.FAT32X == partitionTable[index].FileSystemType)
                    {
                        // GetPartitionInformation receives the array element by ref, so the reader
                        // can update the table entry itself.
                        FAT32Reader FAT32Reader = new FAT32Reader(this, partitionTable[index], sysReader);

                        FAT32Reader.GetPartitionInformation(ref partitionTable[index]);

                        fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, FAT32Reader);
                    }
                    else if (FileSystemType.FAT16 == partitionTable[index].FileSystemType || FileSystemType.FAT12 == partitionTable[index].FileSystemType ||
                              FileSystemType.FAT16X == partitionTable[index].FileSystemType)
                    {
                        // FAT12, FAT16 and FAT16X partitions all use FAT16Reader.
                        FAT16Reader FAT16Reader = new FAT16Reader(this, partitionTable[index], sysReader);

                        FAT16Reader.GetPartitionInformation(ref partitionTable[index]);

                        fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, FAT16Reader);
                    }

                    try
                    {
                        // The label is set to the image's file name for every partition that
                        // reaches this point, replacing labels such as GPT names.
                        string viewName = Path.GetFileName(FilePath);
                        partitionTable[index].PartitionLabel = viewName;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                    }
                }
            }

            return bResult;
        }

        /// <summary>
        /// Counts the MBR slots whose type byte (at 0x1C2, 0x1D2, 0x1E2 or 0x1F2) is non-zero; a
        /// buffer shorter than 512 bytes counts as zero slots.
        /// </summary>
        private short GetPartitionCount(ref byte[] buffer)
        {
            short count = 0;

            if (buffer != null && buffer.Length >= 512)
            {
                if (buffer[0x1C2] != 0x00)
                    count++;
                if (buffer[0x1D2] != 0x00)
                    count++;
                if (buffer[0x1E2] != 0x00)
                    count++;
                if (buffer[0x1F2] != 0x00)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// True when the first MBR slot's type byte is 0xEE, the protective GPT marker.
        /// </summary>
        private bool IsGPTFound(ref byte[] dataBuffer)
        {
            bool bResult = false;

            if (dataBuffer != null && dataBuffer.Length >= 512)
            {
                if (dataBuffer[0x1C2] == 0xEE)
                    bResult = true;
            }
            return bResult;
        }

        /// <summary>
        /// Raises ePartitionFound for each table entry; the constructor guarantees the table is
        /// non-null.
        /// </summary>
        public void RaisePartitionEvents()
        {
            foreach (PartitionInfo pPartitionInfo in _patitionTable)
            {
                if (this.ePartitionFound != null) this.ePartitionFound(pPartitionInfo);
            }
        }

        /// <summary>
        /// Same as RaisePartitionEvents, but for a given table; returns true when the table has at
        /// least one entry.
        /// </summary>
        private bool RaisePartitionFoundEvents(PartitionInfo[] partitionTable)
        {
            bool bResult = false;

            if (partitionTable != null)
            {
                for (int index = 0; index < partitionTable.Length; index++)
                {
                    if (this.ePartitionFound != null) ePartitionFound(partitionTable[index]);
                    bResult = true;
                }
            }

            return bResult;
        }

        #region FileSystem read New

        /// <summary>
        /// Reads a file's data by finding the file-system reader under the parent folder's
        /// PartitionID.ReaderId and dispatching on its type; the file record comes from the
        /// database through GetFile. RAWReader shares the FAT32 path. Any exception, including a
        /// missing reader key, is logged and gives -1.
        /// </summary>
        public Int32 Read(FileID p_objFileID, out byte[] p_btBuffer, Int64 p_lngOffset, Int32 p_intSize)
        {
            int iRet = -1;
            p_btBuffer = null;

            try
            {
                // The indexer throws KeyNotFoundException for an unknown ID, and the catch turns
                // that into -1.
                TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader = _fileSystemReaders[p_objFileID.ParentFolderID.PartitionID.ReaderId];

                if (fileSystemReader is NTFSReader)
                {
                    iRet = ReadFromNTFS(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }
                else if (fileSystemReader is FAT32Reader || fileSystemReader is RAWReader) // a carved file of a RAW disk is read from its runs as a FAT32 file is
                {
                    iRet = ReadFromFAT32(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }
                else if (fileSystemReader is FAT16Reader)
                {
                    iRet = ReadFromFAT16(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                }
                else if (fileSystemReader is exFATReader)
                {
                    iRet = ReadFromexFAT(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
                } 
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return iRet;
        }

        /// <summary>
        /// Same dispatch as the other overload, but each helper looks the file up by the given path
        /// instead of by partition ID.
        /// </summary>
        public Int32 Read(FileID p_objFileID, out byte[] p_btBuffer, Int64 p_lngOffset, Int32 p_intSize, string FilePath)
        {
            int iRet = -1;
            p_btBuffer = null;

            try
            {
                TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader = _fileSystemReaders[p_objFileID.ParentFolderID.PartitionID.ReaderId];

                if (fileSystemReader is NTFSReader)
                {
                    iRet = ReadFromNTFS(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (fileSystemReader is FAT32Reader || fileSystemReader is RAWReader)
                {
                    iRet = ReadFromFAT32(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (fileSystemReader is FAT16Reader)
                {
                    iRet = ReadFromFAT16(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (fileSystemReader is exFATReader)
                {
                    iRet = ReadFromexFAT(fileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return iRet;
        }

        /// <summary>
        /// Restores the NTFS update sequence for the first sector of a record: the array offset is
        /// read from bytes 4–5, and the entry after the sequence number replaces bytes 510–511.
        /// Example: an array offset of 0x30 copies bytes 0x32 and 0x33 there. The last two bytes of
        /// the second sector are left as read.
        /// </summary>
        private bool IsRemoveSequenceNumber(ref byte[] dataBuffer)
        {
            bool bResult = true;

            ushort val = BitConverter.ToUInt16(dataBuffer, 0X4);
            dataBuffer[510] = dataBuffer[val + 2];
            dataBuffer[511] = dataBuffer[val + 3];

            return bResult;
        }



        /// <summary>
        /// Reads an NTFS file. Resident data is cut out of its 1024-byte file record, while
        /// non-resident data is streamed by the shared SysFileIOMonitor from the file's data runs.
        /// Returns the byte count read, or -1 when the file is not found or the resident copy
        /// fails.
        /// </summary>
        private int ReadFromNTFS(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            try
            {
                NTFSReader ntfReader = currentFileSystemReader as NTFSReader;

                SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();

                // GetFile fills IsDataResident, ReaderStream and VMReaderStream from the database;
                // the branches below use ReaderStream as the record's disk offset, and
                // VMReaderStream as the start of the data or as the run list.
                sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, p_objFileID.ParentFolderID.PartitionID.PartitionIdOrOffset);

                sysFileIOMonitor.StorageReaderInstance = this;

                // Resident data lives inside the file record itself.
                if (sysFileIOMonitor.CurrentSysFile.IsDataResident)
                {
                    try
                    {
                        long lngTotalStreamSize = sysFileIOMonitor.CurrentSysFile.ActualSize;

                        long fileNodeNumber = sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber;

                        long lngOffset = (long)sysFileIOMonitor.CurrentSysFile.ReaderStream;

                        // The record is read as 1024 bytes at the ReaderStream offset through the
                        // BAT mapping.
                        bResult = this.GetDataBufferFromDiskOffset(lngOffset, out p_btBuffer, 1024);

                        IsRemoveSequenceNumber(ref p_btBuffer);

                        byte[] exactDataBuffer = new byte[lngTotalStreamSize];

                        // VMReaderStream gives the data's start within the record: data at 0x118
                        // with ActualSize 100 copies record bytes 0x118–0x17B.
                        Array.Copy(p_btBuffer, (long)sysFileIOMonitor.CurrentSysFile.VMReaderStream, exactDataBuffer, 0, lngTotalStreamSize);

                        p_btBuffer = exactDataBuffer;

                        iResult = p_btBuffer.Length;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Read Count:" + iResult);

                        Logger.Error("p_btBuffer.Length:" + p_btBuffer.Length);

                        iResult = -1; // the data could not be cut from the record: nothing is read
                        Logger.Error("------------if-1------------------");
                    }
                }
                else
                {
                    try
                    {
                        // A request for a different file node than the last one resets
                        // NumberOfClustersRead; repeated requests for the same file keep the
                        // count.
                        if (m_objActiveTransferFile != null)
                            if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                            {
                                m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                                NumberOfClustersRead = 0;
                            }
                        // Non-resident data is read through the NTFS reader's own SysReader.
                        bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(ntfReader.CurrentSysStorageReaderInstance,
                                                                                        sysFileIOMonitor.CurrentSysFile,
                                                                                        out p_btBuffer,
                                                                                       ref NumberOfClustersRead);
                        if (bResult)
                            iResult = p_btBuffer.Length;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Read Count:" + iResult);

                        Logger.Error("p_btBuffer.Length:" + p_btBuffer.Length);

                        // When the non-resident read throws after filling a buffer, the buffer's
                        // length is still returned.
                        iResult = p_btBuffer.Length;
                        Logger.Error("-----------else-1-------------------");
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("--------------1-----------------");
                Logger.Error(ex);
            }

            return iResult;
        }

        /// <summary>
        /// Path-based twin of the previous ReadFromNTFS; the only difference is that the file
        /// record is looked up by FilePath.
        /// </summary>
        private int ReadFromNTFS(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            try
            {
                NTFSReader ntfReader = currentFileSystemReader as NTFSReader;

                SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();

                sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, FilePath);

                sysFileIOMonitor.StorageReaderInstance = this;

                if (sysFileIOMonitor.CurrentSysFile.IsDataResident)
                {
                    try
                    {
                        long lngTotalStreamSize = sysFileIOMonitor.CurrentSysFile.ActualSize;

                        long fileNodeNumber = sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber;

                        long lngOffset = (long)sysFileIOMonitor.CurrentSysFile.ReaderStream;

                        bResult = this.GetDataBufferFromDiskOffset(lngOffset, out p_btBuffer, 1024);

                        IsRemoveSequenceNumber(ref p_btBuffer);

                        byte[] exactDataBuffer = new byte[lngTotalStreamSize];

                        Array.Copy(p_btBuffer, (long)sysFileIOMonitor.CurrentSysFile.VMReaderStream, exactDataBuffer, 0, lngTotalStreamSize);

                        p_btBuffer = exactDataBuffer;

                        iResult = p_btBuffer.Length;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Read Count:" + iResult);

                        Logger.Error("p_btBuffer.Length:" + p_btBuffer.Length);

                        iResult = -1; // the data could not be cut from the record: nothing is read

                        Logger.Error("------------if-2------------------");
                    }
                }
                else
                {
                    try
                    {
                        if (m_objActiveTransferFile != null)
                            if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                            {
                                m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                                NumberOfClustersRead = 0;
                            }

                        bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(ntfReader.CurrentSysStorageReaderInstance,
                                                                                        sysFileIOMonitor.CurrentSysFile,
                                                                                        out p_btBuffer,
                                                                                       ref NumberOfClustersRead);
                        if (bResult)
                            iResult = p_btBuffer.Length;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Read Count:" + iResult);

                        Logger.Error("p_btBuffer.Length:" + p_btBuffer.Length);

                        iResult = p_btBuffer.Length;
                        Logger.Error("-----------else-2-------------------");
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("--------------2-----------------");
                Logger.Error(ex);
            }

            return iResult;
        }

        /// <summary>
        /// FAT32 and RAW files are read only from their data runs, through this instance's
        /// SysReaderInstance. A resident file returns -1; a file GetFile cannot find throws, and
        /// Read turns that into -1.
        /// </summary>
        private int ReadFromFAT32(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            FAT32Reader fAT32Reader = currentFileSystemReader as FAT32Reader;
            SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();
            sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, p_objFileID.ParentFolderID.PartitionID.PartitionIdOrOffset);
            sysFileIOMonitor.StorageReaderInstance = this;


            if (!sysFileIOMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                // The image's own reader is used here, while the exFAT and FAT16 paths use the
                // file-system reader's CurrentSysStorageReaderInstance.
                bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(SysReaderInstance,
                                                                                sysFileIOMonitor.CurrentSysFile,
                                                                                out p_btBuffer,
                                                                               ref NumberOfClustersRead);
                if (bResult)
                    iResult = p_btBuffer.Length;
            }
            return iResult;
        }

        /// <summary>
        /// Path-based twin of the previous ReadFromFAT32.
        /// </summary>
        private int ReadFromFAT32(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            FAT32Reader fAT32Reader = currentFileSystemReader as FAT32Reader;
            SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();
            sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, FilePath);
            sysFileIOMonitor.StorageReaderInstance = this;


            if (!sysFileIOMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(SysReaderInstance,
                                                                                sysFileIOMonitor.CurrentSysFile,
                                                                                out p_btBuffer,
                                                                               ref NumberOfClustersRead);
                if (bResult)
                    iResult = p_btBuffer.Length;
            }
            return iResult;
        }

        /// <summary>
        /// exFAT files are streamed from their data runs through the exFAT reader's own SysReader;
        /// resident files give -1.
        /// </summary>
        private int ReadFromexFAT(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            exFATReader fAT32Reader = currentFileSystemReader as exFATReader;
            SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();
            sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, p_objFileID.ParentFolderID.PartitionID.PartitionIdOrOffset);
            sysFileIOMonitor.StorageReaderInstance = this;


            if (!sysFileIOMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(fAT32Reader.CurrentSysStorageReaderInstance,
                                                                                sysFileIOMonitor.CurrentSysFile,
                                                                                out p_btBuffer,
                                                                               ref NumberOfClustersRead);
                if (bResult)
                    iResult = p_btBuffer.Length;
            }
            return iResult;
        }

        /// <summary>
        /// Path-based twin of the previous ReadFromexFAT.
        /// </summary>
        private int ReadFromexFAT(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            exFATReader fAT32Reader = currentFileSystemReader as exFATReader;
            SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();
            sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, FilePath);
            sysFileIOMonitor.StorageReaderInstance = this;


            if (!sysFileIOMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(fAT32Reader.CurrentSysStorageReaderInstance,
                                                                                sysFileIOMonitor.CurrentSysFile,
                                                                                out p_btBuffer,
                                                                               ref NumberOfClustersRead);
                if (bResult)
                    iResult = p_btBuffer.Length;
            }
            return iResult;
        }

        /// <summary>
        /// FAT16 files follow the same non-resident path, through the FAT16 reader's SysReader.
        /// </summary>
        private int ReadFromFAT16(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            FAT16Reader fAT32Reader = currentFileSystemReader as FAT16Reader;
            SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();
            sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, p_objFileID.ParentFolderID.PartitionID.PartitionIdOrOffset);
            sysFileIOMonitor.StorageReaderInstance = this;


            if (!sysFileIOMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(fAT32Reader.CurrentSysStorageReaderInstance,
                                                                                sysFileIOMonitor.CurrentSysFile,
                                                                                out p_btBuffer,
                                                                               ref NumberOfClustersRead);
                if (bResult)
                    iResult = p_btBuffer.Length;
            }
            return iResult;
        }

        /// <summary>
        /// Path-based twin of the previous ReadFromFAT16.
        /// </summary>
        private int ReadFromFAT16(TORTEZA.FileSystemReader.IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bResult = true;
            int iResult = -1;
            p_btBuffer = null;

            FAT16Reader fAT32Reader = currentFileSystemReader as FAT16Reader;
            SysFileIOMonitor sysFileIOMonitor = SysFileIOMonitor.Instance();
            sysFileIOMonitor.CurrentSysFile = GetFile(p_objFileID, FilePath);
            sysFileIOMonitor.StorageReaderInstance = this;


            if (!sysFileIOMonitor.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null)
                    if (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFileIOMonitor.CurrentSysFile.FileID.FileNodeNumber)
                    {
                        m_objActiveTransferFile = sysFileIOMonitor.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                bResult = sysFileIOMonitor.GetDataBufferFromNonResidentData(fAT32Reader.CurrentSysStorageReaderInstance,
                                                                                sysFileIOMonitor.CurrentSysFile,
                                                                                out p_btBuffer,
                                                                               ref NumberOfClustersRead);
                if (bResult)
                    iResult = p_btBuffer.Length;
            }
            return iResult;
        }

        #endregion

        /// <summary>
        /// True when the buffer has at least 512 bytes and its first sector ends with 0x55 at byte
        /// 510 and 0xAA at byte 511.
        /// </summary>
        public bool IsBootSignatureFound(ref byte[] dataBuffer)
        {
            bool bResult = false;

            if (dataBuffer != null && dataBuffer.Length >= 512)
            {
                if (dataBuffer[511] == 0xAA && dataBuffer[510] == 0x55)
                    bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Maps a virtual-disk byte offset to a BAT index by skipping one interleaved bitmap entry
        /// per full chunk. With 32 MiB blocks and a ratio of 128, offset 5 GiB is block 160, and
        /// 160 + 160 / 128 gives index 161. Metadata must already have been parsed.
        /// </summary>
        public int GetBATIndex(long diskOffset)
        {
            int index = (int)((diskOffset / (long)_fileParameters.Value.BlockSize));
            index += index / _chunkRatio;

            return index;
        }

        /// <summary>
        /// Returns -1 until metadata has been parsed.
        /// </summary>
        public int GetChunckRatio()
        {
            return _chunkRatio;
        }

        /// <summary>
        /// Reads size bytes at a virtual-disk offset. Dynamic images are read block by block
        /// through the BAT, with unallocated blocks returned as zeros; fixed images are read as one
        /// run starting at the first block's file offset. An offset whose block lies outside the
        /// BAT gives false with no buffer, and other disk types get neither a read nor a buffer.
        /// </summary>
        public bool GetDataBufferFromDiskOffset(long diskOffset, out byte[] p_byteDataBuffer, int size)
        {
            bool bResult = false;
            long errIndex = -1;
            long DiskSectorNumber = -1;

            long mbOffset = 0;
            byte[] outputBuffer = new byte[size];
            byte[] dataBuffer = new byte[_blockSize];
            long BlockCnt = size;
            int outputBufferOffset = 0;
            int chunkSize = (int)size;
            p_byteDataBuffer = null;

            try
            {
                // In a dynamic image a block can sit anywhere in the file or be absent, so each
                // block goes through its own BAT entry.
                if (CurrentVHDXType == VHDXTypeEnum.Dynamic)
                {


                    // Example with 32 MiB blocks: offset 33,554,176 and size 512 take two passes,
                    // reading 256 bytes from the end of block 0 and then 256 bytes from the start
                    // of block 1.
                    while (mbOffset < size)
                    {
                        // The scratch buffer is the request size or one block, whichever is
                        // smaller; for an unallocated block it supplies the zero bytes that are
                        // copied out.
                        if (size > _fileParameters.Value.BlockSize)
                        {
                            dataBuffer = new byte[_fileParameters.Value.BlockSize];
                            chunkSize = (int)_fileParameters.Value.BlockSize;
                        }
                        else
                        {
                            dataBuffer = new byte[size];
                        }
                        if (mbOffset + chunkSize > size)
                            chunkSize = (int)(size - mbOffset);
                        chunkSize = (int)Math.Min(size - mbOffset, _fileParameters.Value.BlockSize - diskOffset % _fileParameters.Value.BlockSize); // a read stops at the end of its block
                        // GetBATIndex accounts for the bitmap entries interleaved in the table.
                        int blockIndex = GetBATIndex(diskOffset);
                        // An index past the BAT, such as one for an offset beyond the mapped disk,
                        // ends the read with no output buffer.
                        if (blockIndex > _blockAllocationTable.Length - 1 || blockIndex < 0)
                            return bResult;
                        BATEntry batEntry = this._blockAllocationTable[blockIndex];
                        // An offset of zero means the file holds no payload for this block, so
                        // that part of the output stays zero.
                        if (batEntry.FileOffsetInMB == 0)
                        {
                            Array.Copy(dataBuffer, 0, outputBuffer, outputBufferOffset, chunkSize);
                            diskOffset += chunkSize;
                            mbOffset += chunkSize;
                            outputBufferOffset += chunkSize;
                            bResult = true;
                        }
                        else
                        {
                            // Offset within the block: disk offset 40 MiB with 32 MiB blocks lies
                            // 8 MiB into block 1, and those 8 MiB are added to block 1's file
                            // offset.
                            int remainingBytesToCopy = (int)(diskOffset % _fileParameters.Value.BlockSize);
                            long vhdxoffset = this._blockAllocationTable[blockIndex].FileOffsetInMB + remainingBytesToCopy;
                            bResult = SysReaderInstance.Read(out dataBuffer, vhdxoffset, chunkSize);
                            // The cursor advances by the length actually returned, so the next
                            // pass starts exactly where this read ended.
                            Array.Copy(dataBuffer, 0, outputBuffer, outputBufferOffset, dataBuffer.Length);
                            outputBufferOffset += dataBuffer.Length;
                            diskOffset += dataBuffer.Length;
                            mbOffset += dataBuffer.Length;
                        }
                    }

                    p_byteDataBuffer = outputBuffer;
                }
                else if (CurrentVHDXType == VHDXTypeEnum.Fixed)
                {
                    // Fixed images store the payload contiguously, so the virtual offset is added
                    // to the first block's file offset: with the payload at 3 MiB, disk offset 1
                    // MiB reads from file byte 4,194,304.
                    bResult = SysReaderInstance.Read(out p_byteDataBuffer, this._blockAllocationTable[0].FileOffsetInMB + diskOffset, size);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.StackTrace);
            }

            return bResult;
        }

        /// <summary>
        /// Exposes the parsed file parameters, which are null when metadata lacked the item.
        /// </summary>
        public FileParametersStructure? GetFileParametes()
        {
            return this._fileParameters;
        }

        /// <summary>
        /// Exposes the parsed BAT array itself.
        /// </summary>
        public BATEntry[] GetBlockAllocationTable()
        {
            return this._blockAllocationTable;
        }

        /// <summary>
        /// Maps each row of the first table to a DataRunAttribute by column positions 0–7. The stop
        /// flag ends the mapping early, and a cast failure ends it with the runs mapped so far.
        /// </summary>
        private List<TORTEZA.FileSystemItems.DataRunAttribute> getAllDataRunsAttributes(DataSet dt_AllDataRunAttributes)
        {             
            List<TORTEZA.FileSystemItems.DataRunAttribute> AllDataRunAttributes = new List<TORTEZA.FileSystemItems.DataRunAttribute>();
            try
            {
                foreach (DataRow dr in dt_AllDataRunAttributes.Tables[0].Rows)
                {
                    #region This region is used to Stop Read operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects)
                    {
                        break; // Exit the read
                    }

                    #endregion

                    TORTEZA.FileSystemItems.DataRunAttribute dataRun = new TORTEZA.FileSystemItems.DataRunAttribute();
                    dataRun.Index =(long) dr[0];
                    dataRun.LogicalVCNOffsetInCluster = (long)dr[1];
                    dataRun.VCNOffset = (long)dr[2];
                    dataRun.LogicalClusterLength = (long)dr[3];
                    dataRun.ClusterLength = (long)dr[4];
                    dataRun.PreviousIndex = (long)dr[5];
                    dataRun.NextIndex = (long)dr[6];
                    dataRun.OffsetRealtiveToPreviousOperation = (TORTEZA.FileSystemItems.DataRunAttribute.Operation)dr[7];
                    AllDataRunAttributes.Add(dataRun);
                }
            }
            catch (Exception e1)
            {
                Logger.Error(e1.Message);
            }
            return AllDataRunAttributes;
        }

        /// <summary>
        /// Builds a SysFile from the database rows for a file ID, folder path and partition offset;
        /// when several rows come back, the last one read wins. For non-resident files, column 17
        /// keys a second query whose data runs replace VMReaderStream. Returns null when nothing
        /// matches; an exception returns whatever was filled before it.
        /// </summary>
        private TORTEZA.FileSystemItems.SysFile GetFile(TORTEZA.FileSystemItems.FileID p_objFileID,string FolderPath)
        {

            TORTEZA.FileSystemItems.SysFile readFile = null;
            DataSet ds = null;
            try
            {
                if (p_objFileID != null)
                {

                    // The partition is passed as its offset converted to a string.
                    DataSet dt_file = _DALInstance.getFileFromDataBase(p_objFileID,FolderPath,p_objFileID.ParentFolderID.PartitionID.PartitionIdOrOffset.ToString());

                    foreach (DataRow drfile in dt_file.Tables[0].Rows)
                    {

                        #region This region is used to Stop Read operation if the application operation is stopped explicitly

                        if (_isStopGetFolderObjects)
                        {
                            break; // Exit the read
                        }

                        #endregion

                        if (readFile == null)
                            readFile = new TORTEZA.FileSystemItems.SysFile();

                        // Column order: 0 size, 1 attributes, 2 created, 3 deleted, 4 file node, 5
                        // parent folder node, 6 partition offset, 7 reader ID, 8 folder path, 9
                        // resident flag, 10 accessed, 11 modified, 12 name, 13 VMReaderStream, 14
                        // short name, 15 size on disk, 16 ReaderStream, 17 run key.
                        readFile.ActualSize = (long)drfile[0];
                        readFile.Attributes = (int)drfile[1];
                        readFile.Created = (DateTime)drfile[2];
                        readFile.Deleted = (bool)drfile[3];
                        readFile.FileID = new TORTEZA.FileSystemItems.FileID();
                        readFile.FileID.FileNodeNumber = (long)drfile[4];
                        readFile.FileID.ParentFolderID = new TORTEZA.FileSystemItems.FolderID();
                        readFile.FileID.ParentFolderID.FolderNodeNumber = (long)drfile[5];
                        readFile.FileID.ParentFolderID.PartitionID = new TORTEZA.FileSystemItems.PartitionId();
                        readFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)drfile[6];
                        readFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)drfile[7];
                        readFile.FolderPath = (string)drfile[8];
                        readFile.IsDataResident = (bool)drfile[9];
                        readFile.LastAccess = (DateTime)drfile[10];
                        readFile.Modified = (DateTime)drfile[11];
                        readFile.Name = (string)drfile[12];
                        // For resident files VMReaderStream stays the raw column value, which
                        // ReadFromNTFS uses as the data's start within the record.
                        readFile.VMReaderStream = drfile[13];

                        // Non-resident files get their data runs from a second query keyed by
                        // column 17.
                        if (!readFile.IsDataResident)
                        {
                            ds = _DALInstance.getDataRunAttributesFromDataBase((string)drfile[17]);
                            List<TORTEZA.FileSystemItems.DataRunAttribute> allDataRuns = getAllDataRunsAttributes(ds);
                            readFile.VMReaderStream = allDataRuns;
                        }

                        readFile.ShortName = (string)drfile[14];
                        readFile.SizeOnDisk = (long)drfile[15];
                        // ReaderStream is stored as the raw column object, and ReadFromNTFS casts
                        // it to long as the record's disk offset.
                        readFile.ReaderStream = drfile[16];
                    }
                }
            }
            catch (Exception e2)
            {
                Logger.Error(e2.Message);
            }
            return readFile;
        }

        #endregion

        #region IStorageReader Interface

        #region IStorageParameters

        /// <summary>
        /// Attribute holds the file path
        /// </summary>
        public string FilePath
        {
            // Backed by _objStorageParams; Open uses it to locate the image.
            get
            {
                return _objStorageParams.FileSystemReaderParams.DriveFilePath;
            }
            set
            {
                _objStorageParams.FileSystemReaderParams.DriveFilePath = value;
            }
        }

        /// <summary>
        /// Get Partitions
        /// </summary>
        /// <returns></returns>
        public PartitionInfo[] GetPartitions()
        {
            // Returns the partition array itself, not a copy.
            return _patitionTable;
        }

        #region File Format Methods
        /// <summary>
        /// Retreive all the Files through FileID
        /// </summary>
        /// <param name="p_listFileIDsPath"></param>
        /// <returns></returns>
        /// 
        public TORTEZA.FileSystemItems.SysFile[] GetFiles(List<KeyValuePair<TORTEZA.FileSystemItems.FileID, string>> p_listFileIDsPath)
        {
            // Looks each file up by ID and path, skipping IDs that have no database row, and
            // returns null when the list is empty or nothing was found. The stop flag is cleared
            // first, so an earlier StopScan does not cut this lookup short.
            _isStopGetFolderObjects = false;
            List<TORTEZA.FileSystemItems.SysFile> sysFiles = null;

            if (p_listFileIDsPath != null && p_listFileIDsPath.Count > 0)
            {
                sysFiles = new List<TORTEZA.FileSystemItems.SysFile>();

                foreach (KeyValuePair<TORTEZA.FileSystemItems.FileID, string> objFileID in p_listFileIDsPath)
                {
                    #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects) 
                    {
                        break; // Exit the read
                    }

                    #endregion

                    TORTEZA.FileSystemItems.SysFile pSysFile = GetFile(objFileID.Key, objFileID.Value);
                    if (pSysFile != null)
                        sysFiles.Add(pSysFile);
                }

                if (sysFiles != null && sysFiles.Count > 0)
                    return sysFiles.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Retreive all the Files through FileID
        /// </summary>
        /// <param name="p_objFileIDs"></param>
        /// <returns></returns>
        public TORTEZA.FileSystemItems.SysFile[] GetFiles(FileID[] p_objFileIDs)
        {
            // Same as the path overload, but each file is looked up by ID only.
            _isStopGetFolderObjects = false;

            List<TORTEZA.FileSystemItems.SysFile> sysFiles = null;
            if (p_objFileIDs != null && p_objFileIDs.Length > 0)
            {
                sysFiles = new List<TORTEZA.FileSystemItems.SysFile>();

                foreach (FileID objFileID in p_objFileIDs)
                {
                    #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects) 
                    {
                        break; // Exit the read
                    }

                    #endregion

                    TORTEZA.FileSystemItems.SysFile pSysFile = null;

                    if (p_objFileIDs.Length == 1)
                    {
                        pSysFile = GetFile(objFileID);
                    }
                    else
                    {
                        pSysFile = GetFile(objFileID);
                    }
                    if (pSysFile != null)
                        sysFiles.Add(pSysFile);
                }

                if (sysFiles != null && sysFiles.Count > 0)
                    return sysFiles.ToArray();
            }

            return null;
        }

        /// <summary>
        /// Builds a SysFile from the database by file ID alone, with the same column order and
        /// data-run handling as the path-based GetFile.
        /// </summary>
        private TORTEZA.FileSystemItems.SysFile GetFile(FileID p_objFileID)
        {
            TORTEZA.FileSystemItems.SysFile readFile = null;

            DataSet ds = null;

            try
            {
                if (p_objFileID != null)
                {

                    DataSet dt_file =  _DALInstance.getFileFromDataBase(p_objFileID);

                    foreach (DataRow drfile in dt_file.Tables[0].Rows)
                    {
                        #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                        if (_isStopGetFolderObjects) // Exit the read
                        {
                            break; // Exit the read
                        }

                        #endregion

                        if (readFile == null)
                            readFile = new TORTEZA.FileSystemItems.SysFile();

                        readFile.ActualSize = (long)drfile[0];
                        readFile.Attributes = (int)drfile[1];
                        readFile.Created =(DateTime) drfile[2];
                        readFile.Deleted = (bool)drfile[3];
                        readFile.FileID = new TORTEZA.FileSystemItems.FileID();
                        readFile.FileID.FileNodeNumber = (long)drfile[4];
                        readFile.FileID.ParentFolderID = new TORTEZA.FileSystemItems.FolderID();
                        readFile.FileID.ParentFolderID.FolderNodeNumber = (long)drfile[5];
                        readFile.FileID.ParentFolderID.PartitionID = new TORTEZA.FileSystemItems.PartitionId();
                        readFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)drfile[6];
                        readFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)drfile[7];
                        readFile.FolderPath = (string)drfile[8];
                        readFile.IsDataResident = (bool)drfile[9];
                        readFile.LastAccess = (DateTime)drfile[10];
                        readFile.Modified = (DateTime)drfile[11];
                        readFile.Name = (string)drfile[12];
                        readFile.VMReaderStream = drfile[13];

                        if (!readFile.IsDataResident)
                        {
                            ds = _DALInstance.getDataRunAttributesFromDataBase((string)drfile[17]);
                            List<TORTEZA.FileSystemItems.DataRunAttribute> allDataRuns = getAllDataRunsAttributes(ds);
                            readFile.VMReaderStream = allDataRuns;
                        }

                        readFile.ShortName = (string)drfile[14];
                        readFile.SizeOnDisk = (long)drfile[15];
                        readFile.ReaderStream = drfile[16];
                    }
                }
            }
            catch (Exception e2)
            {
                Logger.Error(e2.Message);
            }
            return readFile;
        }

        /// <summary>
        /// Builds a SysFile from the database for the read helpers that take no path; the database
        /// query receives only the file ID.
        /// </summary>
        private TORTEZA.FileSystemItems.SysFile GetFile(FileID p_objFileID,long p_PartitionID)
        {
            TORTEZA.FileSystemItems.SysFile readFile = null;

            DataSet ds = null;

            try
            {
                if (p_objFileID != null)
                {

                    DataSet dt_file = _DALInstance.getFileFromDataBase(p_objFileID);

                    foreach (DataRow drfile in dt_file.Tables[0].Rows)
                    {
                        #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                        if (_isStopGetFolderObjects) // Exit the read
                        {
                            break; // Exit the read
                        }

                        #endregion

                        if (readFile == null)
                            readFile = new TORTEZA.FileSystemItems.SysFile();

                        readFile.ActualSize =(long) drfile[0];
                        readFile.Attributes = (int)drfile[1];
                        readFile.Created = (DateTime)drfile[2];
                        readFile.Deleted = (bool)drfile[3];
                        readFile.FileID = new TORTEZA.FileSystemItems.FileID();
                        readFile.FileID.FileNodeNumber = (long)drfile[4];
                        readFile.FileID.ParentFolderID = new TORTEZA.FileSystemItems.FolderID();
                        readFile.FileID.ParentFolderID.FolderNodeNumber = (long)drfile[5];
                        readFile.FileID.ParentFolderID.PartitionID = new TORTEZA.FileSystemItems.PartitionId();
                        readFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)drfile[6];
                        readFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)drfile[7];
                        readFile.FolderPath = (string)drfile[8];
                        readFile.IsDataResident = (bool)drfile[9];
                        readFile.LastAccess = (DateTime)drfile[10];
                        readFile.Modified = (DateTime)drfile[11];
                        readFile.Name = (string)drfile[12];
                        readFile.VMReaderStream = drfile[13];

                        if (!readFile.IsDataResident)
                        {
                            ds = _DALInstance.getDataRunAttributesFromDataBase((string)drfile[17]);
                            List<TORTEZA.FileSystemItems.DataRunAttribute> allDataRuns = getAllDataRunsAttributes(ds);
                            readFile.VMReaderStream = allDataRuns;
                        }

                        readFile.ShortName = (string)drfile[14];
                        readFile.SizeOnDisk = (long)drfile[15];
                        readFile.ReaderStream = drfile[16];
                    }
                }
            }
            catch (Exception e2)
            {
                Logger.Error(e2.Message);
            }
            return readFile;
        }

        /// <summary>
        /// Retreive the Files present in the specified folder through FolderID
        /// </summary>
        /// <param name="p_objFolderID"></param>
        /// <returns></returns>
        public bool GetFolderFiles(TORTEZA.FileSystemItems.FolderID p_objFolderID,string FolderPath)
        {
            // Reports a folder's files. Outside database mode, the folder's file-system reader
            // enumerates it when its ReaderID matches the folder's, ignoring case. In database
            // mode, each stored row becomes a SysFile raised through
            // FileSystemReader_eFileFoundEvent. Returns true even when the lookup fails, which is
            // only logged.
            bool bResult = true;
            _isStopGetFolderObjects = false;

            TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader = null;

            try
            {
                if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
                {
                    fileSystemReader = _fileSystemReaders[p_objFolderID.PartitionID.ReaderId];

                    // ConfigurationSettings.IsDataBaseMode selects between a live read of the disk
                    // and a replay of database rows.
                    if (!ConfigurationSettings.IsDataBaseMode)
                    {
                        if (fileSystemReader != null && string.Compare(fileSystemReader.ReaderID, p_objFolderID.ReaderID, true) == 0)
                        {
                            fileSystemReader.GetFolderObjects(p_objFolderID);
                        }
                    }
                    else
                    {

                        // The folder's partition is passed as its offset string, together with the
                        // folder path.
                        DataSet dt_FolderFiles = _DALInstance.getFolderFilesFromDataBase(p_objFolderID,FolderPath,p_objFolderID.PartitionID.PartitionIdOrOffset.ToString());

                        foreach (DataRow drfile in dt_FolderFiles.Tables[0].Rows)
                        {
                            #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                            if (_isStopGetFolderObjects) // Exit the read
                            {
                                break; // Exit the read
                            }

                            #endregion

                            DataSet ds = null;

                            TORTEZA.FileSystemItems.SysFile readFile = new TORTEZA.FileSystemItems.SysFile();
                            readFile.ActualSize = (long)drfile[0];
                            readFile.Attributes = (int)drfile[1];
                            readFile.Created = (DateTime)drfile[2];
                            readFile.Deleted = (bool)drfile[3];
                            readFile.FileID = new TORTEZA.FileSystemItems.FileID();
                            readFile.FileID.FileNodeNumber = (long)drfile[4];
                            readFile.FileID.ParentFolderID = new TORTEZA.FileSystemItems.FolderID();
                            readFile.FileID.ParentFolderID.FolderNodeNumber = (long)drfile[5];
                            readFile.FileID.ParentFolderID.PartitionID = new TORTEZA.FileSystemItems.PartitionId();
                            readFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)drfile[6];
                            readFile.FileID.ParentFolderID.PartitionID.ReaderId = (string)drfile[7];
                            readFile.FolderPath = (string)drfile[8];
                            readFile.IsDataResident = (bool)drfile[9];
                            readFile.LastAccess = (DateTime)drfile[10];
                            readFile.Modified = (DateTime)drfile[11];
                            readFile.Name = (string)drfile[12];
                            readFile.VMReaderStream = drfile[13];

                            if (!readFile.IsDataResident)
                            {
                                ds = _DALInstance.getDataRunAttributesFromDataBase((string)drfile[17]);
                                List<TORTEZA.FileSystemItems.DataRunAttribute> allDataRuns = getAllDataRunsAttributes(ds);
                                readFile.VMReaderStream = allDataRuns;
                            }
                            readFile.ShortName = (string)drfile[14];
                            readFile.SizeOnDisk = (long)drfile[15];
                            readFile.ReaderStream = drfile[16];

                            // Routed through the scan handler, so it reaches eFileFound only when
                            // a subscriber exists, and it is inserted again only while scanning
                            // mode is on.
                            FileSystemReader_eFileFoundEvent(readFile);

                        }
                    }
                }
            }
            catch (Exception e1)
            {
                Logger.Error(e1.Message);
            }

            // Resets the shared progress counter after every call, including failed ones.
            CurrentPercentage = 0;

            return bResult;
        }

        /// <summary>
        /// Retreive the Files present in the specified folder through FolderID
        /// </summary>
        /// <param name="p_objFolderID"></param>
        /// <returns></returns>
        public bool GetFolderFiles(TORTEZA.FileSystemItems.FolderID p_objFolderID)
        {
            // Asks the folder's file-system reader for its objects when the reader IDs match.
            // Unlike the path overload, there is no exception handler, so an unknown ReaderId
            // throws KeyNotFoundException to the caller, and the stop flag is not cleared.
            bool bResult = true;

            TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader = null;

            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                fileSystemReader = _fileSystemReaders[p_objFolderID.PartitionID.ReaderId];

                if (fileSystemReader != null && string.Compare(fileSystemReader.ReaderID, p_objFolderID.ReaderID, true) == 0)
                {
                    // The file-system reader raises each file of the folder itself.
                    object[] sysObjects = fileSystemReader.GetFolderObjects(p_objFolderID);
                }
            }

            return bResult;
        }
        #endregion

        #region Scan Methods
        /// <summary>
        /// Set once in the constructor to a new GUID string; it becomes the ReaderId part of
        /// partition IDs.
        /// </summary>
        public string ReaderID { get; set; }

        /// <summary>
        /// Scans every registered file-system reader with FormattedScan, forwarding its events, and
        /// logs the elapsed whole seconds. Unlike Scan, it does not remove earlier subscriptions
        /// before adding them.
        /// </summary>
        public bool Scan_old(TORTEZA.FileSystemItems.FSReaderScanParams p_objScanParams)
        {
            bool bResult = true;

            _stopWatch.Reset();
            _stopWatch.Start();
            if (p_objScanParams != null)
                _tempStoragePath = p_objScanParams.TmpStoragePath;

            // The result is ignored, since an existing directory returns false and the scan goes
            // on.
            CreateTemporaryStoragePath(GetTemporaryStoragePath());

            RaisePartitionFoundEvents(_patitionTable);

            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                foreach (TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader in _fileSystemReaders.Values)
                {
                    if (this.eUpdatePercent != null) this.eUpdatePercent(0);

                    // Forwarding the reader's events sends its finds through this class's
                    // hold-back checks and database inserts.
                    fileSystemReader.eFileFoundEvent += new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                    fileSystemReader.eFolderFoundEvent += new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                    fileSystemReader.eUpdatePercent += new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);

                    fileSystemReader.FormattedScan(p_objScanParams);

                    if (this.eUpdatePercent != null) this.eUpdatePercent(100);
                }
            }
            else
                bResult = false;

            _stopWatch.Stop();
            // Integer division by 1000 truncates, so a 2,999 ms scan logs 2 seconds.
            _logger.Error(FilePath + " file scan in " + (_stopWatch.ElapsedMilliseconds / 1000).ToString() + " seconds...");

            return bResult;
        }

        /// <summary>
        /// The member which scans for all the files
        /// </summary>
        public bool Scan(TORTEZA.FileSystemItems.FSReaderScanParams p_objScanParams)
        {
            // Per-partition scan driver. It stops any earlier scan and opens or creates the scan
            // database for this ReaderID. For each partition it then either runs a live Normal or
            // Formatted scan or, when the database already exists, replays folders from it and
            // stops after the first such partition. After each live partition it commits, renames
            // and emits Recycle Bin items, and records the folders that contain files. Returns
            // false when database setup fails.
            Process currentProcess = Process.GetCurrentProcess();
            currentProcess.Refresh();

            // Stopping first detaches handlers and stops the readers of a prior scan; the stop
            // flag it sets is cleared just below.
            StopScan();
            bool bResult = true;

            _scanningModeOn = true;
            _isScanningInProgress = true;

            CurrentPercentage = 0;
            _isStopGetFolderObjects = false;

            // A fresh list for each scan; UpdateDatabaseForFolderID drains it.
            _lstAllFolderContainsItem = new List<long>();

            _stopWatch.Reset();
            _stopWatch.Start();
            #region Init DB

            try
            {
                Logger.Error("InitProc");
                // The data-access object is a shared instance; m_isDataBaseExists tells later
                // steps whether rows are replayed from the database instead of the disk being
                // scanned.
                _DALInstance = StorageDAL.DataAccessLayerClass.Instance();

                // Creates or opens the database for this scan type and reader ID. Any failure here
                // is caught, and the method returns false without scanning.
                _DALInstance.CreateDataBase(p_objScanParams.ScanType, this.ReaderID);
                Logger.Error("Test-1: Success");

                if (!_DALInstance.m_isDataBaseExists)
                {
                    // A new database first receives the CurrentPartitionInfoToScan the caller
                    // passed in, before the loop below overwrites that property for each
                    // partition.
                    _DALInstance.Insert(p_objScanParams.CurrentPartitionInfoToScan, null);
                    _DALInstance.commitTransaction();
                }

                Logger.Error("FinProc");

            }
            catch (Exception e0)
            {
                Logger.Error(e0.Message);
                return false;
            }
            #endregion

            // Partitions are visited in table order.
            foreach (PartitionInfo objPartitionInfo in _patitionTable)
            {
                if (_isStopGetFolderObjects) break; // StopScan ends the whole scan, not only the partition being read
                // Lost partitions found by the probe are scanned only when the caller asks for a
                // deleted-partition scan.
                if (!p_objScanParams.isDeletedPartitionScan && objPartitionInfo.PartitionLabelWMI != null && objPartitionInfo.PartitionLabelWMI.Contains("Lost-Partition"))
                    continue;

                p_objScanParams.CurrentPartitionInfoToScan = objPartitionInfo;
                // Reached only for a null entry in the table; that case scans every registered
                // reader instead of a single partition.
                if (p_objScanParams.CurrentPartitionInfoToScan == null)
                {
                    RaisePartitionFoundEvents(_patitionTable);

                    if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
                    {
                        foreach (TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader in _fileSystemReaders.Values)
                        {
                            if (this.eUpdatePercent != null)
                            {
                                eUpdatePercent(0);
                                Logger.Error("UpdatePercent(0)");
                            }

                            fileSystemReader.eFileFoundEvent += new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                            fileSystemReader.eFolderFoundEvent += new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                            fileSystemReader.eUpdatePercent += new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);

                            if (p_objScanParams.ScanType == ScanType.NormalScan)
                                fileSystemReader.NormalScan(p_objScanParams);
                            else if (p_objScanParams.ScanType == ScanType.FormattedScan)
                                fileSystemReader.FormattedScan(p_objScanParams);
                        }
                    }
                    else
                        bResult = false;
                }
                else
                {
                    try
                    {
                        bResult = false;

                        // A partition without an ID, or whose ReaderId has no registered reader,
                        // is skipped with bResult false.
                        if (_fileSystemReaders != null && _fileSystemReaders.Count > 0 && p_objScanParams.CurrentPartitionInfoToScan.PartitionID != null)
                        {
                            if (_fileSystemReaders.ContainsKey(p_objScanParams.CurrentPartitionInfoToScan.PartitionID.ReaderId))
                            {
                                bResult = true;
                                TORTEZA.FileSystemReader.IFileSystemReader fileSystemReader = _fileSystemReaders[p_objScanParams.CurrentPartitionInfoToScan.PartitionID.ReaderId];
                               
                                if (this.eUpdatePercent != null)
                                {
                                    eUpdatePercent(0);
                                    Logger.Error("UpdatePercent(0)");
                                }
                                #region Additional code fot EventHandle bug fixed
                                Logger.Error("Test-1");
                                // Removing before adding stops repeated Scan calls from stacking
                                // subscriptions on the same reader.
                                fileSystemReader.eFileFoundEvent -= new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                                fileSystemReader.eFolderFoundEvent -= new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                                fileSystemReader.eUpdatePercent -= new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);

                                fileSystemReader.eFileFoundEvent += new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                                fileSystemReader.eFolderFoundEvent += new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                                fileSystemReader.eUpdatePercent += new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);
                                #endregion

                                // A new database means a live scan of the disk; an existing one
                                // means rows are replayed from it.
                                if (!_DALInstance.m_isDataBaseExists)
                                {
                                    if (p_objScanParams.ScanType == ScanType.NormalScan)
                                        fileSystemReader.NormalScan(p_objScanParams);
                                    else if (p_objScanParams.ScanType == ScanType.FormattedScan)
                                    {
                                        fileSystemReader.FormattedScan(p_objScanParams);
                                        #region Read NTFS on FAT Partitions Stray Data

                                        // bool.Parse throws when the CrossFormatSupported setting
                                        // is missing. The catch below logs it, and the common tail
                                        // still runs for this partition.
                                        if (bool.Parse(ConfigurationManager.AppSettings["CrossFormatSupported"]) == true)
                                        {
                                            if (fileSystemReader is FAT16Reader || fileSystemReader is FAT32Reader || fileSystemReader is exFATReader)
                                                this.ProcessNTFSonFATPartitions(fileSystemReader);
                                        }

                                        #endregion
                                    }

                                    // Clears RawDataReader's static set of processed disk offsets,
                                    // so the next partition starts with an empty set.
                                    if (RawDataReader.m_ProcessedDiskOffsets != null)
                                        RawDataReader.m_ProcessedDiskOffsets.Clear();
                                }
                                else
                                {
                                    // Replays every stored folder through the folder handler,
                                    // which raises eFolderFound; files are not replayed here.
                                    readFoldersFromDataBase();

                                    Logger.Error("Test-5");


                                    if (this.eUpdatePercent != null)
                                    {
                                        eUpdatePercent(99);
                                        Logger.Error("UpdatePercent(99)");
                                    }
                                       

                                    // Commits pending inserts before and after the Recycle Bin
                                    // processing.
                                    _DALInstance.commitTransaction();

                                    if (ConfigurationSettings.IsRecycledBinFileNameShown)
                                        this.ProcessIEntries();

                                    _DALInstance.commitTransaction();

                                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                                        UpdateDatabaseForFolderID();

                                    if (this.eUpdatePercent != null)
                                    {
                                        eUpdatePercent(100);
                                        Logger.Error("UpdatePercent(100)");
                                    }

                                    CurrentPercentage = 0;


                                    _stopWatch.Stop();

                                    // Leaves the partition loop at once, skipping the tail below;
                                    // the replay has read all folders the database holds.
                                    break;

                                }

                            }
                        }


                    }
                    catch (Exception e2)
                    {
                        Logger.Error(e2);
                    }
                }

                // Common tail run after each live-scanned partition: report 99, commit, rename and
                // emit Recycle Bin items when configured, commit again, write the folder-item list
                // and report 100.
                Logger.Error("Test-5");


                if (this.eUpdatePercent != null)
                {
                    eUpdatePercent(99);
                    Logger.Error("UpdatePercent(99)");
                }

                _DALInstance.commitTransaction();

                if (ConfigurationSettings.IsRecycledBinFileNameShown)
                    this.ProcessIEntries();

                _DALInstance.commitTransaction();

                // Writes the parent folders of files inserted during this partition's scan and
                // clears the list for the next partition.
                if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    UpdateDatabaseForFolderID();

                if (this.eUpdatePercent != null)
                {
                    eUpdatePercent(100);
                    Logger.Error("UpdatePercent(100)");
                }

                CurrentPercentage = 0;

                _stopWatch.Stop();
            }

            // Both flags drop after the loop, which ends the hold-back of Recycle Bin items and
            // the inserts made by the handlers.
            _isScanningInProgress = false;
            _scanningModeOn = false;

            return bResult;
        }

        private bool GetOrignalFileNameFromIFileEntryFromDeletedFile(TORTEZA.FileSystemItems.SysFile currentIFile)
        {
            bool result = false;

            string originalFileValue = null;
            byte[] dataBuffer = null;

            try
            {
                SysFileIOMonitor.Instance().Reset();

                if (currentIFile.ActualSize <= 0)
                    return (false);

                this.Read(currentIFile.FileID, out dataBuffer, 0, 0, currentIFile.FolderPath);

                originalFileValue = Encoding.Unicode.GetString(dataBuffer, 24, dataBuffer.Length - 24);
                originalFileValue = originalFileValue.TrimEnd('\0');

                if (string.IsNullOrEmpty(originalFileValue))
                    result = (false);


                currentIFile.SavedFilePath = originalFileValue;
                result = true;
            }
            catch (Exception ex)
            {
                Logger.Error("");
            }


            return result;
        }

        /// <summary>
        /// Looks for NTFS data inside a FAT or exFAT partition. The FAT reader reports candidate
        /// offsets and a cloned reader, and an NTFSReader is built on the clone and registered
        /// under the partition offset's digits reversed. The offsets are tried in order until one
        /// passes ProcessStrayFiles and CheckForMFTOffset; that one is scanned with the configured
        /// default cluster size, and the search stops.
        /// </summary>
        private bool ProcessNTFSonFATPartitions(TORTEZA.FileSystemReader.IFileSystemReader p_currentFileSystemReader)
        {
            Logger.Error("Test-5.I");
            bool result = false;
            List<long> lst_strayFileOffset = null;

            IStorageReader vhdxReader = null;

            PartitionInfo partitionInfo = null;

            SysReader inputReaderNew = null;

            if (p_currentFileSystemReader is FAT16Reader)
                result = (p_currentFileSystemReader as FAT16Reader).ObtainStrayFileOffset(out lst_strayFileOffset);
            else if (p_currentFileSystemReader is FAT32Reader)
                result = (p_currentFileSystemReader as FAT32Reader).ObtainStrayFileOffset(out lst_strayFileOffset);
            else if (p_currentFileSystemReader is exFATReader)
                result = (p_currentFileSystemReader as exFATReader).ObtainStrayFileOffset(out lst_strayFileOffset);


            if (result)
            {
                try
                {
                    // CloneReader supplies the storage reader, partition info and SysReader that
                    // the NTFS reader is built on.
                    if (p_currentFileSystemReader is FAT16Reader)
                        result = (p_currentFileSystemReader as FAT16Reader).CloneReader(out vhdxReader, out partitionInfo,out inputReaderNew);
                    else if (p_currentFileSystemReader is FAT32Reader)
                        result = (p_currentFileSystemReader as FAT32Reader).CloneReader(out vhdxReader, out partitionInfo,out inputReaderNew);
                    else if (p_currentFileSystemReader is exFATReader)
                        result = (p_currentFileSystemReader as exFATReader).CloneReader(out vhdxReader, out partitionInfo, out inputReaderNew);

                    if (result)
                    {
                        NTFSReader tNTFSReader = new NTFSReader(vhdxReader, partitionInfo, inputReaderNew);
                        
                        string previousReaderId = tNTFSReader.PartitionOffset.ToString();

                        // Reversing the offset's digits gives the key, so offset 1048576 becomes
                        // 6758401.
                        char[] arr = tNTFSReader.PartitionOffset.ToString().ToCharArray();
                        Array.Reverse(arr);
                        string readerID = new string(arr);

                        tNTFSReader.ReaderID = readerID;

                        // An existing reader under the same key is replaced, so a repeat scan uses
                        // the newest NTFS reader.
                        if(!_fileSystemReaders.ContainsKey(readerID))
                        {
                            _fileSystemReaders.Add(readerID, tNTFSReader);
                        }
                        else
                        {
                            _fileSystemReaders.Remove(readerID);
                            _fileSystemReaders.Add(readerID, tNTFSReader);
                        }

                        #region Additional code for EventHandle bug fixed

                        tNTFSReader.eFileFoundEvent -= new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                        tNTFSReader.eFolderFoundEvent -= new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                        tNTFSReader.eUpdatePercent -= new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);

                        tNTFSReader.eFileFoundEvent += new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                        tNTFSReader.eFolderFoundEvent += new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                        tNTFSReader.eUpdatePercent += new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);

                        #endregion

                        // Exceptions for single offsets are swallowed, and the next offset is
                        // tried.
                        foreach (long offset in lst_strayFileOffset)
                        {
                            try
                            {
                                object checkPoint = null;

                                // ProcessStrayFiles yields a checkpoint object. A named SysFile or
                                // SysFolder is then checked with CheckForMFTOffset; anything else
                                // counts as a failure for this offset.
                                result = tNTFSReader.ProcessStrayFiles(offset, out checkPoint);

                                if (result && checkPoint != null)
                                {
                                    if ((checkPoint as SysFile)?.Name != null || (checkPoint as SysFolder)?.Name != null)
                                        result = tNTFSReader.CheckForMFTOffset(checkPoint);
                                }
                                else
                                    result = false;

                                if (result)
                                {
                                    try
                                    {
                                        // DefaultAllocationSize is parsed as a long, so a missing
                                        // or non-numeric setting lands in the catch below.
                                        tNTFSReader.CurrentPartitionInfo.BytesPerCluster = long.Parse(ConfigurationManager.AppSettings["DefaultAllocationSize"]);
                                        tNTFSReader.StartScan(offset);
                                    }
                                    catch (Exception ex)
                                    {
                                        // On a failed scan, the reader's ID reverts to the plain
                                        // offset string.
                                        tNTFSReader.ReaderID = previousReaderId;
                                        Logger.Error("Test-5Excep : " + ex.StackTrace);
                                    }

                                    // Only the first offset that passes the checks is scanned,
                                    // whether or not StartScan succeeded.
                                    break;
                                }
                            }
                            catch (Exception e1)
                            {
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            return result;
        }

        /// <summary>
        /// Inserts one folder-item row per folder node number collected during the scan, then a
        /// final row for -100. The list is cleared in finally, even after a stop or an error.
        /// </summary>
        internal void UpdateDatabaseForFolderID()
        {

            try
            {
                foreach (long folderNodeNumber in _lstAllFolderContainsItem)
                {
                    #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects) // Exit the read
                    {
                        break; // Exit the read
                    }

                    #endregion
                    _DALInstance.InsertIntoFolderItem(folderNodeNumber);
                }
                // The -100 row follows the folder rows whenever the loop ends without an
                // exception, including after a stop.
                _DALInstance.InsertIntoFolderItem(-100);
            }
            catch(Exception ex)
            {

            }
            finally
            {
                _lstAllFolderContainsItem.Clear();
            }

        }

        /// <summary>
        /// Replays all stored folders: maps columns 0–12 to a SysFolder, raises it through the
        /// folder handler and reports progress up to 95 percent.
        /// </summary>
        private void readFoldersFromDataBase()
        {
            Int32 previousPercentage = 0;
            Int32 currentRow = 0;
            try
            {
                DataSet dt = _DALInstance.getAllFoldersFromDatabase();
                int totalRowCnt = dt.Tables[0].Rows.Count;

                foreach (DataRow dr in dt.Tables[0].Rows)
                {
                    #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects) // Exit the read
                    {
                        break; // Exit the read
                    }

                    #endregion

                    currentRow++;

                    TORTEZA.FileSystemItems.SysFolder readFolder = new TORTEZA.FileSystemItems.SysFolder();

                    readFolder.Attributes = (int)dr[0];
                    readFolder.Created = (DateTime)dr[1];
                    readFolder.Deleted = (bool)dr[2];
                    readFolder.FolderID = new TORTEZA.FileSystemItems.FolderID();
                    readFolder.FolderID.FolderNodeNumber = (long)dr[3];
                    readFolder.ParentFolderID = (long)dr[4];
                    readFolder.FolderID.PartitionID = new TORTEZA.FileSystemItems.PartitionId();
                    readFolder.FolderID.PartitionID.PartitionIdOrOffset = (long)dr[5];
                    readFolder.FolderID.PartitionID.ReaderId = (string)dr[6];
                    readFolder.FolderPath = (string)dr[7];
                    readFolder.LastAccess = (DateTime)dr[8];
                    readFolder.Modified = (DateTime)dr[9];
                    readFolder.Name = (string)dr[10];
                    readFolder.ShortName = (string)dr[11];
                    readFolder.ContainItems = (bool)dr[12];

                    FileSystemReader_eFolderFoundEvent(readFolder);

                    // previousPercentage holds the last computed value, so each percentage is
                    // reported once.
                    previousPercentage = UpdateProgressPercent(totalRowCnt, previousPercentage, currentRow);
                }

            }
            catch (Exception e3)
            {
                Logger.Error(e3.Message);

            }
        }

        /// <summary>
        /// Scales the row count to 0–95 percent and raises eUpdatePercent only when the value
        /// rises: row 50 of 200 gives 4,750 / 200 = 23. It returns the new value even when nothing
        /// was raised, and swallows any exception from the raise.
        /// </summary>
        private int UpdateProgressPercent(int totalrowCnt, int previousPercentage, int p_CurrentRow)
        {
            int intPercentage = 0;
            try
            {
                intPercentage = (p_CurrentRow * 95) / totalrowCnt;
                if (intPercentage > previousPercentage)
                    eUpdatePercent(intPercentage);
            }
            catch (Exception ex)
            {

            }
            return intPercentage;
        }

        private bool ProcessIEntries()
        {
            bool processStatus = false;
            Dictionary<long, long> mappingINodeToRNodeNames = null;

            try
            {
                #region Mapping IEntries and RENtries

                if (_allIFilesNodeNumbers != null)
                {
                    foreach (long iFileNodeNumber in _allIFilesNodeNumbers)
                    {
                        #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                        if (_isStopGetFolderObjects) // Exit the read
                        {
                            break; // Exit the read
                        }

                        #endregion
                        if (_allRNodeNumbers != null)
                        {
                            foreach (long rFileNodeNumber in _allRNodeNumbers)
                            {
                                #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                                if (_isStopGetFolderObjects) // Exit the read
                                {
                                    break; // Exit the read
                                }

                                #endregion

                                if (_allRecycleBinFolders != null && _allRecycleBinFolders.ContainsKey(rFileNodeNumber) && _allRecycleBinFiles.ContainsKey(iFileNodeNumber) && IsEqual(_allRecycleBinFolders[rFileNodeNumber].Name, _allRecycleBinFiles[(long)iFileNodeNumber].Name))
                                {
                                    if (mappingINodeToRNodeNames == null) mappingINodeToRNodeNames = new Dictionary<long, long>();

                                    mappingINodeToRNodeNames.Add(iFileNodeNumber, rFileNodeNumber);

                                    processStatus = true;

                                    break;
                                }
                                else if (_allRecycleBinFiles != null && _allRecycleBinFiles.ContainsKey(rFileNodeNumber) && _allRecycleBinFiles.ContainsKey(iFileNodeNumber) && IsEqual(_allRecycleBinFiles[rFileNodeNumber].Name, _allRecycleBinFiles[iFileNodeNumber].Name))
                                {
                                    if (mappingINodeToRNodeNames == null) mappingINodeToRNodeNames = new Dictionary<long, long>();

                                    mappingINodeToRNodeNames.Add(iFileNodeNumber, rFileNodeNumber);

                                    processStatus = true;

                                    break;
                                }
                            }
                        }
                    }

                }

                // Runs even when no pairs were found, so unmatched Recycle Bin items are still
                // emitted; its result replaces processStatus.
                processStatus = ChangeINameWithRName(mappingINodeToRNodeNames);

                #endregion

            }
            catch (Exception e4)
            {
                Logger.Error(e4.Message);

            }
            finally
            {
                if (_allIFilesNodeNumbers != null)
                    _allIFilesNodeNumbers.Clear();
                _allIFilesNodeNumbers = null;

                if (_allRNodeNumbers != null)
                    _allRNodeNumbers.Clear();
                _allRNodeNumbers = null;

                if (_allRecycleBinFiles != null)
                    _allRecycleBinFiles.Clear();
                _allRecycleBinFiles = null;

                if (_allRecycleBinFolders != null)
                    _allRecycleBinFolders.Clear();
                _allRecycleBinFolders = null;
            }

            return processStatus;
        }

        /// <summary>
        /// Returns the reader registered under the ID, or null for an empty or unknown ID.
        /// </summary>
        private TORTEZA.FileSystemReader.IFileSystemReader GetFileSystemReaderFrom(string readerId)
        {
            TORTEZA.FileSystemReader.IFileSystemReader objIFileSystemReader = null;

            if (!string.IsNullOrEmpty(readerId) && _fileSystemReaders != null && _fileSystemReaders.Count > 0 && _fileSystemReaders.ContainsKey(readerId))
                objIFileSystemReader = _fileSystemReaders[readerId];

            return objIFileSystemReader;
        }

        private bool IsEqual(string rName, string iFileName)
        {
            bool result = true;

            int ind = 2;
            while (ind < rName.Length)
            {
                #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                if (_isStopGetFolderObjects) // Exit the read
                {
                    break; // Exit the read
                }

                #endregion

                char ch1 = rName[ind];
                char ch2 = iFileName[ind];

                if (!string.Equals(ch1.ToString(), ch2.ToString(), System.StringComparison.InvariantCultureIgnoreCase))
                {
                    result = false;
                    break;
                }
                ind++;
            }

            return result;
        }

        private bool ChangeINameWithRName(Dictionary<long, long> mappingINodeToRNodeNames)
        {
            bool result = false;

            Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath = null;

            try
            {
                if (mappingINodeToRNodeNames != null)
                {
                    foreach (long iFileNodeNumber in mappingINodeToRNodeNames.Keys)
                    {
                        #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                        if (_isStopGetFolderObjects) // Exit the read
                        {
                            break; // Exit the read
                        }

                        #endregion

                        TORTEZA.FileSystemItems.SysFile currentIFile = _allRecycleBinFiles[(long)iFileNodeNumber];
                        result = this.GetOrignalFileNameFromIFileEntryFromDeletedFile(currentIFile);

                        if (result && !string.IsNullOrEmpty(currentIFile.SavedFilePath))
                        {
                            // Only the last component of the saved path is used: a saved path
                            // ending in Docs\report.txt renames the item to report.txt.
                            string[] splittedParts = currentIFile.SavedFilePath.Split(new char[] { '\\' });


                            // A saved path without a backslash leaves the pair unchanged.
                            if (splittedParts != null && splittedParts.Length > 1)
                            {
                                string savedFileName = splittedParts[splittedParts.Length - 1];

                                // A $R folder is handled before a $R file with the same node
                                // number.
                                if (_allRecycleBinFolders != null && _allRecycleBinFolders.ContainsKey((long)mappingINodeToRNodeNames[iFileNodeNumber]))
                                {
                                    /// For folder rebuilt
                                    RecycledBinChangedFolderClass changedFolderClass = new RecycledBinChangedFolderClass();
                                    changedFolderClass.FolderNodeNumber = mappingINodeToRNodeNames[iFileNodeNumber];
                                    changedFolderClass.OlderSysFolderName = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].Name;
                                    changedFolderClass.OlderSysFolderPath = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath;

                                    // The folder's name and its own PathSequence entry change to
                                    // the restored name before the path is rebuilt.
                                    changedFolderClass.ChangedSysFolderName = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].Name = savedFileName;
                                    _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].PathSequence[(long)mappingINodeToRNodeNames[iFileNodeNumber]] = savedFileName;

                                    int lastIndexOfBackSlash = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath.LastIndexOf("\\");

                                    if (lastIndexOfBackSlash != -1)
                                    {
                                        // FolderPath keeps everything through the last backslash
                                        // and gets the new name appended: A\B\$RAB12 becomes
                                        // A\B\report.
                                        _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath.Remove(lastIndexOfBackSlash + 1);
                                        changedFolderClass.ChangedSysFolderPath = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath = _allRecycleBinFolders[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath + savedFileName;

                                        if (changedFolderNameAndPath == null) changedFolderNameAndPath = new Dictionary<long, RecycledBinChangedFolderClass>();

                                        // Only the first rename recorded for a folder is kept.
                                        if (!changedFolderNameAndPath.ContainsKey((long)mappingINodeToRNodeNames[iFileNodeNumber]))
                                            changedFolderNameAndPath.Add((long)mappingINodeToRNodeNames[iFileNodeNumber], changedFolderClass);

                                        result = true;
                                    }
                                }
                                else if (_allRecycleBinFiles != null && _allRecycleBinFiles.ContainsKey((long)mappingINodeToRNodeNames[iFileNodeNumber]))
                                {
                                    // A $R file gets the restored name, and its FolderPath's last
                                    // component is replaced the same way.
                                    _allRecycleBinFiles[(long)mappingINodeToRNodeNames[iFileNodeNumber]].Name = savedFileName;

                                    int lastIndexOfBackSlash = _allRecycleBinFiles[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath.LastIndexOf("\\");

                                    if (lastIndexOfBackSlash != -1)
                                    {
                                        _allRecycleBinFiles[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath = _allRecycleBinFiles[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath.Remove(lastIndexOfBackSlash + 1);
                                        _allRecycleBinFiles[(long)mappingINodeToRNodeNames[iFileNodeNumber]].FolderPath += savedFileName;
                                        result = true;
                                    }
                                }
                            }
                        }

                    }
                }

                if (mappingINodeToRNodeNames != null)
                {
                    foreach (long iFileNodeNumber in mappingINodeToRNodeNames.Keys)
                    {
                        #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                        if (_isStopGetFolderObjects) // Exit the read
                        {
                            break; // Exit the read
                        }

                        #endregion

                        if (_allRecycleBinFiles != null && _allRecycleBinFiles.ContainsKey(iFileNodeNumber))
                        {
                            TORTEZA.FileSystemItems.SysFile currentIFile = _allRecycleBinFiles[(long)iFileNodeNumber];

                            TORTEZA.FileSystemReader.IFileSystemReader pIFileSystemReader = GetFileSystemReaderFrom(currentIFile.FileID.ParentFolderID.ReaderID);

                            if (pIFileSystemReader is NTFSReader)
                                (pIFileSystemReader as NTFSReader).Remove(currentIFile.FileID);
                            else if (pIFileSystemReader is FAT32Reader)
                                (pIFileSystemReader as FAT32Reader).Remove(currentIFile.FileID);
                            else if (pIFileSystemReader is FAT16Reader)
                                (pIFileSystemReader as FAT16Reader).Remove(currentIFile.FileID);

                            // Rows are deleted only from a database created by this scan.
                            if (!_DALInstance.m_isDataBaseExists)
                            {
                                _DALInstance.Delete(currentIFile, null);
                            }
                            _allRecycleBinFiles.Remove(iFileNodeNumber);
                        }
                    }
                    mappingINodeToRNodeNames.Clear();
                }
                mappingINodeToRNodeNames = null;

                // The order matters: folders are rewritten under renamed parents and moved to the
                // pending set, the pending folders are emitted, and only then the Recycle Bin
                // files, so those folders reach subscribers before the files.
                result = ProcessingRecycledBinFolders(changedFolderNameAndPath);

                result = ProcessPendingRecycledbinFolders();

                result = ProcessingRecycledBinFiles(changedFolderNameAndPath);
                
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return result;
        }

        /// <summary>
        /// Emits each pending folder once and removes it from the pending set. The last pending
        /// folder is taken; if its parent was already emitted, the walk climbs through
        /// still-pending parents and emits the topmost one first. Returns false in every case, and
        /// exceptions are swallowed.
        /// </summary>
        private bool ProcessPendingRecycledbinFolders()
        {
            bool bResult = false;

            List<long> processedFoldersOrder = new List<long>();

            try
            {

                while (_allRecycleBinPendingFolders.Count > 0)
                {
                    // Fetch the last pending folder and push nested folders starting from the topmost unprocessed parent

                    long pendingFolderId = (long)_allRecycleBinPendingFolders.Keys.ElementAt(_allRecycleBinPendingFolders.Count - 1);
                    TORTEZA.FileSystemItems.SysFolder objSysFolder = _allRecycleBinPendingFolders[pendingFolderId];

                    // An emitted parent means this folder's ancestors may still be pending, so the
                    // loop climbs to the highest pending one.
                    if (processedFoldersOrder.Contains(objSysFolder.ParentFolderID))
                    {
                        // No Need to process all the Folders from Here passs it to childs
                        while (_allRecycleBinPendingFolders.ContainsKey(objSysFolder.ParentFolderID))
                        {
                            // This is a parent folder that is not yet processed..

                            objSysFolder = _allRecycleBinPendingFolders[objSysFolder.ParentFolderID];
                        }

                        processedFoldersOrder.Add(objSysFolder.FolderID.FolderNodeNumber);
                        if (this.eFolderFound != null) this.eFolderFound(objSysFolder);
                        if (_scanningModeOn && !_DALInstance.m_isDataBaseExists) _DALInstance.Insert(objSysFolder, null);

                        _allRecycleBinPendingFolders.Remove(objSysFolder.FolderID.FolderNodeNumber);
                    }
                    else
                    {
                        processedFoldersOrder.Add(objSysFolder.FolderID.FolderNodeNumber);


                        if (this.eFolderFound != null) this.eFolderFound(objSysFolder);
                        if (_scanningModeOn && !_DALInstance.m_isDataBaseExists) _DALInstance.Insert(objSysFolder, null);

                        _allRecycleBinPendingFolders.Remove(objSysFolder.FolderID.FolderNodeNumber);
                    }
                }
            }
            catch (Exception ex)
            {
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Moves every held-back folder into _allRecycleBinPendingFolders, last key first, after
        /// rewriting its FolderPath and PathSequence for each renamed ancestor recorded in
        /// changedFolderNameAndPath. Sets _allRecycleBinFolders to null even when a stop left
        /// folders behind.
        /// </summary>
        private bool ProcessingRecycledBinFolders(Dictionary<long,RecycledBinChangedFolderClass> changedFolderNameAndPath)
        {
            bool result = true;

            if (_allRecycleBinFolders != null && _allRecycleBinFolders.Count > 0)
            {
                while (_allRecycleBinFolders.Count > 0)
                {
                    #region This region is used to Stop Read foder operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects) // Exit the read
                    {
                        break; // Exit the read
                    }

                    #endregion
                    // Take folders from the bottom so parent folders are pushed in order with their full path

                    long pendingFolderId = (long)_allRecycleBinFolders.Keys.ElementAt(_allRecycleBinFolders.Keys.Count - 1);
                    TORTEZA.FileSystemItems.SysFolder currentFolder = _allRecycleBinFolders[pendingFolderId];

                    if (changedFolderNameAndPath != null)
                    {
                        foreach (long folderNodeNumber in changedFolderNameAndPath.Keys)
                        {

                            #region This region is used to Stop Read foder operation if the application operation is stopped explicitly

                            if (_isStopGetFolderObjects) // Exit the read
                            {
                                break; // Exit the read
                            }

                            #endregion

                            // The match is a plain substring test, so the renamed folder's own
                            // entry and every path under it are rewritten: the old ...\$RAB12
                            // becomes ...\report inside each longer path.
                            if (currentFolder.FolderPath.Contains(changedFolderNameAndPath[folderNodeNumber].OlderSysFolderPath))
                            {
                                if (currentFolder.PathSequence.ContainsKey(folderNodeNumber))
                                    currentFolder.PathSequence[folderNodeNumber] = changedFolderNameAndPath[folderNodeNumber].ChangedSysFolderName;
                                currentFolder.FolderPath = currentFolder.FolderPath.Replace(changedFolderNameAndPath[folderNodeNumber].OlderSysFolderPath, changedFolderNameAndPath[folderNodeNumber].ChangedSysFolderPath);
                            }
                        }
                    }
                    #region Process All Folders Later Also

                    if (_allRecycleBinPendingFolders == null)
                        _allRecycleBinPendingFolders = new Dictionary<long, TORTEZA.FileSystemItems.SysFolder>();

                    // Every processed folder goes to the pending set, whether or not a rename
                    // touched it.
                    _allRecycleBinPendingFolders.Add(currentFolder.FolderID.FolderNodeNumber, currentFolder);

                    _allRecycleBinFolders.Remove(pendingFolderId);
                    #endregion

                }
            }
            _allRecycleBinFolders = null;
            return result;
        }

        /// <summary>
        /// Emits every held-back file after applying folder renames to its FolderPath, inserts it
        /// when scanning into a new database, and records its parent folder for
        /// UpdateDatabaseForFolderID. At the end it clears the rename map and sets
        /// _allRecycleBinFiles to null.
        /// </summary>
        private bool ProcessingRecycledBinFiles(Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath)
        {
            bool result = true;
            if (_allRecycleBinFiles != null && _allRecycleBinFiles.Count > 0)
            {
                while (_allRecycleBinFiles.Count > 0)
                {

                    #region This region is used to Stop Read foder operation if the application operation is stopped explicitly

                    if (_isStopGetFolderObjects) // Exit the read
                    {
                        break; // Exit the read
                    }

                    #endregion

                    long pendingFileId = (long)_allRecycleBinFiles.Keys.ElementAt(_allRecycleBinFiles.Keys.Count - 1);
                    TORTEZA.FileSystemItems.SysFile currentFile = _allRecycleBinFiles[pendingFileId];

                    if (changedFolderNameAndPath != null)
                    {
                        foreach (long folderNodeNumber in changedFolderNameAndPath.Keys)
                        {
                            #region This region is used to Stop Read foder operation if the application operation is stopped explicitly

                            if (_isStopGetFolderObjects) // Exit the read
                            {
                                break; // Exit the read
                            }

                            #endregion

                            if (currentFile.FolderPath.Contains(changedFolderNameAndPath[folderNodeNumber].OlderSysFolderPath))
                            {
                                currentFile.FolderPath = currentFile.FolderPath.Replace(changedFolderNameAndPath[folderNodeNumber].OlderSysFolderPath, changedFolderNameAndPath[folderNodeNumber].ChangedSysFolderPath);
                            }
                        }
                    }
                    // Raised directly, not through FileSystemReader_eFileFoundEvent, so these
                    // files are not held back a second time.
                    if (this.eFileFound != null) this.eFileFound(currentFile);
                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    {
                        if (!_lstAllFolderContainsItem.Contains(currentFile.FileID.ParentFolderID.FolderNodeNumber))
                            _lstAllFolderContainsItem.Add(currentFile.FileID.ParentFolderID.FolderNodeNumber);

                        _DALInstance.Insert(currentFile, null);
                    }
                    _allRecycleBinFiles.Remove(pendingFileId);
                }
            }
            if (changedFolderNameAndPath != null)
                changedFolderNameAndPath.Clear();
            changedFolderNameAndPath = null;

            //Null the Dictionary instances
            _allRecycleBinFiles = null;

            return result;
        }

        private void FileSystemReader_eUpdatePercent(int Percent)
        {
            if (this.eUpdatePercent != null)
            {

                eUpdatePercent(Percent);
            }
        }

        /// <summary>
        /// Decides during a scan whether a folder lies under a partition's $RECYCLE.BIN. If so, the
        /// folder is held back in _allRecycleBinFolders, a $R folder is also noted, and the true
        /// result tells the caller not to raise it yet.
        /// </summary>
        private bool IsFolderDeleted(TORTEZA.FileSystemItems.SysFolder folder)
        {
            bool bResult = false;

            string items = folder.FolderPath;
            int location = 0;
            int cnt = 0;
            // Outside a scan nothing is held back.
            if (!_isScanningInProgress)
                return bResult;

            // Drops the first two path components: A\B\Partition(NTFS)\$RECYCLE.BIN\X becomes
            // Partition(NTFS)\$RECYCLE.BIN\X. A missing backslash makes IndexOf return -1, which
            // leaves the string unchanged.
            while (cnt < 2)
            {
                #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                if (_isStopGetFolderObjects) // Exit the read
                {
                    break; // Exit the read
                }

                #endregion

                location = items.IndexOf('\\');
                items = items.Substring(location + 1);
                cnt++;
            }
            // The check ignores case and needs the backslash after $RECYCLE.BIN, so only paths
            // continuing below that folder match; it applies only when IsRecycledBinFileNameShown
            // is set.
            if (ConfigurationSettings.IsRecycledBinFileNameShown && folder != null && !string.IsNullOrEmpty(items) && ((items.ToLower().Contains("Partition(FAT16)\\$RECYCLE.BIN\\".ToLower()) || items.ToLower().Contains("Partition(FAT32)\\$RECYCLE.BIN\\".ToLower()) || items.ToLower().Contains("Partition(exFAT)\\$RECYCLE.BIN\\".ToLower())) || items.ToLower().Contains("Partition(NTFS)\\$RECYCLE.BIN\\".ToLower()) ))
            {


                if (_allRecycleBinFolders == null) _allRecycleBinFolders = new Dictionary<long, TORTEZA.FileSystemItems.SysFolder>();

                if (!_allRecycleBinFolders.ContainsKey(folder.FolderID.FolderNodeNumber)) _allRecycleBinFolders.Add(folder.FolderID.FolderNodeNumber, folder);

                #region to Get $RNodeNumber

                // Names of three or more characters starting with $R or $r are candidates for
                // renaming.
                if (folder.Name.Length > 2 && folder.Name[0] == '$' && (folder.Name[1] == 'R' || folder.Name[1] == 'r'))
                {
                    if (_allRNodeNumbers == null) _allRNodeNumbers = new HashSet<long>();
                    if (!_allRNodeNumbers.Contains(folder.FolderID.FolderNodeNumber)) _allRNodeNumbers.Add(folder.FolderID.FolderNodeNumber);
                }
                #endregion

                bResult = true;
            }

            return bResult;
        }

        /// <summary>
        /// Scan-side folder handler: forwards a folder to eFolderFound unless it is held back as a
        /// Recycle Bin item, and inserts it while scanning into a new database. With no subscriber
        /// nothing happens at all, not even the hold-back or the insert.
        /// </summary>
        public void FileSystemReader_eFolderFoundEvent(TORTEZA.FileSystemItems.SysFolder objFolder)
        {
            if (this.eFolderFound != null)
            {
                if (!IsFolderDeleted(objFolder))
                {
                    this.eFolderFound(objFolder);
                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists) _DALInstance.Insert(objFolder, null);
                }
            }
        }

        /// <summary>
        /// Scan-side file handler: forwards a file to eFileFound unless it is held back, and while
        /// scanning into a new database records its parent folder and inserts it. As with folders,
        /// no subscriber means no insert.
        /// </summary>
        public void FileSystemReader_eFileFoundEvent(TORTEZA.FileSystemItems.SysFile objFile)
        {
            if (this.eFileFound != null)
            {
                if (!IsFileDeleted(objFile))
                {
                    this.eFileFound(objFile);

                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    {
                        if (!_lstAllFolderContainsItem.Contains(objFile.FileID.ParentFolderID.FolderNodeNumber))
                        {
                            _lstAllFolderContainsItem.Add(objFile.FileID.ParentFolderID.FolderNodeNumber);
                        }
                        _DALInstance.Insert(objFile, null);
                    }
                }
            }
        }

        private bool IsFileDeleted(TORTEZA.FileSystemItems.SysFile file)
        {
            bool bResult = false;
            int location = 0;
            int cnt = 0;
            string items = file.FolderPath;

            if (!_isScanningInProgress)
                return bResult;

            while (cnt < 2)
            {
                #region This region is used to Stop Read folder operation if the application operation is stopped explicitly

                if (_isStopGetFolderObjects) // Exit the read
                {
                    break; // Exit the read
                }

                #endregion

                location = items.IndexOf('\\');
                items = items.Substring(location + 1);
                cnt++;
            }
            if (ConfigurationSettings.IsRecycledBinFileNameShown && file != null && !string.IsNullOrEmpty(items) && (items.ToLower().Contains("Partition(FAT16)\\$RECYCLE.BIN\\".ToLower()) || items.ToLower().Contains("Partition(FAT32)\\$RECYCLE.BIN\\".ToLower()) || items.ToLower().Contains("Partition(exFAT)\\$RECYCLE.BIN\\".ToLower()) || items.ToLower().Contains("Partition(NTFS)\\$RECYCLE.BIN\\".ToLower())))
            {

                if (_allRecycleBinFiles == null) _allRecycleBinFiles = new Dictionary<long, TORTEZA.FileSystemItems.SysFile>();

                if (!_allRecycleBinFiles.ContainsKey(file.FileID.FileNodeNumber)) _allRecycleBinFiles.Add(file.FileID.FileNodeNumber, file);

                #region to Get $INodeNumber

                if (file.Name.Length > 2 && file.Name[0] == '$' && (file.Name[1] == 'I' || file.Name[1] == 'i'))
                {
                    if (_allIFilesNodeNumbers == null) _allIFilesNodeNumbers = new HashSet<long>();
                    if (!_allIFilesNodeNumbers.Contains(file.FileID.FileNodeNumber)) _allIFilesNodeNumbers.Add(file.FileID.FileNodeNumber);
                    _DALInstance.Insert(file, null);
                }
                #endregion
                #region to Get $RNodeNumber

                else if (file.Name.Length > 2 && file.Name[0] == '$' && (file.Name[1] == 'R' || file.Name[1] == 'r'))
                {
                    if (_allRNodeNumbers == null) _allRNodeNumbers = new HashSet<long>();
                    if (!_allRNodeNumbers.Contains(file.FileID.FileNodeNumber)) _allRNodeNumbers.Add(file.FileID.FileNodeNumber);
                }
                #endregion

                bResult = true;
            }

            return bResult;
        }
        #endregion

        /// <summary>
        /// Sets the stop flag read by the scan and lookup loops, resets the shared IO monitor,
        /// detaches this instance's handlers from every reader, and tells each reader to stop.
        /// </summary>
        public void StopScan()
        {
            _isStopGetFolderObjects = true;

            SysFileIOMonitor.Instance().Reset();

            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                foreach (string key in _fileSystemReaders.Keys)
                {
                    _fileSystemReaders[key].eFileFoundEvent -= new TORTEZA.FileSystemReader.DelFileFound(FileSystemReader_eFileFoundEvent);
                    _fileSystemReaders[key].eFolderFoundEvent -= new TORTEZA.FileSystemReader.DelFolderFound(FileSystemReader_eFolderFoundEvent);
                    _fileSystemReaders[key].eUpdatePercent -= new TORTEZA.FileSystemReader.UpdatePercent(FileSystemReader_eUpdatePercent);
                    _fileSystemReaders[key].StopScan();
                }
            }
        }

        /// <summary>
        /// Raised for each file that is not held back, and for Recycle Bin files after renaming.
        /// </summary>
        public event FileFound eFileFound;

        /// <summary>
        /// Raised for each folder that is not held back, and for Recycle Bin folders once their
        /// paths are rewritten.
        /// </summary>
        public event FolderFound eFolderFound;

        /// <summary>
        /// Raised for each partition by RaisePartitionEvents, by Scan_old, and by the
        /// null-partition case of Scan.
        /// </summary>
        public event PartitionFound ePartitionFound;

        /// <summary>
        /// Progress in percent. Scan reports 0, 99 and 100 around each partition, and readers
        /// report through FileSystemReader_eUpdatePercent.
        /// </summary>
        public event UpdateProgress eUpdatePercent;
        #endregion

        #endregion
        #endregion

        /// <summary>
        /// Releases the image reader for instances that are collected without a call to Dispose.
        /// </summary>
        ~VHDXReader()
        {
            if (SysReaderInstance != null)
                SysReaderInstance.Dispose();
        }

        /// <summary>
        /// Disposes the image reader; the file-system readers and the database instance are not
        /// released here.
        /// </summary>
        public void Dispose()
        {
            if (SysReaderInstance != null)
                SysReaderInstance.Dispose();
        }

    }
}
