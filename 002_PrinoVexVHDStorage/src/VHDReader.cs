/*
 * Reads a VHD image file as a virtual disk. The constructor decodes the footer and, for dynamic or
 * differencing images, the sparse header and block allocation table. It then finds partitions
 * through the MBR, extended boot records, the GPT, a sweep for lost boot sectors or a whole-disk
 * RAW fallback, and builds one file-system reader per partition keyed by reader ID. Every probe
 * goes through GetDataBufferFromDiskOffset, which maps virtual offsets onto the file. Scan runs
 * the readers, relays their events into the database and renames recycle-bin items afterwards;
 * file reads rebuild records from that database, so they need Scan to have run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TORTEZA.FileSystemItems;
using System.IO;
using TORTEZA.FileSystemReader;
using System.Collections.Concurrent;
using System.Diagnostics;
using PrinoVex.IO;
using TORTEZA.Storage;
using System.Reflection;
using PrinoVex.VHDStorage.Core;
using System.Configuration ;
using System.Data;

using log4net;
using Utilities;
using StorageDAL;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Owns the one SysReader opened on the image, which every partition reader built here shares.
    /// The constructor does all parsing, so an instance either holds its partition list or the
    /// constructor threw because the file could not be opened. Most state below belongs to the
    /// instance, but CurrentPercentage and m_objActiveTransferFile are static and shared by every
    /// VHDReader in the process.
    /// </summary>
    public class VHDReader : IStorageReader, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Errors and progress markers alike are written at Error level through this one logger.
        /// </summary>
        static readonly ILog Logger = log4net.LogManager.GetLogger(typeof(VHDReader));
        private int _chunkRatio = -1;
        private long _currentReadBytes = 0;
        private StorageParams _objStorageParams = null;
        /// <summary>
        /// Partition list produced by the constructor; GetPartitions hands it out and Scan walks
        /// it. It stays null when the footer cannot be read or the first sectors of the virtual
        /// disk cannot be read.
        /// </summary>
        private PartitionInfo[] _patitionTable = null;
        /// <summary>
        /// Temporary folder for scans started through Scan_old, copied from the scan parameters;
        /// when it is empty, GetTemporaryStoragePath derives a Temp folder next to the assembly
        /// instead.
        /// </summary>
        private string _tempStoragePath = null;
        /// <summary>
        /// Partition readers keyed by reader ID: a fresh GUID for each NTFS, exFAT, FAT32 or FAT16
        /// partition, the RAW reader under the GUID it was built with, and the NTFS-on-FAT clone
        /// under its reversed ID. Reads, scans and folder listings look their reader up here by the
        /// ID carried in a FileID or FolderID.
        /// </summary>
        private Dictionary<string, IFileSystemReader> _fileSystemReaders = null;
        private Stopwatch _stopWatch = new Stopwatch();
        /// <summary>
        /// Static, so all instances share one progress high-water mark: RaisePercentageEvent raises
        /// only values above it, and Scan, Scan_old, GetFolderFiles and Dispose put it back to 0.
        /// </summary>
        static int CurrentPercentage = 0;
        /// <summary>
        /// Byte offsets on the virtual disk already recorded as partitions. The MBR, extended and
        /// GPT parsers and the lost-partition sweep all consult it, so a partition reached twice is
        /// listed once, and a repeated offset ends the walk of the table that repeats it.
        /// </summary>
        private HashSet<long> _partitionOffsets=null;
        /// <summary>
        /// Offsets of extended partitions whose boot record has already been followed; checking it
        /// keeps a chain of extended boot records that loops back on itself from being read
        /// forever.
        /// </summary>
        private HashSet<long> _partitionExtendedOffsets = null;
        /// <summary>
        /// Within this class it is set only by Scan. GetFile, database-mode folder listing and the
        /// recycle-bin handling all dereference it, so file reads and listings work only after a
        /// scan has created or opened the database.
        /// </summary>
        public DataAccessLayerClass _DALInstance = null;
        /// <summary>
        /// Set by Scan and Scan_old, cleared only at the end of Scan. While it is set and the
        /// database was newly created, every relayed file and folder is also inserted into the
        /// database.
        /// </summary>
        public bool _scanningModeOn = false;
        /// <summary>
        /// Null until ReadVHDFooter finds a valid cookie. RAWPartitions takes the virtual disk size
        /// from it, and dynamic reads add its DataOffset to every allocated block's file position.
        /// </summary>
        private HardDiskFooterStructure? _vhdFooter = null;
        private DynamicAndDifferencingDiskHeaderStructure? _dynamicOrDifferencingHeader = null;
        /// <summary>
        /// Only Dynamic and Fixed have a branch in GetDataBufferFromDiskOffset; for any other type,
        /// Differencing included, that method returns false and hands back no buffer, so no
        /// partitions are found.
        /// </summary>
        private VHDTypeEnum _vhdType = VHDTypeEnum.None;
        private long _dataOffset = -1;
        private long _tableOffset = -1; //Location of the Block Allocation Table in Sectors
        private uint _maxTableEntries = 0; //Maximum number of blocks
        /// <summary>
        /// Read from the sparse header and used as the divisor that splits a virtual offset into
        /// block index and offset in block; it stays 0 for fixed images, which never take the block
        /// path.
        /// </summary>
        private uint _blockSize = 0; //2 MB by default
        private int driveLetter = 90;
        /// <summary>
        /// Start sector of an outer extended partition typed Extended_0F, recorded by the MBR
        /// parser. Links to further extended boot records count from it rather than from the record
        /// that holds them.
        /// </summary>
        private long Extended13HBlock_OffsetInSector = 0;
        /// <summary>
        /// One entry per block, decoded from big-endian: the block's position in the image file in
        /// 512-byte sectors, or uint.MaxValue when the block was never allocated and reads as
        /// zeros. Null when the table could not be located.
        /// </summary>
        private uint[] _blockAllocationTable = null;
        private bool _isScanningInProgress = false;
        private List<long> _lstAllFolderContainsItem = null;
        private PartitionInfo[] _partitionTable = null;
        /// <summary>
        /// Recycle-bin folders collected during a scan, keyed by folder node number and held back
        /// from the events until ProcessIEntries has restored original names;
        /// ProcessingRecycledBinFolders then moves them into the pending set below.
        /// </summary>
        private Dictionary<long, SysFolder> _allRecycleBinFolders = null;
        private Dictionary<long, SysFolder> _allRecycleBinPendingFolders = null;
        private Dictionary<long, SysFile> _allRecycleBinFiles = null;
        private HashSet<long> _allIFilesNodeNumbers = null;
        private HashSet<long> _allRNodeNumbers = null;
        /// <summary>
        /// Stop flag set by StopScan and checked by nearly every long loop here. Scan,
        /// GetFolderFiles with a path and GetFiles with a list clear it again; until then GetFile's
        /// row loop stops at once and returns null.
        /// </summary>
        private bool _isStopGetFolderObjects = false;
        /// <summary>
        /// Static record of the file whose non-resident data is being streamed. Each ReadFrom
        /// method compares the requested file's node number with it and, when they differ, swaps in
        /// the new file and zeroes NumberOfClustersRead, so the counter passed by reference to
        /// GetDataBufferFromNonResidentData carries over only between reads of one file.
        /// </summary>
        public static SysFile m_objActiveTransferFile = new SysFile();
        /// <summary>
        /// Cluster counter handed by reference to GetDataBufferFromNonResidentData; it belongs to
        /// the file held in m_objActiveTransferFile.
        /// </summary>
        private long NumberOfClustersRead = 0;

        #endregion

        #region Constructor and Property

        /// <summary>
        /// Parsing runs in a fixed order: open the image, read the footer, then for sparse images
        /// the header and block table, and last the partitions. Partition discovery reads through
        /// GetDataBufferFromDiskOffset, which needs the image type, block size and table already in
        /// place.
        /// </summary>
        public VHDReader(StorageParams p_objStorageParams)
        {            
            // Loads log4net settings from the application configuration each time a reader is
            // built.
            log4net.Config.XmlConfigurator.Configure();      
            _objStorageParams = p_objStorageParams;

            // FilePath reads from the storage parameters, which is why they are stored first. A
            // missing file or a failed open throws, so a constructed reader always has an open
            // SysReader.
            if (!Open()) throw new NotImplementedException(FilePath + " open error.");
            // Assigned before partitions are read because ReadPartialInformation builds each
            // PartitionId from this ID.
            ReaderID = System.Guid.NewGuid().ToString();
            if (eUpdatePercent != null) eUpdatePercent(0);
          
            // An unreadable image tail returns false and skips all further parsing. A readable
            // tail without the footer cookie returns true but leaves the footer null and the type
            // None, so the partition read below gets no data and the table stays null.
            bool bStatus = ReadVHDFooter(out _vhdFooter, out _vhdType);

            if (bStatus)
            {                
                if (_vhdType == VHDTypeEnum.Dynamic || _vhdType == VHDTypeEnum.Differencing)
                {
                    bStatus = ReadHeader(out _tableOffset, out _maxTableEntries, out _blockSize);

                    // The block table is read only when the header yielded a table offset inside
                    // the image. Otherwise _blockAllocationTable stays null, and every dynamic
                    // read raises an exception that GetDataBufferFromDiskOffset catches and
                    // reports as false.
                    if (bStatus && _tableOffset >= 0 && _tableOffset < SysReaderInstance.GetLength() && !(_maxTableEntries < 0))
                    {
                        //Catch For Table Offset				
                        bStatus = ReadBlockAllocationTable(_tableOffset, _maxTableEntries, out _blockAllocationTable);
                    }
                }

                // Runs for every image type. The out argument is the _patitionTable field itself,
                // so the field is cleared at the start of the read and filled when it succeeds.
                ReadPartitions(SysReaderInstance, out _patitionTable);
            }
         }

        /// <summary>
        /// Created by Open on the image file and passed to each partition reader, so they all read
        /// through the same handle; Dispose releases it.
        /// </summary>
        public SysReader SysReaderInstance { get; private set; }
        #endregion

        #region Properties

        public VHDTypeEnum CurrentVHDType { get { return _vhdType; } }
        public long CurrentReadBytes { get { return _currentReadBytes; } }
        public long TableOffset { get { return _tableOffset; } }
        public uint MaxTableEntries { get { return _maxTableEntries; } }
        public uint BlockSize { get { return _blockSize; } }
        /// <summary>
        /// Hands out the live array, not a copy; changing its entries changes the table that
        /// dynamic reads use.
        /// </summary>
        public uint[] BlockAllocationTable { get { return _blockAllocationTable; } }
        public HardDiskFooterStructure? Footer { get { return _vhdFooter; } }
        
        #endregion

        #region Private Functions
        /// <summary>
        /// Returns null for an empty ID, when no readers exist, or when the ID is not a key, so
        /// callers have to check the result before use.
        /// </summary>
        private IFileSystemReader GetFileSystemReaderFrom(String readerId)
        {
            IFileSystemReader reader = null;
            if (!string.IsNullOrEmpty(readerId) && _fileSystemReaders != null && _fileSystemReaders.Count > 0 && _fileSystemReaders.ContainsKey(readerId))
                reader = _fileSystemReaders[readerId];

            return reader;
        }

        /// <summary>
        /// ReadPartitionTable fills the reader dictionary through its out parameter; this wrapper
        /// passes the _fileSystemReaders field directly, so the readers land on the instance.
        /// </summary>
        private bool ReadPartitions(SysReader sysReaderInstance, out PartitionInfo[] partitionTable)
        {
            bool bStatus = false;
            partitionTable = null;

            //Middle Partition Entry Fails.
            bStatus = ReadPartitionTable(sysReaderInstance, out partitionTable, out _fileSystemReaders);
            return bStatus;
        }

        //tableSize is number of entries in the Table.
        private bool ReadBlockAllocationTable(long tableOffset, uint maxTableEntries, out uint[] blockAllocationTable)
        {
            // Each entry is 4 big-endian bytes, so a table of 1024 entries is read as 4096 bytes
            // starting at tableOffset, which is used as a byte position in the image file. Zero
            // entries, a size above int.MaxValue or a table running past the end of the file
            // return false with a null table.
            bool bStatus = false;
            blockAllocationTable = null;

            long lngTableSize = (long)maxTableEntries * 4;

            //The table has to lie within the image file.
            if (maxTableEntries != 0 && lngTableSize <= int.MaxValue && lngTableSize <= SysReaderInstance.GetLength() - tableOffset)
            {
                int intTableSize = (int)lngTableSize;
                Byte[] pBytes = new Byte[intTableSize];

                bStatus = SysReaderInstance.Read(out pBytes, tableOffset, intTableSize);

                // The array is allocated even when the read fails, in which case the method
                // returns false with every entry 0.
                blockAllocationTable = new uint[maxTableEntries];

                if (bStatus && pBytes != null && pBytes.Length >= intTableSize)
                {
                    Byte[] bytesForConversion = new Byte[4];

                    int nIndex = 0;
                    int nEntriesMappedCnt = 0;

                    while (nIndex < maxTableEntries)
                    {
                        Array.Copy(pBytes, nEntriesMappedCnt, bytesForConversion, 0, 4);

                        // Reversing the four bytes lets BitConverter decode big-endian data on a
                        // little-endian host. For example 00 00 10 00 becomes 4096, meaning the
                        // block starts 4096 sectors, or 2 MiB, into the file.
                        Array.Reverse(bytesForConversion);

                        blockAllocationTable[nIndex] = BitConverter.ToUInt32(bytesForConversion, 0);

                        nEntriesMappedCnt = nEntriesMappedCnt + 4;
                        nIndex = nIndex + 1;
                    }
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Block holding a virtual sector, by whole division: with 4096 sectors per block, sector
        /// 5000 is in block 1.
        /// </summary>
        private long GetBlockNumber(long rawSectorNumber, long sectorsPerBlock)
        {
            return rawSectorNumber / sectorsPerBlock;
        }

        /// <summary>
        /// Position of a sector inside its block: with 4096 sectors per block, sector 5000 is
        /// sector 904 of block 1.
        /// </summary>
        private long GetSectorInBlock(long rawSectorNumber, long sectorsPerBlock)
        {
            return rawSectorNumber % sectorsPerBlock;
        }

        /// <summary>
        /// Reads the sparse header from the fixed image offset 512 and pulls three big-endian
        /// fields out of it: the table offset at byte 16, the entry count at byte 28 and the block
        /// size at byte 32. The outputs start at -1, 0 and 0, so a failed or unrecognised header
        /// leaves a table offset the constructor rejects.
        /// </summary>
        private bool ReadHeader(out long tableOffset, out uint maxTableEntries, out uint blockSize)
        {
            tableOffset = -1;
            maxTableEntries = 0;
            blockSize = 0;
            bool bStatus = false;
            long lngOffset = 512; //Migrated from uint for 2GB File 
            Byte[] byteHeader = null;

            //512 Is the size of the sector in bytes, Accounts for error correction information
            bStatus = SysReaderInstance.Read(out byteHeader, lngOffset, 512);

            if (bStatus && byteHeader != null && byteHeader.Length == 512)
            {
                // A sector without the header cookie returns the read status, which is true, while
                // the table offset is still -1; the constructor's range check on that offset is
                // what then skips the block table.
                if (!IsValidHeader(byteHeader)) return bStatus;

                Byte[] bytesForConversion = null;
                int index = 0;

                //Find the Location of Block Allocation Table (BAT)
                index = index + 8;

                //Move overthe Cookie, Reserved and Data Offset
                index = index + 8;

                //Table Offset
                bytesForConversion = new Byte[8];
                Array.Copy(byteHeader, index, bytesForConversion, 0, 8);
                Array.Reverse(bytesForConversion);
                // Byte 16, reached after skipping the 8-byte cookie and the 8-byte data offset;
                // the bytes are reversed from big-endian before decoding.
                tableOffset = BitConverter.ToInt64(bytesForConversion, 0);
                index = index + 8;

                //Move overthe Version
                index = index + 4;

                //Max No.of Entries
                bytesForConversion = new Byte[4];
                Array.Copy(byteHeader, index, bytesForConversion, 0, 4);
                Array.Reverse(bytesForConversion);

                //30-07-2008 to 15-06-2012
                //Modifications to detect the blocksize.
                maxTableEntries = BitConverter.ToUInt32(bytesForConversion, 0);
                index = index + 4;

                //Block Size
                Array.Copy(byteHeader, index, bytesForConversion, 0, 4);
                Array.Reverse(bytesForConversion);
                // The 4-byte buffer from the entry count is reused. Big-endian 00 20 00 00 decodes
                // to 2097152, a 2 MiB block, which holds 4096 sectors.
                blockSize = BitConverter.ToUInt32(bytesForConversion, 0);
                index = index + 4;

                bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Accepts only a buffer of at least 8 bytes whose first eight bytes are the VHD footer
        /// cookie; a null or short buffer gives false rather than throwing.
        /// </summary>
        private bool IsValidFooter(Byte[] dataBuffer)
        {
            bool bStatus = false;

            //The Cookie field is required to be 'conectix'.

            //Determine if the footer is valid or not.
            if (dataBuffer != null)
            {
                //Ensure the input byte sequence has atleast 8 bytes of data.
                //If not, this should not cause IndexOutOfRangeException
                //at the following if-condition. The function should 
                //return false.
                if (dataBuffer.Length >= 8)
                {
                    if (dataBuffer[0] == 'c' && dataBuffer[1] == 'o' && dataBuffer[2] == 'n' && dataBuffer[3] == 'e' && dataBuffer[4] == 'c' && dataBuffer[5] == 't' && dataBuffer[6] == 'i' && dataBuffer[7] == 'x')
                        bStatus = true;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Same test as IsValidFooter, made against the sparse-header cookie.
        /// </summary>
        private bool IsValidHeader(Byte[] dataBuffer)
        {
            bool bStatus = false;

            //The Cookie field is required to be 'cxsparse'.
            if (dataBuffer != null && dataBuffer.Length >= 8)
            {
                if (dataBuffer[0] == 'c' && dataBuffer[1] == 'x' && dataBuffer[2] == 's' && dataBuffer[3] == 'p' && dataBuffer[4] == 'a' && dataBuffer[5] == 'r' && dataBuffer[6] == 's' && dataBuffer[7] == 'e')
                    bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Decodes the last 512 bytes of the image file at fixed positions: data offset at 16,
        /// original and current size at 40 and 48, disk type at 60, unique ID at 68 and saved state
        /// at 84. Only the data offset, the two sizes and the disk type are reversed from
        /// big-endian; the other numeric fields keep the value BitConverter reads in host order.
        /// </summary>
        private bool ReadVHDFooter(out HardDiskFooterStructure? vhdfooter, out VHDTypeEnum vhdType)
        {
            bool bStatus = false;
            Byte[] byteFooter = null;
            var footer = new Byte[4];

            vhdfooter = default(HardDiskFooterStructure?);

            vhdType = VHDTypeEnum.None;

            //For Dynamic Disks, the Data Offset will be 512 and the DiskType will be 3
            //For Fixed Disks, the Data Offset will be '0xFFFFFFFF' and the DiskType will be 2

            bStatus = SysReaderInstance.Read(out byteFooter, SysReaderInstance.GetLength() - 512, 512);

            // The footer has to come back as exactly 512 bytes; a shorter read leaves the outputs
            // at null and None.
            if (bStatus && byteFooter != null && byteFooter.Length == 512)
            {
                // Without the cookie the method still returns the successful read status, with the
                // footer null and the type None.
                if (!IsValidFooter(byteFooter)) return bStatus;

                int index = 0;
                HardDiskFooterStructure footerStructure = new HardDiskFooterStructure();

                footerStructure.Cookie = BitConverter.ToUInt64(byteFooter, index);
                index = index + 8;

                footerStructure.Features = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                footerStructure.FileFormatVersion = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                footer = new Byte[8];
                Array.Copy(byteFooter, index, footer, 0, 8);
                Array.Reverse(footer);
                // Kept as a signed 64-bit value; GetDataBufferFromDiskOffset adds it to every
                // allocated block's file position.
                footerStructure.DataOffset = BitConverter.ToInt64(footer, 0);
                index = index + 8;

                footerStructure.TimeStamp = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                footerStructure.CreatorApplication = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                footerStructure.CreatorVersion = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                footerStructure.CreatorHostOS = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                //Original Size
                Array.Copy(byteFooter, index, footer, 0, 8);
                Array.Reverse(footer);
                footerStructure.OriginalSize = BitConverter.ToUInt64(footer, 0);
                index = index + 8;

                //Current Size
                Array.Copy(byteFooter, index, footer, 0, 8);
                Array.Reverse(footer);
                footerStructure.CurrentSize = BitConverter.ToUInt64(footer, 0);
                index = index + 8;

                footerStructure.DiskGeometry = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                //Disk Type
                footer = new Byte[4];
                Array.Copy(byteFooter, index, footer, 0, 4);
                Array.Reverse(footer);
                footerStructure.DiskType = BitConverter.ToUInt32(footer, 0);
                index = index + 4;
                // The decoded disk type is cast straight to VHDTypeEnum, so the constructor's
                // Dynamic, Differencing and Fixed checks depend on the enum members carrying the
                // footer's numeric codes.
                vhdType = (VHDTypeEnum)footerStructure.DiskType;

                footerStructure.Checksum = BitConverter.ToUInt32(byteFooter, index);
                index = index + 4;

                footerStructure.UniqueId = new Byte[16];
                Array.Copy(byteFooter, index, footerStructure.UniqueId, 0, 16);
                // The 16 unique-ID bytes are stored reversed end to end.
                Array.Reverse(footerStructure.UniqueId);
                index = index + 16;

                footerStructure.SavedState = byteFooter[index];
                index = index + 1;

                //Leaving 427 bytes of footer unmapped as they are reserved.
                vhdfooter = footerStructure;
                bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Returns true only when it has just created the folder; an existing folder or an empty
        /// path gives false, which Scan_old does not check.
        /// </summary>
        private bool CreateTemporaryStoragePath(string temporaryStoragePath)
        {
            bool bStatus = false;

            if (!string.IsNullOrEmpty(temporaryStoragePath))
            {
                if (!Directory.Exists(temporaryStoragePath))
                {
                    DirectoryInfo dirInfo = Directory.CreateDirectory(temporaryStoragePath);
                    if (dirInfo != null && dirInfo.Exists) bStatus = true;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Uses the stored path when there is one; otherwise cuts the executing assembly's location
        /// at its last backslash and appends Temp, so an assembly at ...\bin\lib.dll yields
        /// ...\bin\Temp. The derived path is not saved into _tempStoragePath.
        /// </summary>
        private string GetTemporaryStoragePath()
        {
            if (string.IsNullOrEmpty(_tempStoragePath))
            {
                string location = Assembly.GetExecutingAssembly().Location;
                string folder = location.Remove(location.LastIndexOf("\\"));
                string tempStoragePath = location.Remove(location.LastIndexOf("\\")) + "\\Temp";

                return tempStoragePath;
            }
            else
            {
                return _tempStoragePath;
            }
        }

        /// <summary>
        /// Returns false without creating a SysReader when the path is null or the file does not
        /// exist; otherwise the result is whatever SysReader.Open reports.
        /// </summary>
        private bool Open()
        {
            bool bStatus = false;

            if (FilePath == null || !File.Exists(FilePath)) return bStatus;

            SysReaderInstance = new SysReader(FilePath);
            bStatus = SysReaderInstance.Open();

            return bStatus;
        }

        /// <summary>
        /// Top-level partition discovery. It reads the first 17408 bytes of the virtual disk, 34
        /// sectors: the MBR, the GPT header and 32 sectors holding 128 GPT entries of 128 bytes.
        /// The MBR parse runs first so its offsets are known before the lost-partition sweep;
        /// extended containers are then dropped, a RAW whole-disk entry stands in when nothing is
        /// left, and readers are built last.
        /// </summary>
        private bool ReadPartitionTable(SysReader sysReaderInstance, out PartitionInfo[] partitionTable, out Dictionary<string, IFileSystemReader> fileSystemReaders)
        {
            bool bStatus = false;

            Byte[] byteBuffer = null;
            partitionTable = null;
            // Both out parameters are fields when called from the constructor, so this clears
            // _patitionTable and _fileSystemReaders at once, and any reader RAWPartitions adds
            // afterwards goes into that same field.
            fileSystemReaders = null;

            bStatus = GetDataBufferFromDiskOffset(0, out byteBuffer, 17408);

            // A failed read leaves byteBuffer null, which is how differencing images and
            // unreadable disks end with no partitions and a false result.
            if (byteBuffer != null && byteBuffer.Length == 17408)
            {
                List<PartitionInfo> listPartitions = null;

                // The buffer is passed by reference and may come back holding the last extended
                // boot record read, or null if that read failed, instead of the 17408 bytes read
                // above.
                bStatus = ReadPartitions(0, ref byteBuffer, out listPartitions, null, 0);

                // The sweep adds partitions whose boot sectors turn up from sector 128 or 2048
                // onward but whose offsets the partition tables did not list.
                ReadDeletedPartitions(sysReaderInstance, ref listPartitions);
                // An empty list comes back as null here; the null-conditional count below treats
                // that the same as no partitions.
                listPartitions = RemoveAllExtendedPartitionsIfAny(listPartitions);

                //Handles unallocated partition and unformatted partitions.
                if (listPartitions?.Count > 0)
                {
                    bStatus = true;
                }
                else
                {
                    try
                    {
                        Logger.Error("Unable To Detect FileSystem or Partition Schem :");
                        // With no usable partition, the whole disk is registered as one RAW
                        // partition so it still gets a reader.
                        bStatus = RAWPartitions(ref listPartitions, sysReaderInstance, byteBuffer);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.StackTrace);
                        Logger.Error(ex);
                    }
                }
                if (bStatus && listPartitions != null && listPartitions.Count > 0)
                {
                    partitionTable = listPartitions.ToArray();
                    try
                    {
                        // An exception while building readers is logged and leaves bStatus true,
                        // so the partitions are still returned.
                        bStatus = ReadPartialInformation(ref partitionTable, out fileSystemReaders);
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.StackTrace);
                    }
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Describes the whole virtual disk as one partition at offset 0 with type NA, a fixed
        /// 4096-byte cluster and the footer's current size, and registers a RAWReader under a new
        /// GUID that also serves as the PartitionId reader part. ReadPartialInformation skips NA
        /// entries, so this ID and reader stay as set here.
        /// </summary>
        private bool RAWPartitions(ref List<PartitionInfo> partitionTable, SysReader p_sysStorageReaderInstance, byte[] dataBuffer)
        {
            PartitionInfo _PartitionInfo = new PartitionInfo();
            long offset = 0;
            long offsetInSectors = 0;
            String FSReaderID = Guid.NewGuid().ToString();

            try
            {
                _PartitionInfo.FileSystemType = FileSystemType.NA;
                _PartitionInfo.TotalSpace = (long)_vhdFooter.Value.CurrentSize; // the virtual disk, not the image file
                // dataBuffer is whatever buffer the partition parse left behind, so the boot
                // sector recorded here may be the leading sectors of the disk or a later extended
                // boot record.
                _PartitionInfo.BootSector = dataBuffer;
                _PartitionInfo.Offset = offset;
                _PartitionInfo.OffsetInSectors = offsetInSectors;
                _PartitionInfo.PartitionID = new PartitionId(FSReaderID, "0");
                _PartitionInfo.PartitionLabel = Common.DefaultPartitionLabel;
                _PartitionInfo.PartitionLetter = "RAW";
                _PartitionInfo.BytesPerCluster = 4096;
                RAWReader reader = new RAWReader(this, _PartitionInfo, p_sysStorageReaderInstance);
                if (partitionTable == null) partitionTable = new List<PartitionInfo>();
                if (_fileSystemReaders == null) _fileSystemReaders = new Dictionary<String, IFileSystemReader>();
                if (_partitionOffsets == null) _partitionOffsets = new HashSet<long>();
                _fileSystemReaders.Add(FSReaderID, reader);
                // Offset 0 is recorded so later parses treat it as already taken.
                _partitionOffsets.Add(_PartitionInfo.Offset);
                partitionTable.Add(_PartitionInfo);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
                Logger.Error("Error while reading RAW Partition form Corrupted boot sector");
                return false;

            }

        }

        /// <summary>
        /// Probes two fixed start sectors, 128 (byte 65536) and 2048 (byte 1048576), and follows
        /// each probe's chain of volumes. An exception ends that chain only; the other start is
        /// still tried.
        /// </summary>
        private void ReadDeletedPartitions(SysReader sysReaderInstance, ref List<PartitionInfo> partitionTable)
        {
            bool bStatus = false;
            List<long> nextProbablePartitionOffSet = new List<long>(2) { 128, 2048 };
            foreach (long currentOffset in nextProbablePartitionOffSet)
            {
                try
                {
                    CheckForDeletedPartitions(sysReaderInstance, currentOffset, ref partitionTable);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Looks for a volume boot sector at the given sector and, on a hit, lists it as a lost
        /// partition and recurses at the sector just past its end, so back-to-back volumes are
        /// found one after another. It stops at a sector carrying no signature at all, or at a
        /// volume whose size decodes to 0.
        /// </summary>
        private void CheckForDeletedPartitions(SysReader sysReaderInstance, long nextProbablePartitionOffsetInSector, ref List<PartitionInfo> partitionTable)
        {
            long startOffset;
            long offset = 0;
            bool bFound = false;
            startOffset = nextProbablePartitionOffsetInSector * 512;
            PartitionInfo partitionInfo = new PartitionInfo();            
            do
            {
                byte[] dataBuffer = null;
                // A sector passes when it carries any file-system signature or only the 55 AA boot
                // signature.
                if (IsFileSystemRecord(startOffset, sysReaderInstance, ref dataBuffer))
                {
                    partitionInfo.FileSystemType = (FileSystemType)ObtainFileSystemTypeFromSignature(dataBuffer);
                    if (partitionInfo.FileSystemType == FileSystemType.NA)
                    {
                        // A boot signature without a known file system moves the probe on by a
                        // growing step of 1 MiB, then 2, then 3, so probes land 1, 3 and 6 MiB
                        // past the first one. The continue re-tests the loop condition, which is
                        // still true.
                        offset += 1048576;
                        startOffset = startOffset + offset;
                        continue;
                    }                    
                    partitionInfo.BootSector = dataBuffer;
                    partitionInfo.OffsetInSectors = startOffset / 512;
                    partitionInfo.Offset = startOffset;
                    partitionInfo.TotalSpace = ObtainTotalSizeFromRecord(partitionInfo.BootSector, partitionInfo.FileSystemType);
                    // A zero size would send the next probe back to this same sector, so the chain
                    // ends here.
                    if (partitionInfo.TotalSpace == 0) return;
                    //***PartitionLabel must be obtained from WMI. Can't get the Volume Name from Boot Sector b'coz.
                    //***the Volume Name in Boot Sector will be of old Volume Name which anyways we'll get from WMI.
                    if (!_partitionOffsets.Contains(partitionInfo.Offset))
                    {
                        // Offsets already known from the partition tables are not listed again,
                        // but the chain still continues past them. The label marks the entry for
                        // Scan, which skips such partitions unless a deleted-partition scan was
                        // asked for.
                        partitionInfo.PartitionLabelWMI = "Lost-Partition";
                        _partitionOffsets.Add(partitionInfo.Offset);
                        if (partitionTable == null) partitionTable = new List<PartitionInfo>();
                        partitionTable.Add(partitionInfo);
                    }

                    // Sector just past this volume: a volume at sector 2048 of 104857600 bytes
                    // sends the next probe to 2048 + 204800 = 206848.
                    nextProbablePartitionOffsetInSector = partitionInfo.OffsetInSectors + partitionInfo.TotalSpace / 512;
                    bFound = true;
                    break;
                }
                else
                {
                    break;
                }
            }
            while (!bFound);

            if (bFound) CheckForDeletedPartitions(sysReaderInstance, nextProbablePartitionOffsetInSector, ref partitionTable);
        }

        /// <summary>
        /// Turns the sector count stored in a boot sector into bytes, always at 512 bytes per
        /// sector: NTFS keeps a 64-bit count at byte 40, FAT32 and FAT12/16 a 32-bit count at byte
        /// 32, FAT12/16 with its 16-bit alternative, and exFAT a 64-bit count at byte 72. Other
        /// types and a null buffer give 0.
        /// </summary>
        private long ObtainTotalSizeFromRecord(byte[] p_byteDataBuffer, FileSystemType p_objSystemType)
        {
            long totalSize = 0;
            int StartIndex = 0;

            if (p_byteDataBuffer != null)
            {
                if (p_objSystemType == FileSystemType.NTFS)
                {
                    StartIndex = 40;
                    totalSize = BitConverter.ToInt64(p_byteDataBuffer, StartIndex);
                    // One sector is added to the NTFS count before converting, so a count of
                    // 204799 gives 204800 × 512 = 104857600 bytes.
                    totalSize++;
                }
                else if (p_objSystemType == FileSystemType.FAT32)
                {
                    StartIndex = 32;
                    totalSize = BitConverter.ToInt32(p_byteDataBuffer, StartIndex);
                }
                else if (p_objSystemType == FileSystemType.FAT12_16)
                {
                    StartIndex = 32;
                    totalSize = BitConverter.ToInt32(p_byteDataBuffer, StartIndex);
                    if (totalSize == 0) totalSize = BitConverter.ToUInt16(p_byteDataBuffer, 19); // a volume under 32 MiB counts its sectors here
                }
                else if (p_objSystemType == FileSystemType.exFAT)
                {
                    StartIndex = 72;
                    totalSize = BitConverter.ToInt64(p_byteDataBuffer, StartIndex);
                }
                totalSize = totalSize * 512;
            }
            return totalSize;
        }

        /// <summary>
        /// Checks in the order NTFS, exFAT, FAT12/16, FAT32 and returns 0 when none match; the
        /// caller casts the result and compares it with FileSystemType.NA.
        /// </summary>
        private int ObtainFileSystemTypeFromSignature(byte[] p_byteDataBuffer)
        {
            int type = 0;
            if (IsNTFS(p_byteDataBuffer)) type = (int)FileSystemType.NTFS;
            else if (IsexFAT(p_byteDataBuffer)) type = (int)FileSystemType.exFAT;
            else if (IsFAT16SignatureFound(p_byteDataBuffer)) type = (int)FileSystemType.FAT12_16;
            else if (IsFAT32SignatureFound(p_byteDataBuffer)) type = (int)FileSystemType.FAT32;

            return type;
        }

        /// <summary>
        /// Reads one 512-byte sector at a virtual byte offset and hands it back only when it
        /// carries a FAT16, FAT32, exFAT or NTFS signature or ends in 55 AA. A failed read leaves
        /// the buffer null, and the signature checks then throw, which ReadDeletedPartitions
        /// catches.
        /// </summary>
        private bool IsFileSystemRecord(long startOffset, SysReader sysReaderInstance, ref byte[] VolumeRecord)
        {
            bool success = false;
            if (startOffset >= 0 && sysReaderInstance != null && !sysReaderInstance.Name.Equals(string.Empty))
            {
                byte[] byteBuffer = new byte[512];
                success = GetDataBufferFromDiskOffset(startOffset, out byteBuffer, 512);
                if (IsFAT16SignatureFound(byteBuffer) || IsFAT32SignatureFound(byteBuffer) || IsexFATSignatureFound(byteBuffer) || IsNTFSSignatureFound(byteBuffer) || (byteBuffer[510] == 0x55 && byteBuffer[511] == 0xAA))
                {
                    VolumeRecord = byteBuffer;
                    success = true;
                }
                else
                    success = false;
            }
            return success;
        }

        /// <summary>
        /// exFAT boot sectors carry EXFAT in the OEM name at bytes 3 to 7.
        /// </summary>
        internal bool IsexFATSignatureFound(byte[] dataBuffer)
        {
            bool bStatus = false;
            if (dataBuffer[3] == 'E' && dataBuffer[4] == 'X' && dataBuffer[5] == 'F' && dataBuffer[6] == 'A' & dataBuffer[7] == 'T') bStatus = true;
            return bStatus;
        }

        /// <summary>
        /// Same test as IsNTFSSignatureFound, used by the lost-partition sweep and reader setup.
        /// </summary>
        private bool IsNTFS(byte[] dataBuffer)
        {
            if (dataBuffer[3] == 'N' && dataBuffer[4] == 'T' && dataBuffer[5] == 'F' && dataBuffer[6] == 'S') return true;
            return false;
        }

        /// <summary>
        /// Returns a new list without the Extended_05 and Extended_0F containers; the logical
        /// partitions read from inside them are already in the list. Null input and an empty list
        /// both return null.
        /// </summary>
        private List<PartitionInfo> RemoveAllExtendedPartitionsIfAny(List<PartitionInfo> partitionTable)
        {
            if (partitionTable == null) return null;

            List<PartitionInfo> currentRelevantPartitions = null;

            //Partition Type '05' is Partition Type Extended and not 06
            //Partition Type 06 Denotes FAT16
            //Partition Type 0F Denotes Extended 

            if (partitionTable.Count > 0)
                currentRelevantPartitions = new List<PartitionInfo>();

            for (int i = 0; i < partitionTable.Count; i++)
            {
                if (IsPartitionTypeExtended(partitionTable[i].FileSystemType))
                    continue;//when ever extended partition comes ignore it...  since inside partitions only considered and it's distinct

                else
                {
                    currentRelevantPartitions.Add(partitionTable[i]);
                }
            }
            return currentRelevantPartitions;
        }

        /// <summary>
        /// Parses the four 16-byte entries of a partition table, starting at byte 450, the type
        /// byte of the entry at 446, and stepping 16 bytes up to 498. For each non-empty entry it
        /// reads the little-endian start sector and sector count, makes the start absolute by
        /// adding the parent's start, keeps supported types, and afterwards follows any extended
        /// containers. A protective 0xEE entry switches to the GPT instead.
        /// </summary>
        private bool ReadPartitions(int index, ref byte[] dataBuffer, out List<PartitionInfo> partitionTable, PartitionInfo partitionInfo, long nextPartitionDiskOffsetFromExtended)
        {
            if (_partitionOffsets == null) _partitionOffsets = new HashSet<long>();
            bool bStatus = true;

            index = index + 450;
            partitionTable = null;

            if (IsBootSignatureFound(ref dataBuffer))
            {
                while (index < dataBuffer.Length && index < 512)
                {
                    if (dataBuffer[index] != 0x00)
                    {
                        long offset = 0;
                        long offsetInSectors = 0;
                        long totalSpace = 0;

                        int tempIndex = index;
                        PartitionInfo currentPartitionTable = new PartitionInfo();

                        currentPartitionTable.FileSystemType = (FileSystemType)dataBuffer[tempIndex];
                        tempIndex += 4;

                        // The start sector sits four bytes after the type byte.
                        offsetInSectors = BitConverter.ToUInt32(dataBuffer, tempIndex);
                        tempIndex = tempIndex + 4;

                        // With no parent the start is already absolute; for an extended boot
                        // record the parent's start sector is added.
                        offsetInSectors = offsetInSectors + ((partitionInfo == null) ? 0 : partitionInfo.OffsetInSectors);

                        offset = offsetInSectors * 512;

                        totalSpace = BitConverter.ToUInt32(dataBuffer, tempIndex);
                        currentPartitionTable.TotalSpace = totalSpace * 512;
                        tempIndex = tempIndex + 4;

                        //26-06-2008
                        if (partitionTable == null)
                            partitionTable = new List<PartitionInfo>();

                        // The entry gets its offset only when that sector ends in 55 AA; otherwise
                        // it is typed NA and Offset stays 0. The decision below reads the raw type
                        // byte, so such an entry can still be listed.
                        if (IsValidPartitionOffset(offset, currentPartitionTable))
                        {
                            currentPartitionTable.Offset = offset;
                            currentPartitionTable.OffsetInSectors = offsetInSectors;
                        }
                        else
                        {
                            currentPartitionTable.FileSystemType = FileSystemType.NA;
                        }                       
                        // Remembered for extended boot records found later, whose links to the
                        // next record count from this container's start.
                        if (currentPartitionTable.FileSystemType == FileSystemType.Extended_0F)
                        {
                            Extended13HBlock_OffsetInSector = currentPartitionTable.OffsetInSectors;
                        }

                        // A protective-MBR entry: with GPT support the whole table is replaced by
                        // the GPT entries and extended processing is skipped. This needs the
                        // 17408-byte buffer; GetGPTEntries returns null for anything shorter.
                        if (dataBuffer[index] == 0xee)
                        {
                            //GPT Supported Flag can be used to avoid checking for GPT partition table 
                            //and headers, thereby improving the performance
                            if (ConfigurationSettings .IsGPTSupported )
                            {
                                partitionTable = GetGPTEntries(dataBuffer);
                                return ((partitionTable != null && partitionTable.Count > 0) ? true : false);
                            }
                            else
                                return false;

                        }
                        else if ((dataBuffer[index] == 0x06 && ConfigurationSettings.IsFAT16Supported) ||
                                    dataBuffer[index] == 0x04 ||
                                    dataBuffer[index] == 0x07 ||
                                    dataBuffer[index] == 0x0F ||
                                    dataBuffer[index] == 0x05 ||
                                    dataBuffer[index] == 0x0B ||
                                    dataBuffer[index] == 0x0C 
                                    || dataBuffer[index] == 0x0E)   //***Added to Support for FAT16 partition********//
                        {                           
                            // Accepted ids are 0x04, 0x0E and, when enabled, 0x06 for FAT16, 0x07
                            // for NTFS or exFAT, 0x0B and 0x0C for FAT32, and 0x05 and 0x0F for
                            // extended containers. An offset seen before ends the whole table
                            // walk, not just this entry.
                            if (_partitionOffsets.Contains(currentPartitionTable.Offset))
                            {                               
                                break;
                            }
                            _partitionOffsets.Add(currentPartitionTable.Offset);
                            partitionTable.Add(currentPartitionTable);
                        }
                        else
                        {
                            // Other ids are only logged; the entry is left out of the list.
                            Logger.Error("Unsupported File System Type ID : " + dataBuffer[index]);
                        }

                        //19-06-2008
                        bStatus = true;

                        nextPartitionDiskOffsetFromExtended = currentPartitionTable.OffsetInSectors + totalSpace;
                    }

                    index = index + 16;
                }
            }

            //Applying Recursion to be able to scan XP image
            bStatus = ReadExtendedPartitions(ref dataBuffer, ref partitionTable);

            // Extended containers found above are followed before returning; with no boot
            // signature or no entries that step returns true, so the result depends only on
            // reading extended boot records.
            return bStatus;
        }


        /// <summary>
        /// Follows each extended container in partitionTable once: it reads the 512-byte boot
        /// record at the container's offset and parses it with ReadPartitionsFromExtended, which
        /// calls back here for the next link, so a whole chain is flattened. The logical partitions
        /// found are appended to partitionTable. buffer is passed by reference and ends up holding
        /// the last record read.
        /// </summary>
        private bool ReadExtendedPartitions(ref byte[] buffer, ref List<PartitionInfo> partitionTable)
        {
            if (_partitionExtendedOffsets == null) _partitionExtendedOffsets = new HashSet<long>();
            bool read = true;

            if (partitionTable == null || partitionTable.Count == 0) return read;

            List<PartitionInfo> allPartitions = null;
            for (int pCnt = 0; pCnt < partitionTable.Count; pCnt++)
            {
                if (IsPartitionTypeExtended(partitionTable[pCnt].FileSystemType))
                {
                    // Visited containers are skipped, so a chain whose links loop back ends.
                    if (_partitionExtendedOffsets.Contains(partitionTable[pCnt].Offset)) continue;
                    _partitionExtendedOffsets.Add(partitionTable[pCnt].Offset);

                    buffer = null;
                    read = GetDataBufferFromDiskOffset(partitionTable[pCnt].Offset, out buffer, 512);

                    if (read && IsBootSignatureFound(ref buffer))
                    {
                        // The end of the container, its byte offset plus its byte size, is passed
                        // as the fallback position for an entry whose own offset fails the
                        // boot-signature test.
                        read = ReadPartitionsFromExtended(0, ref buffer, out allPartitions, partitionTable[pCnt], partitionTable[pCnt].Offset + partitionTable[pCnt].TotalSpace);
                    }
                }
            }

            //Adding the generated list back to the main partition table list.
            if (allPartitions != null && allPartitions.Count > 0)
            {
                while (allPartitions.Count > 0)
                {
                    // Items are taken from the end of the list, so they arrive in reverse of the
                    // order they were found.
                    PartitionInfo partitionInfo = allPartitions[allPartitions.Count - 1];
                    partitionTable.Add(partitionInfo);
                    allPartitions.RemoveAt(allPartitions.Count - 1);
                }
            }

            return read;
        }

        /// <summary>
        /// Parses one extended boot record. Unlike the MBR walk, it stops at the first entry whose
        /// type byte is 0. Extended_05 entries, the links to the next record, count from the outer
        /// container start in Extended13HBlock_OffsetInSector; all others count from this record's
        /// own start. When the computed sector has no boot signature it tries the end of the
        /// container, then the end of the previous entry.
        /// </summary>
        private bool ReadPartitionsFromExtended(int index, ref byte[] dataBuffer, out List<PartitionInfo> partitionTable, PartitionInfo partitionInfo, long nextPartitionDiskOffsetFromExtended)
        {
            if (_partitionOffsets == null) _partitionOffsets = new HashSet<long>();
            long refExtendedOffset = partitionInfo.TotalSpace;

            bool bStatus = true;

            index = index + 450;
            partitionTable = null;
            long flagEER = 0;

            if (IsBootSignatureFound(ref dataBuffer))
            {
                while (index < dataBuffer.Length && dataBuffer[index] != 0 && index < 512)
                {
                    if (dataBuffer[index] != 0x00)
                    {
                        long offset = 0;
                        long offsetInSectors = 0;
                        long totalSpace = 0;

                        int tempIndex = index;
                        PartitionInfo currentPartitionTable = new PartitionInfo();

                        currentPartitionTable.FileSystemType = (FileSystemType)dataBuffer[tempIndex];
                        tempIndex += 4;

                        offsetInSectors = BitConverter.ToUInt32(dataBuffer, tempIndex);

                        tempIndex = tempIndex + 4;

                        // With the outer container at sector 1000000 and this record there, a
                        // logical entry starting at 2048 lands at sector 1002048, while a link
                        // entry starting at 500000 points to the next record at sector 1500000.
                        if (currentPartitionTable.FileSystemType == FileSystemType.Extended_05)
                            offsetInSectors = offsetInSectors + Extended13HBlock_OffsetInSector;
                        else
                            offsetInSectors = offsetInSectors + ((partitionInfo == null) ? 0 : partitionInfo.OffsetInSectors);

                        offset = offsetInSectors * 512;

                        totalSpace = BitConverter.ToUInt32(dataBuffer, tempIndex);
                        currentPartitionTable.TotalSpace = totalSpace * 512;
                        tempIndex = tempIndex + 4;

                        //26-06-2008
                        if (partitionTable == null)
                            partitionTable = new List<PartitionInfo>();

                        if (IsValidPartitionOffset(offset, currentPartitionTable))
                        {
                            currentPartitionTable.Offset = offset;
                            currentPartitionTable.OffsetInSectors = offsetInSectors;
                        }
                        else
                        {
                            // Fallback positions are byte offsets, hence the division by 512 when
                            // the sector is set.
                            if (nextPartitionDiskOffsetFromExtended > 0)
                            {
                                offset = nextPartitionDiskOffsetFromExtended;

                                if (IsValidPartitionOffset(offset, currentPartitionTable))
                                {
                                    currentPartitionTable.Offset = nextPartitionDiskOffsetFromExtended;
                                    currentPartitionTable.OffsetInSectors = nextPartitionDiskOffsetFromExtended / 512;

                                }
                                else
                                {
                                    //Check from next partition.
                                    offset = flagEER;
                                    // flagEER is 0 for the first entry of a record, so this last
                                    // fallback applies only from the second entry on.
                                    if (flagEER > 0 && IsValidPartitionOffset(offset, currentPartitionTable))
                                    {
                                        currentPartitionTable.Offset = offset;
                                        currentPartitionTable.OffsetInSectors = offset / 512;
                                    }

                                }
                            }
                        }


                        // Same accepted ids as the MBR walk except 0x04; again a repeated offset
                        // ends the walk of this record.
                        if ((dataBuffer[index] == 0x06 && ConfigurationSettings.IsFAT16Supported) ||
                                    dataBuffer[index] == 0x07 ||
                                    dataBuffer[index] == 0x0F ||
                                    dataBuffer[index] == 0x0E ||
                                    dataBuffer[index] == 0x05 ||
                                    dataBuffer[index] == 0x0B ||
                                    dataBuffer[index] == 0x0C)
                        {
                            if (_partitionOffsets.Contains(currentPartitionTable.Offset))
                            {
                                break;
                            }
                            _partitionOffsets.Add(currentPartitionTable.Offset);
                            partitionTable.Add(currentPartitionTable);
                        }

                        bStatus = true;
                        // End of this entry in bytes, the fallback for the next entry. For an
                        // entry that found no valid position, Offset is 0, so this is just its
                        // size.
                        flagEER = currentPartitionTable.Offset + currentPartitionTable.TotalSpace;
                    }

                    index = index + 16;
                }
            }

            // Recurses into the link entries just collected; dataBuffer is overwritten by the next
            // record.
            bStatus = ReadExtendedPartitions(ref dataBuffer, ref partitionTable);

            return bStatus;
        }

        /// <summary>
        /// Walks GPT entries from byte 1024 (sector 2), 128 bytes each: a zero type GUID ends the
        /// list; otherwise the first and last sector at entry bytes 32 and 40 and the UTF-16 name
        /// at byte 56 are read. Each entry's boot sector is then read to learn its file system, and
        /// only NTFS, FAT32, exFAT and, when enabled, FAT16 partitions are kept, their offsets
        /// going into _partitionOffsets.
        /// </summary>
        private List<PartitionInfo> GetGPTEntries(byte[] dataBuffer)
        {
            List<PartitionInfo> partitionTable = null;

            if (dataBuffer != null && dataBuffer.Length >= 17408)
            {
                if (IsGPTHeaderFound(dataBuffer))
                {
                    //Sec 1 and 2 = 512 bytes Protective MBR partition
                    //LBA 1 = 512 - 1023 bytes GPT Header
                    //LBA 2 - 33 = 1024 - 17407 bytes GPT Entries
                    int index = 1024;
                    int maxPartitions = 128;
                    int currentPartition = 0;

                    while (index < dataBuffer.Length && currentPartition < maxPartitions)
                    {
                        //Due to padding in every 16 bytes, the below condition can be 
                        //used to detect invalid partition table.
                        if (IsValidGPTPartition(dataBuffer, index) == false)
                        {
                            break;
                        }
                        index = index + 32;

                        PartitionInfo partition = new PartitionInfo();
                        partition.OffsetInSectors = BitConverter.ToInt64(dataBuffer, index);
                        index = index + 8;
                        partition.Offset = partition.OffsetInSectors * 512;
                        partition.PartitionID = new PartitionId();
                        partition.PartitionID.PartitionIdOrOffset = partition.Offset;


                        // The last sector is inclusive: first sector 2048 and last sector 206847
                        // give offset 1048576 and size 206848 × 512 − 1048576 = 104857600 bytes.
                        partition.TotalSpace = (BitConverter.ToInt64(dataBuffer, index) + 1) * 512 - partition.Offset;
                        index = index + 8;
                        // Skips the 8 attribute bytes so the index lands on the name.
                        index = index + 8;

                        byte[] lableDataBytes = new byte[72];
                        Array.Copy(dataBuffer, index, lableDataBytes, 0, 72);
                        partition.PartitionLabel = System.Text.UnicodeEncoding.Unicode.GetString(lableDataBytes);
                        // The 72-byte field holds 36 UTF-16 characters padded with NULs, which are
                        // removed.
                        partition.PartitionLabel = partition.PartitionLabel.Replace("\0", string.Empty);

                        if (partitionTable == null) partitionTable = new List<PartitionInfo>();

                        partitionTable.Add(partition);
                        index = index + 72;
                        currentPartition++;
                    }
                }
            }

            if (partitionTable != null && partitionTable.Count > 0)
            {
                List<PartitionInfo> validPartitionTable = new List<PartitionInfo>();

                for (int index = 0; index < partitionTable.Count; index++)
                {
                    //The partition info object contains the offset. We use that offset to read the partition type and populate the partion range.
                    PartitionInfo temp = partitionTable[index];
                    ReadBootSector(ref temp);

                    if (temp.FileSystemType == FileSystemType.NTFS ||
                        temp.FileSystemType == FileSystemType.FAT32 ||
                        (temp.FileSystemType == FileSystemType.FAT16 && ConfigurationSettings.IsFAT16Supported) ||
                        temp.FileSystemType == FileSystemType.exFAT)
                    {
                        _partitionOffsets.Add(temp.Offset);
                        validPartitionTable.Add(temp);
                    }
                }

                partitionTable = validPartitionTable;
            }

            return partitionTable;
        }

        /// <summary>
        /// True when the sector at the byte offset ends in 55 AA. The sector is stored as the
        /// entry's BootSector either way, so a failing entry keeps the sector that was read, or
        /// null when the read failed.
        /// </summary>
        private bool IsValidPartitionOffset(long startOffset, PartitionInfo currentPartitionInfo)
        {
            bool bStatus = false;

            if (startOffset >= 0)
            {
                Byte[] byteBuffer = null;

                bStatus = GetDataBufferFromDiskOffset(startOffset, out byteBuffer, 512);

                // The read result is overwritten; only the signature decides.
                bStatus = IsBootSignatureFound(ref byteBuffer);

                currentPartitionInfo.BootSector = byteBuffer;
            }

            return bStatus;
        }

        /// <summary>
        /// Reads the sector at the partition's offset and takes bytes per sector from byte 11 and
        /// sectors per cluster from byte 13, so 512 and 8 give 4096-byte clusters. BootSector and
        /// FileSystemType change only when a known signature is found; otherwise the type is left
        /// as it was.
        /// </summary>
        private bool ReadBootSector(ref PartitionInfo partitionInfo)
        {
            bool bStatus = false;

            long startOffset = partitionInfo.Offset; //16-06-2008

            Byte[] byteBuffer = null;

            bStatus = GetDataBufferFromDiskOffset(startOffset, out byteBuffer, 512);

            if (bStatus && byteBuffer != null && byteBuffer.Length == 512)
            {
                //File system can be any of FAT12/16, FAT32, NTFS
                //30-06-2008
                partitionInfo.BytesPerSectors = BitConverter.ToUInt16(byteBuffer, 11);
                partitionInfo.SectorsPerCluster = (long)byteBuffer[13];
                partitionInfo.BytesPerCluster = (partitionInfo.BytesPerSectors * partitionInfo.SectorsPerCluster);

                FileSystemType? fsType = GetFileSystemType(byteBuffer);
                if (fsType != null)
                {
                    partitionInfo.BootSector = byteBuffer;
                    partitionInfo.FileSystemType = (FileSystemType)fsType.Value;
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Order is NTFS, FAT32, FAT16, exFAT. This yields FileSystemType.FAT16 where the
        /// lost-partition sweep yields FAT12_16; ReadPartialInformation builds a FAT16Reader for
        /// both. Null means no signature matched.
        /// </summary>
        private FileSystemType? GetFileSystemType(Byte[] dataBuffer)
        {
            //Indicates the default NULL (0x00) partition type.
            FileSystemType? fileSystemType = null;

            if (IsNTFSSignatureFound(dataBuffer)) fileSystemType = FileSystemType.NTFS;
            else if (IsFAT32SignatureFound(dataBuffer)) fileSystemType = FileSystemType.FAT32;
            else if (IsFAT16SignatureFound(dataBuffer)) fileSystemType = FileSystemType.FAT16;
            else if (IsexFATSignatureFound(dataBuffer)) fileSystemType = FileSystemType.exFAT;

            return fileSystemType;
        }

        /// <summary>
        /// Bytes 3 to 6 of an NTFS boot sector hold NTFS in the OEM name. Like the other signature
        /// tests, this one throws on a null or too short buffer.
        /// </summary>
        private bool IsNTFSSignatureFound(Byte[] dataBuffer)
        {
            bool bStatus = false;

            if (dataBuffer[3] == 'N' && dataBuffer[4] == 'T' && dataBuffer[5] == 'F' && dataBuffer[6] == 'S') bStatus = true;
            return bStatus;
        }

        /// <summary>
        /// FAT32 keeps its type label at bytes 82 to 86 of the boot sector.
        /// </summary>
        private bool IsFAT32SignatureFound(Byte[] dataBuffer)
        {
            bool bStatus = false;

            if (dataBuffer[82] == 'F' && dataBuffer[83] == 'A' && dataBuffer[84] == 'T' && dataBuffer[85] == '3' && dataBuffer[86] == '2') bStatus = true;
            return bStatus;
        }

        /// <summary>
        /// FAT12 and FAT16 keep theirs at bytes 54 to 58; only the text FAT16 is matched here.
        /// </summary>
        private bool IsFAT16SignatureFound(Byte[] dataBuffer)
        {
            bool bStatus = false;

            if (dataBuffer[54] == 'F' && dataBuffer[55] == 'A' && dataBuffer[56] == 'T' && dataBuffer[57] == '1' && dataBuffer[58] == '6') bStatus = true;
            return bStatus;
        }

        /// <summary>
        /// Same test as IsexFATSignatureFound.
        /// </summary>
        private bool IsexFAT(Byte[] dataBuffer)
        {
            //04 45 58 46 41 54
            if (dataBuffer[3] == 'E' && dataBuffer[4] == 'X' && dataBuffer[5] == 'F' && dataBuffer[6] == 'A' & dataBuffer[7] == 'T') return true;
            return false;
        }

        /// <summary>
        /// The GPT header at the start of sector 1, byte 512, begins with EFI PART.
        /// </summary>
        private bool IsGPTHeaderFound(Byte[] dataBuffer)
        {
            bool bStatus = false;

            if (dataBuffer[512] == 'E' && dataBuffer[513] == 'F' && dataBuffer[514] == 'I' && dataBuffer[515] == ' ' && dataBuffer[516] == 'P'
                && dataBuffer[517] == 'A' && dataBuffer[518] == 'R' && dataBuffer[519] == 'T') bStatus = true;
            return bStatus;
        }

        /// <summary>
        /// A GPT entry is in use when its first 16 bytes, the partition type GUID, are not all
        /// zero.
        /// </summary>
        private bool IsValidGPTPartition(byte[] dataBuffer, int startIndex)
        {
            bool success = true;
            if (dataBuffer[startIndex] == 0 && dataBuffer[startIndex + 1] == 0 && dataBuffer[startIndex + 2] == 0 && dataBuffer[startIndex + 3] == 0 && dataBuffer[startIndex + 4] == 0
                && dataBuffer[startIndex + 5] == 0 && dataBuffer[startIndex + 6] == 0 && dataBuffer[startIndex + 7] == 0 && dataBuffer[startIndex + 8] == 0 && dataBuffer[startIndex + 9] == 0
                && dataBuffer[startIndex + 10] == 0 && dataBuffer[startIndex + 11] == 0 && dataBuffer[startIndex + 12] == 0 && dataBuffer[startIndex + 13] == 0 && dataBuffer[startIndex + 14] == 0
                && dataBuffer[startIndex + 15] == 0) success = false;

            return success;
        }

        /// <summary>
        /// Both MBR extended kinds, Extended_05 and Extended_0F, count as containers.
        /// </summary>
        private bool IsPartitionTypeExtended(FileSystemType type)
        {
            bool bStatus = false;

            if (type == FileSystemType.Extended_0F || type == FileSystemType.Extended_05) bStatus = true;

            return bStatus;
        }

        /// <summary>
        /// Builds a table straight from the MBR without following extended containers: it counts
        /// the non-zero type bytes at 450, 466, 482 and 498, then parses that many consecutive
        /// entries from byte 446, reading the type at entry byte 4, the start sector at 8 and the
        /// count at 12. A disk whose first entry is 0xEE returns null.
        /// </summary>
        private PartitionInfo[] GetPartitionTable(ref byte[] dataBuffer, out Dictionary<string, IFileSystemReader> fileSystemReaders)
        {
            PartitionInfo[] partitionTable = null;
            fileSystemReaders = null;

            if (IsBootSignatureFound(ref dataBuffer))
            {
                if (!IsGPTFound(ref dataBuffer))
                {
                    short partitionCount = GetPartitionCount(ref dataBuffer);

                    if (partitionCount > 0)
                    {
                        partitionTable = new PartitionInfo[partitionCount];

                        short index = 0;
                        int partitionIndex = 446;

                        //To skip the status of the partition.
                        while (index < partitionCount)
                        {
                            partitionTable[index] = new PartitionInfo();

                            partitionIndex = partitionIndex + 1;

                            partitionIndex = partitionIndex + 3;

                            partitionTable[index].FileSystemType = (FileSystemType)dataBuffer[partitionIndex];

                            //The call to a extended partition is not required.
                            partitionIndex = partitionIndex + 1;

                            partitionIndex = partitionIndex + 3;

                            partitionTable[index].OffsetInSectors = BitConverter.ToUInt32(dataBuffer, partitionIndex);
                            partitionIndex = partitionIndex + 4;

                            // Start sector to bytes: sector 2048 is offset 1048576.
                            partitionTable[index].Offset = partitionTable[index].OffsetInSectors * 512;

                            partitionTable[index].TotalSpace = BitConverter.ToUInt32(dataBuffer, partitionIndex) * 512;
                            partitionIndex = partitionIndex + 4;

                            index++;
                        }

                        ReadPartialInformation(ref partitionTable, out fileSystemReaders);
                    }
                }
            }

            return partitionTable;
        }

        //Heavy Call
        private bool ReadPartialInformation(ref PartitionInfo[] partitionTable, out Dictionary<string, IFileSystemReader> fileSystemReaders)
        {
            // For every entry that is neither NA nor extended, sets a PartitionId from this
            // reader's ID and the offset, builds the matching file-system reader under a new GUID,
            // lets it refine the entry through GetPartitionInformation and registers it. Entries
            // typed NTFS or exFAT are told apart by their boot sector; FAT32 and FAT16 entries get
            // their reader without a signature check. Every processed entry is then labelled with
            // the image file name.
            bool bStatus = true;

            // From ReadPartitionTable this out parameter is the _fileSystemReaders field itself,
            // so this assignment keeps any reader already registered, such as the RAW one.
            fileSystemReaders = _fileSystemReaders;

            //1024 bytes of data at 512 offset for NTFS Boot Sector.
            //At 1024 bytes for the NTFS Master File Table
            //1 byte of data at 1024 bytes for the Master File Table Allocation Info.
            if (partitionTable != null && partitionTable.Length > 0)
            {
                if (fileSystemReaders == null) fileSystemReaders = new Dictionary<string, IFileSystemReader>();
                for (int index = 0; index < partitionTable.Length; index++)
                {
                    if (partitionTable[index].FileSystemType == FileSystemType.NA) continue; // the RAW disk's reader is already registered under its own ID
                    partitionTable[index].PartitionID = new PartitionId(ReaderID, partitionTable[index].Offset.ToString());

                    //11-06-2008, no need to read extended partition type, it's addressed via dynamic addition of inside partitions, This extended won't be readable
                    if (IsPartitionTypeExtended(partitionTable[index].FileSystemType))
                    {
                        continue;
                    }

                    if (FileSystemType.NTFS == partitionTable[index].FileSystemType || FileSystemType.exFAT == partitionTable[index].FileSystemType)
                    {
                        partitionTable[index].PartitionID.ReaderId = System.Guid.NewGuid().ToString();

                        // An entry typed NTFS or exFAT whose sector carries neither signature gets
                        // a reader ID but no reader.
                        if (bStatus && IsNTFSSignatureFound(partitionTable[index].BootSector))
                        {
                            NTFSReader ntfsReader = new NTFSReader(this, partitionTable[index], SysReaderInstance);
                            ntfsReader.GetPartitionInformation(ref partitionTable[index]);
                            fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, ntfsReader);
                       //exFAT support in scanning mode. This else if condition is in sync with the ReadPartitionTable() in this class            
                        }
                        else if (bStatus && IsexFAT(partitionTable[index].BootSector))
                        {
                            // Retyped so later checks see exFAT even when the table called it
                            // NTFS.
                            partitionTable[index].FileSystemType = FileSystemType.exFAT;
                            exFATReader exReader = new exFATReader(this, partitionTable[index], SysReaderInstance);
                            exReader.GetPartitionInformation(ref partitionTable[index]);
                            fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, exReader);
                        }
                    }
                    else if (FileSystemType.FAT32 == partitionTable[index].FileSystemType || FileSystemType.NTFSOnFAT32 == partitionTable[index].FileSystemType)
                    {
                        partitionTable[index].PartitionID.ReaderId = System.Guid.NewGuid().ToString();

                        FAT32Reader fat32Reader = new FAT32Reader(this, partitionTable[index], SysReaderInstance);
                        fat32Reader.GetPartitionInformation(ref partitionTable[index]);
                        fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, fat32Reader);
                    }
                    else if (FileSystemType.FAT16 == partitionTable[index].FileSystemType || 
                            FileSystemType.FAT12_16 == partitionTable[index].FileSystemType ||
                            FileSystemType.NTFSOnFAT16 == partitionTable[index].FileSystemType)
                    {
                        partitionTable[index].PartitionID.ReaderId = System.Guid.NewGuid().ToString();

                        FAT16Reader fat16Reader = new FAT16Reader(this, partitionTable[index], SysReaderInstance);
                        fat16Reader.GetPartitionInformation(ref partitionTable[index]);
                        fileSystemReaders.Add(partitionTable[index].PartitionID.ReaderId, fat16Reader);

                    }

                    try
                    {
                        string fileName = Path.GetFileName(FilePath);
                        // The label is the image file name for every partition, so names read from
                        // GPT entries earlier do not survive.
                        partitionTable[index].PartitionLabel = fileName;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex.Message);
                    }
                } //End of for loop.

                bStatus = true;

            }


            return bStatus;
        }
        /// <summary>
        /// Counts non-zero type bytes in the four MBR entries; empty slots in between do not stop
        /// the count.
        /// </summary>
        private short GetPartitionCount(ref byte[] buffer)
        {
            short count = 0;

            if (buffer != null && buffer.Length >= 512)
            {
                if (buffer[450] != 0) count++;
                if (buffer[466] != 0) count++;
                if (buffer[482] != 0) count++;
                if (buffer[498] != 0) count++;
            }

            return count;
        }

        //Redundant - 11-06-2008
        private bool IsGPTFound(ref Byte[] dataBuffer)
        {
            // True when the first MBR entry is of type 0xEE.
            bool bStatus = false;

            if (dataBuffer != null && dataBuffer.Length >= 512)
            {
                if (dataBuffer[450] == 0xee) bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Raises ePartitionFound for each entry and returns true when there was at least one.
        /// </summary>
        private bool RaisePartitionFoundEvents(PartitionInfo[] partitionTable)
        {
            bool bStatus = false;

            if (partitionTable != null)
            {
                for (int index = 0; index < partitionTable.Length; index++)
                {
                    if (ePartitionFound != null) ePartitionFound(partitionTable[index]);
                    bStatus = true;
                }
            }

            return bStatus;
        }

        //27-06-2008
        private int ReadFromNTFS(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            // Reads a whole NTFS file whose record comes from the database through GetFile.
            // Resident data is read straight from the MFT at MFTStartOffset + node × 1024 + the
            // offset kept in VMReaderStream: with the MFT at 4194304, node 40 and offset 24 that
            // is 4235288. Non-resident data is fetched through SysFileIOMonitor. Returns -1 when
            // the non-resident fetch fails.
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            NTFSReader ntfsReader = currentFileSystemReader as NTFSReader;

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            // The monitor object returned by Instance() is given the current file and this reader
            // before any data is fetched through it.
            sysFile.CurrentSysFile = GetFile(p_objFileID);
            sysFile.StorageReaderInstance = this;

            if (sysFile.CurrentSysFile.IsDataResident)
            {
                long fileActualSize = sysFile.CurrentSysFile.ActualSize;
                long fileNodeNumber = sysFile.CurrentSysFile.FileID.FileNodeNumber;

                long diskOffset = ntfsReader.MFTStartOffset + (fileNodeNumber * 1024) + Convert.ToInt32(sysFile.CurrentSysFile.VMReaderStream);

                bStatus = GetDataBufferFromDiskOffset(diskOffset, out p_btBuffer, (int)fileActualSize);
                bytesRead = p_btBuffer.Length;
            }
            else
            {
                //***START OF TEMPORARY FIX FOR 10-FEB-2012 VERSION
                //Have NumberOfClustersss global, destroyed it once it uses.
                //This is to avoid sequential reading of previous data runs.
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    // Files are compared by node number only. A new file becomes the active one
                    // and its counter restarts at 0; reading the same file again passes the
                    // counter's current value.
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }
                //***END OF TEMPORARY FIX FOR 10-FEB-2012 VERSION

                bStatus = sysFile.GetDataBufferFromNonResidentData(ntfsReader.CurrentSysStorageReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;
        }

        /// <summary>
        /// RAW partitions reach this method too; for them the record comes from this class's
        /// database-backed GetFile, while a FAT32Reader supplies its own. Only non-resident files
        /// are read; a file flagged resident returns -1.
        /// </summary>
        private int ReadFromFAT32(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            FAT32Reader fat32Reader = (currentFileSystemReader as FAT32Reader);

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            sysFile.CurrentSysFile = fat32Reader != null ? fat32Reader.GetFile(p_objFileID) : GetFile(p_objFileID);
            sysFile.StorageReaderInstance = this;

            if (!sysFile.CurrentSysFile.IsDataResident)
            {
                //***START OF TEMPORARY FIX FOR 10-FEB-2012 VERSION
                //Have NumberOfClustersss global, destroyed it once it uses.
                //This is to avoid sequential reading of previous data runs.
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }
                //***END OF TEMPORARY FIX FOR 10-FEB-2012 VERSION

                bStatus = sysFile.GetDataBufferFromNonResidentData(SysReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;
        }

        //28-06-2008
        private int ReadFromFAT16(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            // FAT16 form of the same read: the record comes from the FAT16Reader itself and the
            // data is read through that reader's SysReader.
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            FAT16Reader fat16Reader = (currentFileSystemReader as FAT16Reader);

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            sysFile.CurrentSysFile = (currentFileSystemReader as FAT16Reader).GetFile(p_objFileID);
            sysFile.StorageReaderInstance = this;

            if (!sysFile.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }

                bStatus = sysFile.GetDataBufferFromNonResidentData(fat16Reader.CurrentSysStorageReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;
        }
        #endregion

        #region Public Function

        /// <summary>
        /// Raises eUpdatePercent only for a value within 0 to 100 that is above the shared
        /// high-water mark: after 40, a call with 30 or 105 is ignored and one with 41 is raised.
        /// Always returns true.
        /// </summary>
        public bool RaisePercentageEvent(int percentage)
        {
            bool bStatus = true;

            if (percentage >= 0 && percentage <= 100)
            {
                if (CurrentPercentage < percentage)
                {
                    CurrentPercentage = percentage;
                    if (eUpdatePercent != null) eUpdatePercent(percentage);
                }
            }

            return bStatus;
        }

        /// <summary>
        /// Boot signature: 0x55 at byte 510 and 0xAA at byte 511. A null buffer or one shorter than
        /// 512 bytes gives false.
        /// </summary>
        public bool IsBootSignatureFound(ref byte[] dataBuffer)
        {
            bool bStatus = false;
            if (dataBuffer != null && dataBuffer.Length >= 512)
            {
                if (dataBuffer[511] == 0xaa && dataBuffer[510] == 0x55) bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Block index of a virtual byte offset: with 2 MiB blocks, offset 5242880 (5 MiB) is block
        /// 2.
        /// </summary>
        public int GetBATIndex(long diskOffset)
        {
            int index = (int)Math.Floor((double)diskOffset / _blockSize);

            return index;
        }

        /// <summary>
        /// Returns _chunkRatio, which starts at -1.
        /// </summary>
        public int GetChunckRatio()
        {
            return _chunkRatio;
        }

        /// <summary>
        /// Reads size bytes at a virtual-disk byte offset. A fixed image is read straight from the
        /// file. A dynamic image is read piece by piece: each piece stops at a block boundary, an
        /// unallocated block supplies zeros, and an allocated one is read from the file at its
        /// table entry × 512 plus the footer's DataOffset plus the offset inside the block. Any
        /// exception, and any other image type, returns false with the buffer null.
        /// </summary>
        public bool GetDataBufferFromDiskOffset(long diskOffset, out Byte[] p_byteDataBuffer, int size)
        {
            bool bStatus = false;

            long offsetInBlock = -1;
            long blockNumber = -1;

            long currentReadBytes = 0;
            Byte[] byteBuffer = new Byte[size];
            Byte[] byteBufferChunk = new Byte[_blockSize];

            long bytesLeftToRead = size;
            int bufferIndex = 0;

            int sizeToRead = size;

            p_byteDataBuffer = null;

            try
            {
                if (CurrentVHDType == VHDTypeEnum.Dynamic)
                {
                    while (currentReadBytes < size)
                    {
                        //Added this code here to check if the input size read is greater than 2MB
                        if (size > _blockSize)
                        {
                            byteBufferChunk = new Byte[_blockSize];
                            sizeToRead = (int)_blockSize;
                        }
                        else
                        {
                            byteBufferChunk = new Byte[size];
                        }

                        if ((currentReadBytes + sizeToRead) > size) sizeToRead = (int)(size - currentReadBytes);
                        // This bound replaces the two above: a piece ends at the request's end or
                        // the block's end. Reading 512 bytes at 2097000 with 2 MiB blocks takes
                        // 152 bytes from block 0, then 360 from block 1.
                        sizeToRead = (int)Math.Min(size - currentReadBytes, _blockSize - diskOffset % _blockSize); // a read stops at the end of its block

                        int BATIndex = GetBATIndex(diskOffset);
                        // Leaves with p_byteDataBuffer still null and the status of the last
                        // piece, which is false when this is the first piece.
                        if (BATIndex > _blockAllocationTable.Length - 1 || BATIndex < 0) return bStatus;

                        // uint.MaxValue marks a block never written; the freshly allocated chunk
                        // is all zeros, so the gap reads as zeros without touching the file.
                        if (_blockAllocationTable[BATIndex] == uint.MaxValue)
                        {
                            Array.Copy(byteBufferChunk, 0, byteBuffer, bufferIndex, sizeToRead);

                            diskOffset = diskOffset + sizeToRead;
                            currentReadBytes = currentReadBytes + sizeToRead;
                            bufferIndex = bufferIndex + sizeToRead;

                            bStatus = true;
                        }
                        else
                        {
                            int currentOffset = (int)(diskOffset % _blockSize);

                            // Offset 4195304 is 1000 bytes into block 2; if that block's entry is
                            // 4096 and DataOffset is 512, the file is read at 4096 × 512 + 512 +
                            // 1000 = 2098664.
                            long offset = ((long)(_blockAllocationTable[BATIndex]) * 512) + _vhdFooter.Value.DataOffset + currentOffset;

                            bStatus = SysReaderInstance.Read(out byteBufferChunk, (long)offset, sizeToRead);

                            // Advances by the length the read actually returned rather than by
                            // sizeToRead.
                            Array.Copy(byteBufferChunk, 0, byteBuffer, bufferIndex, byteBufferChunk.Length);

                            bufferIndex = bufferIndex + byteBufferChunk.Length;
                            diskOffset = diskOffset + byteBufferChunk.Length;
                            currentReadBytes = currentReadBytes + byteBufferChunk.Length;
                        }
                    }

                    p_byteDataBuffer = byteBuffer;
                }
                else if (CurrentVHDType == VHDTypeEnum.Fixed)
                {
                    // A fixed image is the raw disk followed by its footer, so virtual and file
                    // offsets are the same.
                    bStatus = SysReaderInstance.Read(out p_byteDataBuffer, diskOffset, size);
                }
            }
            catch (Exception)
            {
                bStatus = false;
            }

            return bStatus;

        }

        #endregion

        #region IStorageReader Members

        /// <summary>
        /// Kept in the storage parameters. Setting it does not reopen SysReaderInstance, which
        /// stays on the file opened by the constructor.
        /// </summary>
        public string FilePath
        {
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
        /// The array built by the constructor itself, or null when the leading sectors of the disk
        /// could not be read.
        /// </summary>
        public PartitionInfo[] GetPartitions()
        {
            return _patitionTable;
        }

        public SysFile FileToPreview { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }

        public void GetAllFiles()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Rebuilds each requested file from the database through GetFile; every supported reader
        /// type takes the same path, and IDs whose reader is of another type add nothing. An
        /// unknown reader ID throws on the dictionary lookup and is logged; if the list exists but
        /// is still empty then, the first ID is fetched once more directly. Returns null for empty
        /// input or when nothing was found.
        /// </summary>
        public SysFile[] GetFiles(FileID[] p_objFileIDs)
        {
            List<SysFile> objSysFiles = null;
            try
            {
                if (p_objFileIDs != null && p_objFileIDs.Length > 0)
                {
                    {
                        objSysFiles = new List<SysFile>();
                        foreach (FileID objID in p_objFileIDs)
                        {
                            IFileSystemReader currentReader = (_fileSystemReaders[objID.ParentFolderID.PartitionID.ReaderId]);
                            if (currentReader is NTFSReader)
                            {
                                objSysFiles.Add(GetFile(objID));
                            }
                            else if (currentReader is FAT32Reader)
                            {
                                objSysFiles.Add(GetFile(objID));

                            }
                            else if (currentReader is FAT16Reader || currentReader is exFATReader || currentReader is RAWReader)
                            {
                                objSysFiles.Add(GetFile(objID));
                            }            

                        }

                        if (objSysFiles != null && objSysFiles.Count > 0) return objSysFiles.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.StackTrace);
            }
            if (objSysFiles != null && objSysFiles.Count == 0)
                objSysFiles.Add(GetFile(p_objFileIDs[0]));

            if (objSysFiles != null && objSysFiles.Count > 0) return objSysFiles.ToArray();
            else return null;
        }

        /// <summary>
        /// Lists one folder through its partition's reader, which raises the items as events. The
        /// reader is found by the folder's partition reader ID and used only when its own ReaderID
        /// equals the folder's ReaderID, ignoring case. An unknown partition reader ID throws from
        /// the dictionary lookup.
        /// </summary>
        public bool GetFolderFiles(FolderID p_objFolderID)
        {
            bool bStatus = true;
            IFileSystemReader fileSystemReader = null;

            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                fileSystemReader = _fileSystemReaders[p_objFolderID.PartitionID.ReaderId];
                if (fileSystemReader != null && string.Compare(fileSystemReader.ReaderID, p_objFolderID.ReaderID, true) == 0)
                {
                    fileSystemReader.GetFolderObjects(p_objFolderID);
                }
            }

            CurrentPercentage = 0;
            return bStatus;
        }

        /// <summary>
        /// Like the single-argument form, but in database mode the folder's files are read back
        /// from the database instead of the image.
        /// </summary>
        public bool GetFolderFiles(FolderID p_objFolderID, string FolderPath)
        {
            //checking from stopper1 in system folder selection
            _isStopGetFolderObjects = false;
            bool bStatus = true;
            IFileSystemReader fileSystemReader = null;

            try
            {
                if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
                {
                    fileSystemReader = _fileSystemReaders[p_objFolderID.PartitionID.ReaderId];
                    if (!ConfigurationSettings.IsDataBaseMode)
                    {
                        if (fileSystemReader != null && string.Compare(fileSystemReader.ReaderID, p_objFolderID.ReaderID, true) == 0)
                        {
                            fileSystemReader.GetFolderObjects(p_objFolderID);
                        }
                    }
                    else
                    {
                        // Rows are addressed by column position, so the query behind this call has
                        // to return its eighteen columns in exactly the order read below.
                        DataSet dt_GetAllRows = _DALInstance.getFolderFilesFromDataBase(p_objFolderID, FolderPath, p_objFolderID.PartitionID.PartitionIdOrOffset.ToString());

                        foreach (DataRow row in dt_GetAllRows.Tables[0].Rows)
                        {
                            //checking from stopper2 in system folder selection
                            if (_isStopGetFolderObjects)
                            {
                                break;
                            }
                            DataSet datasetDataRunAttributes = null;
                            SysFile readerfile = new SysFile();

                            readerfile.ActualSize = (long)row[0];
                            readerfile.Attributes = (int)row[1];
                            readerfile.Created = (DateTime)row[2];
                            readerfile.Deleted = (Boolean)(row[3]);


                            readerfile.FileID = new FileID();
                            readerfile.FileID.FileNodeNumber = (long)(row[4]);

                            readerfile.FileID.ParentFolderID = new FolderID();
                            readerfile.FileID.ParentFolderID.FolderNodeNumber = (long)(row[5]);

                            readerfile.FileID.ParentFolderID.PartitionID = new PartitionId();
                            readerfile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)(row[6]);
                            readerfile.FileID.ParentFolderID.PartitionID.ReaderId = (String)(row[7]);

                            readerfile.FolderPath = (String)(row[8]);
                            readerfile.IsDataResident = (Boolean)(row[9]);

                            readerfile.LastAccess = (DateTime)(row[10]);
                            readerfile.Modified = (DateTime)(row[11]);
                            readerfile.Name = (String)(row[12]);
                            // For resident files VMReaderStream keeps the value from the database;
                            // for non-resident files it is replaced by the data-run list loaded
                            // with the key in column 17.
                            readerfile.VMReaderStream = row[13];
                            if (!readerfile.IsDataResident)
                            {
                                datasetDataRunAttributes = _DALInstance.getDataRunAttributesFromDataBase((String)(row[17]));
                                List<DataRunAttribute> listDataRunAttrivutes = getAllDataRunsAttributes(datasetDataRunAttributes);
                                readerfile.VMReaderStream = listDataRunAttrivutes;
                            }
                            readerfile.ShortName = (String)(row[14]);
                            readerfile.SizeOnDisk = (long)(row[15]);
                            readerfile.ReaderStream = row[16];

                            // Sent through the same handler the readers use, so recycle-bin
                            // filtering and database inserts apply as they do during a scan.
                            FileSystemReader_eFileFoundEvent(readerfile);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            CurrentPercentage = 0;
            return bStatus;
        }

        /// <summary>
        /// Fetches each file by ID and folder path from the database, skipping IDs with no row; a
        /// StopScan during the loop ends it early. Returns null when the input is empty or nothing
        /// was found.
        /// </summary>
        public SysFile[] GetFiles(List<KeyValuePair<FileID, string>> p_listFileIDsPath)
        {
            //Adding isStopGetFolderObjects
            _isStopGetFolderObjects = false;
            List<SysFile> objSysFiles = null;
            if (p_listFileIDsPath != null && p_listFileIDsPath.Count > 0)
            {
                objSysFiles = new List<SysFile>();
                foreach (KeyValuePair<FileID, string> objID in p_listFileIDsPath)
                {
                    //checking from stopper3 in system folder selection
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    SysFile sysFile = GetFile(objID.Key, objID.Value);
                    if (sysFile != null) objSysFiles.Add(sysFile);
                }

                if (objSysFiles != null && objSysFiles.Count > 0) return objSysFiles.ToArray();
            }

            return null;
        }

        public void GetRootDirectoryFiles()
        {
            throw new NotImplementedException();
        }

        public List<SysFolder> GetSubFolders(FolderID p_objFolderID)
        {
            throw new NotImplementedException();
        }

        public int Read(out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Routes a whole-file read to the method for the partition's reader type; RAW partitions
        /// go through the FAT32 path and an unknown type returns -1. Unlike the five-argument
        /// overload, an unknown reader ID throws here.
        /// </summary>
        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize)
        {
            int bytesRead = -1;
            p_btBuffer = null;

            IFileSystemReader currentFileSystemReader = _fileSystemReaders[p_objFileID.ParentFolderID.PartitionID.ReaderId];
            if (currentFileSystemReader is NTFSReader)
            {
                bytesRead = ReadFromNTFS(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
            }
            else if (currentFileSystemReader is FAT32Reader || currentFileSystemReader is RAWReader) // a carved file of a RAW disk is read from its runs as a FAT32 file is
            {
                bytesRead = ReadFromFAT32(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
            }
            else if (currentFileSystemReader is FAT16Reader)
            {
                bytesRead = ReadFromFAT16(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
            }
            else if (currentFileSystemReader is exFATReader)
            {
                bytesRead = ReadFromexFAT(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize);
            }

            return bytesRead;
        }

        /// <summary>
        /// Set once by the constructor to a new GUID; ReadPartialInformation stamps it into every
        /// PartitionId and Scan passes it to CreateDataBase.
        /// </summary>
        public String ReaderID { get; set; }

        /// <summary>
        /// Scans the partitions into the database. It stops any earlier scan, opens or creates the
        /// database for this scan type and reader ID, then per partition hooks the reader's events
        /// to this class's relay handlers and runs NormalScan or FormattedScan. When the database
        /// already existed, folders are read back from it instead and the loop ends. After each
        /// partition in the loop, and once more after the loop, it commits, resolves recycle-bin
        /// names, records which folders hold files and reports 99 then 100 percent.
        /// </summary>
        public bool Scan(FSReaderScanParams p_objScanParams)
        {


            Process.GetCurrentProcess().Refresh();
            // StopScan sets the stop flag and unhooks every reader, so the flag has to be cleared
            // after it, as is done below.
            StopScan();
            bool bStatus = true;
            
            _scanningModeOn = true;
            _isScanningInProgress = true;
            CurrentPercentage = 0;

            //***adding for stopper functionality for stopper1 and stopper2 
            _isStopGetFolderObjects = false;
            _lstAllFolderContainsItem = new List<long>();
            _stopWatch.Reset();
            _stopWatch.Start();
            try
            {
                Logger.Error("InitProc");
                _DALInstance = StorageDAL.DataAccessLayerClass.Instance();
                _DALInstance.CreateDataBase(p_objScanParams.ScanType, ReaderID);
                Logger.Error("Test-1: Success");
                if (!_DALInstance.m_isDataBaseExists)
                {
                    // The partition passed in by the caller is stored only when the database is
                    // new; the loop below overwrites CurrentPartitionInfoToScan.
                    _DALInstance.Insert(p_objScanParams.CurrentPartitionInfoToScan);
                    _DALInstance.commitTransaction();
                }
                Logger.Error("FinProc");
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                // Without a database there is nothing to scan into, so a failure here returns
                // false before any partition is read.
                return false;
            }

            foreach (PartitionInfo temp in _patitionTable)
            {            
                if (_isStopGetFolderObjects) break; // StopScan ends the whole scan, not only the partition being read
                // Lost partitions from the boot-sector sweep are scanned only when a
                // deleted-partition scan was asked for.
                if (!p_objScanParams.isDeletedPartitionScan && temp.PartitionLabelWMI != null && temp.PartitionLabelWMI.Contains("Lost-Partition"))
                    continue;

                p_objScanParams.CurrentPartitionInfoToScan = temp;          

                // A null entry runs every registered reader at once instead of a single one.
                if (p_objScanParams.CurrentPartitionInfoToScan == null)
                {
                    RaisePartitionFoundEvents(_partitionTable);
                    if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
                    {
                        foreach (IFileSystemReader fsr in _fileSystemReaders.Values)
                        {
                            if (eUpdatePercent != null)
                            {
                                eUpdatePercent(0);
                                Logger.Error("UpdatePercent(0)");
                            }
                            fsr.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                            fsr.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                            fsr.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);
                            if (p_objScanParams.ScanType == ScanType.NormalScan)
                                fsr.NormalScan(p_objScanParams);
                            else if (p_objScanParams.ScanType == ScanType.DeepScan)
                                fsr.FormattedScan(p_objScanParams);
                        }
                    }
                    else bStatus = false;
                }
                else
                {
                    try
                    {
                        // Stays false when the partition has no PartitionId or its reader ID is
                        // not registered, and nothing is scanned for it.
                        bStatus = false;
                        if (_fileSystemReaders != null && _fileSystemReaders.Count > 0 && p_objScanParams.CurrentPartitionInfoToScan.PartitionID != null)
                        {
                            if (_fileSystemReaders.ContainsKey(p_objScanParams.CurrentPartitionInfoToScan.PartitionID.ReaderId))
                            {
                                bStatus = true;

                                IFileSystemReader fileSystemReader = _fileSystemReaders[p_objScanParams.CurrentPartitionInfoToScan.PartitionID.ReaderId];
                                if (eUpdatePercent != null)
                                {
                                    eUpdatePercent(0);
                                    Logger.Error("UpdatePercent(0)");
                                }
                                Logger.Error("Test-4");
                                // Removing before adding keeps each handler attached once when the
                                // same reader is scanned again; delegates compare equal by target
                                // and method.
                                fileSystemReader.eFileFoundEvent -= new DelFileFound(FileSystemReader_eFileFoundEvent);
                                fileSystemReader.eFolderFoundEvent -= new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                                fileSystemReader.eUpdatePercent -= new UpdatePercent(FileSystemReader_eUpdatePercent);
                                fileSystemReader.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                                fileSystemReader.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                                fileSystemReader.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);
                                if (!_DALInstance.m_isDataBaseExists)
                                {
                                    if (p_objScanParams.ScanType == ScanType.NormalScan)
                                        fileSystemReader.NormalScan(p_objScanParams);
                                    else if (p_objScanParams.ScanType == ScanType.DeepScan)
                                    {
                                        fileSystemReader.FormattedScan(p_objScanParams);
                                        // Only a deep scan of a FAT16, FAT32 or exFAT partition
                                        // looks for NTFS structures inside it, and only when the
                                        // CrossFormatSupported app setting parses as true; a
                                        // missing setting throws and is logged by the catch below.
                                        if (Boolean.Parse(System.Configuration.ConfigurationManager.AppSettings["CrossFormatSupported"]))
                                        {
                                            if (fileSystemReader is FAT16Reader || fileSystemReader is FAT32Reader || fileSystemReader is exFATReader)
                                                ProcessNTFSonFATPartitions(fileSystemReader);
                                        }
                                    }

                                    // Clears the offsets RawDataReader recorded during this
                                    // partition's scan before the next partition starts.
                                    if (RawDataReader.m_ProcessedDiskOffsets != null) RawDataReader.m_ProcessedDiskOffsets.Clear();
                                }
                                else
                                {
                                    //** Read partition folders from db
                                    readFoldersFromDataBase();
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex);                      
                    }                   
                }

                Logger.Error("Test-5");
                if (eUpdatePercent != null)
                {
                    eUpdatePercent(99);
                    Logger.Error("UpdatePercent(99)");
                }
                // Items from the readers are committed before the recycle-bin pass, which inserts
                // and deletes more rows and is committed in turn.
                _DALInstance.commitTransaction();

                // Recycle-bin items were held back during the scan only when this setting is on,
                // so they are processed only then.
                if (ConfigurationSettings.IsRecycledBinFileNameShown)
                    ProcessIEntries();

                _DALInstance.commitTransaction();
                // Folder-item rows are written only when this scan filled a new database.
                if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    UpdateDatabaseForFolderID();

                if (eUpdatePercent != null)
                {
                    eUpdatePercent(100);
                    Logger.Error("UpdatePercent(100)");
                }

                CurrentPercentage = 0;
                _stopWatch.Stop();
            }
            // The same finishing sequence runs again after the loop; it is the only one that runs
            // when the loop ended through the database break or the stop flag.
            Logger.Error("Test-5");
            if (eUpdatePercent != null)
            {
                eUpdatePercent(99);
                Logger.Error("UpdatePercent(99)");
            }
            _DALInstance.commitTransaction();

            if (ConfigurationSettings.IsRecycledBinFileNameShown)
                ProcessIEntries();

            _DALInstance.commitTransaction();
            if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
            UpdateDatabaseForFolderID();

            if (eUpdatePercent != null)
            {
                eUpdatePercent(100);
                Logger.Error("UpdatePercent(100)");
            }

            CurrentPercentage = 0;
            _stopWatch.Stop();

            // Cleared last: while scanning is flagged, recycle-bin items are withheld from
            // listings and relayed items are inserted.
            _isScanningInProgress = false;
            _scanningModeOn = false;

            return bStatus;
        }

        /// <summary>
        /// Writes one folder-item row per recorded parent folder, then a row for -100. A stop
        /// request cuts the list short, exceptions are swallowed and the list is always emptied.
        /// </summary>
        internal void UpdateDatabaseForFolderID()
        {
            try
            {
                foreach (var folderNodeNumber in _lstAllFolderContainsItem)
                {
                    //checking from stopper3 in scanning
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    _DALInstance.InsertIntoFolderItem(folderNodeNumber);
                }
                _DALInstance.InsertIntoFolderItem(-100);
            }
            catch (Exception)
            {
            }
            finally
            {
                _lstAllFolderContainsItem.Clear();
            }
        }

        private bool ProcessIEntries()
        {
            bool bStatus = false;
            Dictionary<long, long> mappingINodeToRNodeNames = null;

            try
            {
                if (_allIFilesNodeNumbers != null)
                {
                    foreach (long iFileNodeNumber in _allIFilesNodeNumbers)
                    {
                        //checking from stopper1 in scanning
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (_allRNodeNumbers != null)
                        {
                            foreach (long rNodeNumber in _allRNodeNumbers)
                            {
                                //checking from stopper2 in scanning
                                if (_isStopGetFolderObjects)
                                {
                                    break;
                                }
                                // A folder match is tried before a file match for the same node
                                // number.
                                if (_allRecycleBinFolders != null && _allRecycleBinFolders.ContainsKey(rNodeNumber) && _allRecycleBinFiles.ContainsKey(iFileNodeNumber) && IsEqual(_allRecycleBinFolders[rNodeNumber].Name, _allRecycleBinFiles[iFileNodeNumber].Name))
                                {
                                    if (mappingINodeToRNodeNames == null) mappingINodeToRNodeNames = new Dictionary<long, long>();
                                    mappingINodeToRNodeNames.Add(iFileNodeNumber, rNodeNumber);
                                    bStatus = true;
                                    break;
                                }
                                else if (_allRecycleBinFiles != null && _allRecycleBinFiles.ContainsKey(rNodeNumber) && _allRecycleBinFiles.ContainsKey(iFileNodeNumber) && IsEqual(_allRecycleBinFiles[rNodeNumber].Name, _allRecycleBinFiles[iFileNodeNumber].Name))
                                {
                                    if (mappingINodeToRNodeNames == null) mappingINodeToRNodeNames = new Dictionary<long, long>();
                                    mappingINodeToRNodeNames.Add(iFileNodeNumber, rNodeNumber);
                                    bStatus = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Runs even when no pair was found; with a null mapping it still releases the
                // held-back folders and files.
                bStatus = ChangeINameWithRName(mappingINodeToRNodeNames);
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            finally
            {
                if (_allIFilesNodeNumbers != null) _allIFilesNodeNumbers.Clear();
                _allIFilesNodeNumbers = null;
                if (_allRNodeNumbers != null) _allRNodeNumbers.Clear();
                _allRNodeNumbers = null;
                if (_allRecycleBinFiles != null) _allRecycleBinFiles.Clear();
                _allRecycleBinFiles = null;
                if (_allRecycleBinFolders != null) _allRecycleBinFolders.Clear();
                _allRecycleBinFolders = null;
            }

            return bStatus;
        }

        private bool ChangeINameWithRName(Dictionary<long, long> mappingINodeToRNodeNames)
        {
            bool bStatus = false;
            Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath = null; 

            try
            {
                if (mappingINodeToRNodeNames != null)
                {
                    foreach (long iFileMFTOffset in mappingINodeToRNodeNames.Keys)
                    {
                        //checking from stopper3 in scanning
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        SysFile currentIFile = _allRecycleBinFiles[iFileMFTOffset];

                        bStatus = GetOrignalFileNameFromIFileEntryFromDeletedFile(currentIFile);
                        if (bStatus && !string.IsNullOrEmpty(currentIFile.SavedFilePath))
                        {
                            // The last backslash-separated part is the name to restore:
                            // D:\docs\report.txt gives report.txt. A path with no backslash is
                            // left alone.
                            string[] words = currentIFile.SavedFilePath.Split('\\');
                            if (words != null && words.Length > 1)
                            {
                                string orignalFileName = words[words.Length - 1];
                                if (_allRecycleBinFolders != null && _allRecycleBinFolders.ContainsKey(mappingINodeToRNodeNames[iFileMFTOffset]))
                                {                                    
                                    // The old name and path are captured before the rename so
                                    // descendants can still be matched on the old path.
                                    RecycledBinChangedFolderClass folderChanges = new RecycledBinChangedFolderClass();
                                    folderChanges.FolderNodeNumber = mappingINodeToRNodeNames[iFileMFTOffset];
                                    folderChanges.OlderSysFolderName = _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].Name;
                                    folderChanges.OlderSysFolderPath = _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath;
                                                                        
                                    folderChanges.ChangedSysFolderName = _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].Name = orignalFileName;
                                    
                                    _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].PathSequence[mappingINodeToRNodeNames[iFileMFTOffset]] = orignalFileName;

                                    int index = _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath.LastIndexOf("\\");
                                    if (index != -1)
                                    {
                                        // Keeps everything up to the last backslash and appends
                                        // the restored name, so A\B\$R1X9 becomes A\B\report.txt.
                                        _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath = _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath.Remove(index + 1);
                                        folderChanges.ChangedSysFolderPath = _allRecycleBinFolders[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath += orignalFileName;
                                        
                                        if (changedFolderNameAndPath == null)
                                            changedFolderNameAndPath = new Dictionary<long, RecycledBinChangedFolderClass>();

                                        // Only the first rename recorded for a folder node is
                                        // kept.
                                        if(!changedFolderNameAndPath.ContainsKey(mappingINodeToRNodeNames[iFileMFTOffset]))
                                            changedFolderNameAndPath.Add(mappingINodeToRNodeNames[iFileMFTOffset], folderChanges);
                                        
                                        bStatus = true;
                                    }
                                }
                                else if (_allRecycleBinFiles != null && _allRecycleBinFiles.ContainsKey(mappingINodeToRNodeNames[iFileMFTOffset]))
                                {
                                    _allRecycleBinFiles[mappingINodeToRNodeNames[iFileMFTOffset]].Name = orignalFileName;
                                    int index = _allRecycleBinFiles[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath.LastIndexOf("\\");
                                    if (index != -1)
                                    {
                                        _allRecycleBinFiles[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath = _allRecycleBinFiles[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath.Remove(index + 1);
                                        _allRecycleBinFiles[mappingINodeToRNodeNames[iFileMFTOffset]].FolderPath += orignalFileName;
                                        bStatus = true;
                                    }
                                }
                            }
                        }
                    }
                }

                if (mappingINodeToRNodeNames != null)
                {
                    foreach (long iFileMFTOffset in mappingINodeToRNodeNames.Keys)
                    {
                        //checking from stopper4 in scanning
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (_allRecycleBinFiles != null && _allRecycleBinFiles.ContainsKey(iFileMFTOffset))
                        {
                            SysFile file = _allRecycleBinFiles[iFileMFTOffset];
                            // With no reader for that ID the record is not removed from any
                            // reader, but it is still deleted from the database and the
                            // collection.
                            IFileSystemReader reader = GetFileSystemReaderFrom(file.FileID.ParentFolderID.ReaderID);

                            if (reader is NTFSReader) (reader as NTFSReader).Remove(file.FileID);
                            else if (reader is FAT32Reader) (reader as FAT32Reader).Remove(file.FileID);
                            else if (reader is FAT16Reader) (reader as FAT16Reader).Remove(file.FileID);

                            if (!_DALInstance.m_isDataBaseExists)
                            {
                                _DALInstance.Delete(file);
                            }

                            _allRecycleBinFiles.Remove(iFileMFTOffset);
                        }
                    }
                    mappingINodeToRNodeNames.Clear();
                }
                mappingINodeToRNodeNames = null;

                // Folders move to the pending set first and are raised from there, and files
                // follow, so each file's folder has been reported before the file.
                bStatus = ProcessingRecycledBinFolders(changedFolderNameAndPath);

                bStatus = ProcessPendingRecycledbinFolders();

                bStatus = ProcessingRecycledBinFiles(changedFolderNameAndPath);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return bStatus;
        }

        /// <summary>
        /// Raises and stores the folders waiting in the pending set. Each pass takes the entry at
        /// the last enumeration position; if its parent was already raised, it climbs through
        /// parents still pending and raises the highest one reached, otherwise it raises the entry
        /// itself. Folders go straight to eFolderFound, bypassing IsFolderDeleted. A null pending
        /// set throws, which is caught; the result is always false.
        /// </summary>
        private bool ProcessPendingRecycledbinFolders()
        {
            bool bStatus = false;
            List<long> processedFoldersIDs = new List<long>();
            try
            {
                while (_allRecycleBinPendingFolders.Count > 0)
                {
                    long lastItemID = _allRecycleBinPendingFolders.Keys.ElementAt(_allRecycleBinPendingFolders.Count - 1); ;
                    var lastItem = _allRecycleBinPendingFolders[lastItemID];

                    if (processedFoldersIDs.Contains(lastItem.ParentFolderID))
                    {
                        while (_allRecycleBinPendingFolders.ContainsKey(lastItem.ParentFolderID))
                        {
                            lastItem = _allRecycleBinPendingFolders[lastItem.ParentFolderID];
                        }
                        processedFoldersIDs.Add(lastItem.FolderID.FolderNodeNumber);
                        if (eFolderFound != null) eFolderFound(lastItem);
                        if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                            _DALInstance.Insert(lastItem);
                        _allRecycleBinPendingFolders.Remove(lastItem.FolderID.FolderNodeNumber);
                    }
                    else
                    {
                        processedFoldersIDs.Add(lastItem.FolderID.FolderNodeNumber);
                        if (eFolderFound != null) eFolderFound(lastItem);
                        if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                            _DALInstance.Insert(lastItem);
                        _allRecycleBinPendingFolders.Remove(lastItem.FolderID.FolderNodeNumber);
                    }
                }
            }
            catch (Exception)
            {
                bStatus = false;
            }
            return bStatus;
        }

        /// <summary>
        /// Applies each recorded rename to every collected folder whose path contains the old path,
        /// replacing it with the new one and updating the folder's PathSequence entry for that
        /// node, then moves the folder to the pending set. With A\$R1 renamed to A\docs, A\$R1\sub
        /// becomes A\docs\sub. The collection is dropped at the end, including any folders left by
        /// a stop request.
        /// </summary>
        private bool ProcessingRecycledBinFolders(Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath)
        {
            bool bStatus = true;
            if (_allRecycleBinFolders != null && _allRecycleBinFolders.Count > 0)
            {
                while (_allRecycleBinFolders.Count > 0)
                {
                    //checking from stopper5 in scanning
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }

                    //Used element at because last call was generating suspected zombie.
                    long lastItemId = _allRecycleBinFolders.Keys.ElementAt(_allRecycleBinFolders.Keys.Count() - 1);
                    SysFolder folder = _allRecycleBinFolders[lastItemId];
                    if (changedFolderNameAndPath != null)
                    {
                        foreach (long iNodeNumber in changedFolderNameAndPath.Keys)
                        {
                            //checking from stopper6 in scanning
                            if (_isStopGetFolderObjects)
                            {
                                break;
                            }
                            if (folder.FolderPath.Contains(changedFolderNameAndPath[iNodeNumber].OlderSysFolderPath))
                            {
                                if (folder.PathSequence.ContainsKey(iNodeNumber)) folder.PathSequence[iNodeNumber] = changedFolderNameAndPath[iNodeNumber].ChangedSysFolderName;
                                folder.FolderPath = folder.FolderPath.Replace(changedFolderNameAndPath[iNodeNumber].OlderSysFolderPath, changedFolderNameAndPath[iNodeNumber].ChangedSysFolderPath);
                            }
                        }
                    }

                    if (_allRecycleBinPendingFolders == null) _allRecycleBinPendingFolders = new Dictionary<long, SysFolder>();
                    _allRecycleBinPendingFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                    _allRecycleBinFolders.Remove(lastItemId);
                }
            }
            _allRecycleBinFolders = null;
            return bStatus;
        }

        /// <summary>
        /// Same path rewrite for the remaining collected files, each then raised straight through
        /// eFileFound and, when this scan built the database, inserted with its parent folder noted
        /// for the folder-item rows. The collection and the rename map are dropped at the end.
        /// </summary>
        private bool ProcessingRecycledBinFiles(Dictionary<long, RecycledBinChangedFolderClass> changedFolderNameAndPath)
        {
            bool bStatus = true;
            if (_allRecycleBinFiles != null && _allRecycleBinFiles.Count > 0)
            {
                while (_allRecycleBinFiles.Count > 0)
                {
                    //checking from stopper7 in scanning
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    //Used element at because last call was generating suspected zombie.
                    long lastItemId = _allRecycleBinFiles.Keys.ElementAt(_allRecycleBinFiles.Keys.Count() - 1);
                    SysFile file = _allRecycleBinFiles[lastItemId];

                    if (changedFolderNameAndPath != null)
                    {
                        foreach (long iNodeNumber in changedFolderNameAndPath.Keys)
                        {
                            //checking from stopper8 in scanning
                            if (_isStopGetFolderObjects)
                            {
                                break;
                            }
                            if (file.FolderPath.Contains(changedFolderNameAndPath[iNodeNumber].OlderSysFolderPath))
                            {
                                file.FolderPath = file.FolderPath.Replace(changedFolderNameAndPath[iNodeNumber].OlderSysFolderPath, changedFolderNameAndPath[iNodeNumber].ChangedSysFolderPath);
                            }
                        }
                    }

                    if (eFileFound != null) eFileFound(file);
                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    {
                        if (!_lstAllFolderContainsItem.Contains(file.FileID.ParentFolderID.FolderNodeNumber))
                            _lstAllFolderContainsItem.Add(file.FileID.ParentFolderID.FolderNodeNumber);

                        _DALInstance.Insert(file);
                    }

                    _allRecycleBinFiles.Remove(lastItemId);
                }
            }

            if (changedFolderNameAndPath != null) changedFolderNameAndPath.Clear();
            changedFolderNameAndPath = null;
            _allRecycleBinFiles = null;
            return bStatus;
        }

        private bool IsEqual(string rName, string iFileName)
        {
            bool bStatus = true;

            for (int index = 2; index < rName.Length; index++)
            {
                //checking from stopper9 in scanning
                if (_isStopGetFolderObjects)
                {
                    break;
                }
                char rNameChar = rName[index];
                char iFileNameChar = iFileName[index];

                if (!string.Equals(rNameChar.ToString(), iFileNameChar.ToString(), StringComparison.InvariantCultureIgnoreCase))
                {
                    bStatus = false;
                    break;
                }
            }
            return bStatus;
        }

        private bool GetOrignalFileNameFromIFileEntryFromDeletedFile(SysFile currentIFile)
        {
            bool bStatus = true;
            string orignalFileName = null;
            Byte[] dataBuffer = null;

            try
            {
                SysFileIOMonitor.Instance().Reset();
                if (!(currentIFile.ActualSize > 0))
                    return false;

                int bytesRead = Read(currentIFile.FileID, out dataBuffer, 0, 0, currentIFile.FolderPath);
                if (bytesRead == -1) return bStatus;

                orignalFileName = System.Text.UnicodeEncoding.Unicode.GetString(dataBuffer, 24, (dataBuffer.Length - 24));
                orignalFileName = orignalFileName.TrimEnd(new char[] { '\0' });
                if (string.IsNullOrEmpty(orignalFileName)) bStatus = false;
                currentIFile.SavedFilePath = orignalFileName;
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
                //Files that were recived from IOs sometimes causes null reference exception because of
                //idividual scanning and deleted file scanning , these causing some unextracted files 
                //to write empty byte stream , so adding a catch condition to skip these set of 
                //files which are causing the null reference exception
            }

            return bStatus;
        }

        private bool IsFileDeleted(SysFile file)
        {
            bool bStatus = false;
            int index = 0;
            int currentIndex = 0;
            string filePath = file.FolderPath;

            //Recycle bin entries are collected only while scanning
            if (!_isScanningInProgress)
                return bStatus;

            // Drops the first two backslash-separated segments: a\b\Partition(NTFS)\$RECYCLE.BIN\x
            // becomes Partition(NTFS)\$RECYCLE.BIN\x. With no backslash the path is kept whole.
            while (currentIndex < 2)
            {
                //checking from Stopper10 in scanning
                if (_isStopGetFolderObjects)
                {
                    break;
                }
                index = filePath.IndexOf('\\');
                filePath = filePath.Substring(index + 1);
                currentIndex++;
            }

            if (ConfigurationSettings.IsRecycledBinFileNameShown
                && file != null
                && !string.IsNullOrEmpty(filePath)
                && (
                    filePath.ToLower().Contains("Partition(FAT16)\\$RECYCLE.BIN\\".ToLower()) ||
                    filePath.ToLower().Contains("Partition(FAT32)\\$RECYCLE.BIN\\".ToLower()) ||
                    filePath.ToLower().Contains("Partition(exFAT)\\$RECYCLE.BIN\\".ToLower()) ||
                    filePath.ToLower().Contains("Partition(NTFS)\\$RECYCLE.BIN\\".ToLower())
                    )
                )

            {
                if (_allRecycleBinFiles == null) _allRecycleBinFiles = new Dictionary<long, SysFile>();
                if (!_allRecycleBinFiles.ContainsKey(file.FileID.FileNodeNumber)) _allRecycleBinFiles.Add(file.FileID.FileNodeNumber, file);
                if (file.Name.Length > 2 && file.Name[0] == '$' && (file.Name[1] == 'I' || file.Name[1] == 'i'))
                {
                    if (_allIFilesNodeNumbers == null) _allIFilesNodeNumbers = new HashSet<long>();
                    if (!_allIFilesNodeNumbers.Contains(file.FileID.FileNodeNumber)) _allIFilesNodeNumbers.Add(file.FileID.FileNodeNumber);

                    _DALInstance.Insert(file);
                }
                else if (file.Name.Length > 2 && file.Name[0] == '$' && (file.Name[1] == 'R' || file.Name[1] == 'r'))
                {
                    if (_allRNodeNumbers == null) _allRNodeNumbers = new HashSet<long>();
                    if (!_allRNodeNumbers.Contains(file.FileID.FileNodeNumber)) _allRNodeNumbers.Add(file.FileID.FileNodeNumber);
                }

                bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Folder counterpart of IsFileDeleted; collected folders are noted for pairing only when
        /// named $R.
        /// </summary>
        private bool IsFolderDeleted(SysFolder folder)
        {
            bool bStatus = false;
            string filePath = folder.FolderPath;
            int index = 0;
            int currentIndex = 0;

            //Recycle bin entries are collected only while scanning
            if (!_isScanningInProgress)
                return bStatus;

            while (currentIndex < 2)
            {
                //checking from stopper11 in scanning
                if (_isStopGetFolderObjects)
                {
                    break;
                }
                index = filePath.IndexOf('\\');
                filePath = filePath.Substring(index + 1);
                currentIndex++;
            }

            if (ConfigurationSettings.IsRecycledBinFileNameShown
                && folder != null
                && !string.IsNullOrEmpty(filePath)
                && (
                    filePath.ToLower().Contains("Partition(FAT16)\\$RECYCLE.BIN\\".ToLower()) ||
                    filePath.ToLower().Contains("Partition(FAT32)\\$RECYCLE.BIN\\".ToLower()) ||
                    filePath.ToLower().Contains("Partition(exFAT)\\$RECYCLE.BIN\\".ToLower()) ||
                    filePath.ToLower().Contains("Partition(NTFS)\\$RECYCLE.BIN\\".ToLower())
                    )
                )
            {
                if (_allRecycleBinFolders == null) _allRecycleBinFolders = new Dictionary<long, SysFolder>();
                if (!_allRecycleBinFolders.ContainsKey(folder.FolderID.FolderNodeNumber)) _allRecycleBinFolders.Add(folder.FolderID.FolderNodeNumber, folder);
                if (folder.Name.Length > 2 && folder.Name[0] == '$' && (folder.Name[1] == 'R' || folder.Name[1] == 'r'))
                {
                    if (_allRNodeNumbers == null) _allRNodeNumbers = new HashSet<long>();
                    if (!_allRNodeNumbers.Contains(folder.FolderID.FolderNodeNumber)) _allRNodeNumbers.Add(folder.FolderID.FolderNodeNumber);
                }
                bStatus = true;
            }

            return bStatus;
        }

        /// <summary>
        /// Replays the stored folder list: each row, read by column position, becomes a SysFolder
        /// sent through the relay handler, with progress reported up to 95 percent. A stop request
        /// ends the replay; an error is logged and ends it too.
        /// </summary>
        private  void readFoldersFromDataBase()
        {
            int previousPercentage = 0;
            int currentRow = 0;
            try
            {
                DataSet dt_GetFolders = _DALInstance.getAllFoldersFromDatabase();
                int totalRows = dt_GetFolders.Tables[0].Rows.Count;
                foreach (DataRow row in dt_GetFolders.Tables[0].Rows)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    currentRow ++;
                    SysFolder sysfolder = new SysFolder();
                    sysfolder.Attributes = (int)row[0];
                    sysfolder.Created = (DateTime)row[1];
                    sysfolder.Deleted = (Boolean)row[2];

                    sysfolder.FolderID = new FolderID();
                    sysfolder.FolderID.FolderNodeNumber = (long)row[3];
                    sysfolder.ParentFolderID = (long)row[4];
                    sysfolder.FolderID.PartitionID = new PartitionId();
                    sysfolder.FolderID.PartitionID.PartitionIdOrOffset = (long)row[5];
                    sysfolder.FolderID.PartitionID.ReaderId = (String)row[6];

                    sysfolder.FolderPath = (String)row[7];
                    sysfolder.LastAccess = (DateTime)row[8];
                    sysfolder.Modified = (DateTime)row[9];
                    sysfolder.Name = (String)row[10];
                    sysfolder.ShortName = (String)row[11];
                    sysfolder.ContainItems = (Boolean)row[12];

                    FileSystemReader_eFolderFoundEvent(sysfolder);

                    previousPercentage = UpdateProgressPercent(totalRows, previousPercentage, currentRow);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
        }

        /// <summary>
        /// Integer share of 95: row 50 of 200 gives 50 × 95 / 200 = 23. The event is raised only
        /// when that beats the previous value; with no subscriber the call throws and the exception
        /// is swallowed. The new value is returned either way for the caller to keep as previous.
        /// </summary>
        private int UpdateProgressPercent(int totalrowCnt, int previousPercentage, int p_CurrentRow)
        {
            int _currentPercentage = 0;
                 try
                    {
                        _currentPercentage = ((p_CurrentRow * 95) / totalrowCnt );
                        if (_currentPercentage  > previousPercentage)
                            eUpdatePercent(_currentPercentage);
                    }
                    catch (Exception)
                    {
                    }
            return _currentPercentage; 
        }

        /// <summary>
        /// For a FAT16, FAT32 or exFAT partition, asks its reader for stray file offsets, clones
        /// the reader and builds an NTFSReader over the clone. Offsets are tried in turn until one
        /// yields a named file or folder that passes CheckForMFTOffset; the scan starts from that
        /// offset, with the cluster size taken from the DefaultAllocationSize setting, and the loop
        /// stops. Readers of other types return false at once.
        /// </summary>
        private bool ProcessNTFSonFATPartitions(IFileSystemReader p_currentFileSystemReader)
        {
            Logger.Error("Test-5.I");
            bool bStatus = false;
            List<long> listStrayFileOffset = null;
            IStorageReader cloneReader = null;
            PartitionInfo partitionInfo = null;
            SysReader cloneSysReaderInstance = null;

            if (p_currentFileSystemReader is FAT16Reader) bStatus = (p_currentFileSystemReader as FAT16Reader).ObtainStrayFileOffset(out listStrayFileOffset);
            else if (p_currentFileSystemReader is FAT32Reader) bStatus = (p_currentFileSystemReader as FAT32Reader).ObtainStrayFileOffset(out listStrayFileOffset);
            else if (p_currentFileSystemReader is exFATReader) bStatus = (p_currentFileSystemReader as exFATReader).ObtainStrayFileOffset(out listStrayFileOffset);

            if (bStatus)
            {
                try
                {
                    if (p_currentFileSystemReader is FAT16Reader) bStatus = (p_currentFileSystemReader as FAT16Reader).CloneReader(out cloneReader, out partitionInfo, out cloneSysReaderInstance);
                    else if (p_currentFileSystemReader is FAT32Reader) bStatus = (p_currentFileSystemReader as FAT32Reader).CloneReader(out cloneReader, out partitionInfo, out cloneSysReaderInstance);
                    else if (p_currentFileSystemReader is exFATReader) bStatus = (p_currentFileSystemReader as exFATReader).CloneReader(out cloneReader, out partitionInfo, out cloneSysReaderInstance);

                    if (bStatus)
                    {
                        NTFSReader cloneNTFSReader = new NTFSReader(cloneReader, partitionInfo, cloneSysReaderInstance);

                        //***THE READERID IS REVERSED BECAUSE SOME READERIDS ARE MATCHING WITH THE WMI'S HANDLE ID
                        //AFTER COMPLETE ID IS BEING REVERSED, WHICH ARE USED TO REMOVE PARTITION FROM ERASE MODE
                        string tempId = cloneNTFSReader.ReaderID;
                        char[] cRID = cloneNTFSReader.ReaderID.ToCharArray();
                        Array.Reverse(cRID);
                        string sRID = new string(cRID);
                        cloneNTFSReader.ReaderID = sRID;
                    

                        // Registered under the reversed ID; the ID put back on the reader
                        // afterwards does not change this key.
                        _fileSystemReaders.Add(sRID, cloneNTFSReader);

                        cloneNTFSReader.eFileFoundEvent -= new DelFileFound(FileSystemReader_eFileFoundEvent);
                        cloneNTFSReader.eFolderFoundEvent -= new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                        cloneNTFSReader.eUpdatePercent -= new UpdatePercent(FileSystemReader_eUpdatePercent);

                        cloneNTFSReader.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                        cloneNTFSReader.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                        cloneNTFSReader.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);

                        foreach (long offset in listStrayFileOffset)
                        {
                            try
                            {
                                object newFOrFolder = null;
                                bStatus = cloneNTFSReader.ProcessStrayFiles(offset, out newFOrFolder);

                                if (bStatus && newFOrFolder != null)
                                {
                                    // An object with no name skips CheckForMFTOffset and counts as
                                    // found.
                                    if ((newFOrFolder as SysFile)?.Name != null || (newFOrFolder as SysFolder)?.Name != null)
                                        bStatus = cloneNTFSReader.CheckForMFTOffset(newFOrFolder);
                                }
                                else
                                    bStatus = false;
                                if (bStatus)
                                {
                                    try
                                    {
                                        cloneNTFSReader.CurrentPartitionInfo.BytesPerCluster = Int64.Parse(System.Configuration.ConfigurationManager.AppSettings["DefaultAllocationSize"]);
                                        cloneNTFSReader.StartScan(offset);
                                        // After the scan the original ID goes back on both the
                                        // partition and the reader; if the scan or the
                                        // DefaultAllocationSize setting throws, the catch below
                                        // restores it on the reader only.
                                        cloneNTFSReader.CurrentPartitionInfo.PartitionID.ReaderId = tempId;
                                        cloneNTFSReader.ReaderID = tempId;
                                    }


                                    catch (Exception ex)
                                    {
                                        cloneNTFSReader.ReaderID = tempId;
                                        Logger.Error("Test-5Excep : " + ex.StackTrace);
                                    }
                                    // Only the first accepted offset is scanned.
                                    break;
                                }
                                else
                                    continue;
                            }
                            catch (Exception)
                            {
                                continue;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            return bStatus;
        }



        /// <summary>
        /// Scans every registered reader with FormattedScan, without the database setup Scan
        /// performs, after making the temporary folder and announcing each partition; it reports
        /// 100 percent after each reader and logs the elapsed seconds.
        /// </summary>
        public bool Scan_old(FSReaderScanParams p_objScanParams)
        {
            _scanningModeOn = true;
            StopScan();
            CurrentPercentage = 0;
            bool bStatus = true;

            _stopWatch.Reset();
            _stopWatch.Start();

            if (p_objScanParams != null) _tempStoragePath = p_objScanParams.TmpStoragePath;

            CreateTemporaryStoragePath(GetTemporaryStoragePath());
            RaisePartitionFoundEvents(_patitionTable);
            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                foreach (IFileSystemReader fsr in _fileSystemReaders.Values)
                {
                    if (eUpdatePercent != null) eUpdatePercent(0);
                    fsr.eFileFoundEvent += new DelFileFound(FileSystemReader_eFileFoundEvent);
                    fsr.eFolderFoundEvent += new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                    fsr.eUpdatePercent += new UpdatePercent(FileSystemReader_eUpdatePercent);

                    fsr.FormattedScan(p_objScanParams);
                    if (eUpdatePercent != null) eUpdatePercent(100);
                }
            }
            else bStatus = false;

            CurrentPercentage = 0;
            _stopWatch.Stop();
            Logger.Error(FilePath + " file scan in " + (_stopWatch.ElapsedMilliseconds / 1000) + " seconds...");

            return bStatus;
        }


        /// <summary>
        /// Relays a reader's folder to this class's listeners unless IsFolderDeleted withholds it;
        /// the database insert happens only while a subscriber is attached, and only when scanning
        /// into a new database.
        /// </summary>
        public void FileSystemReader_eFolderFoundEvent(SysFolder objFolder)
        {
            if (objFolder.Name.StartsWith("$"))
            {
            }

            if (eFolderFound != null)
            {
                if (!IsFolderDeleted(objFolder))
                {
                    eFolderFound(objFolder);
                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                        _DALInstance.Insert(objFolder);
                }
            }
        }

        /// <summary>
        /// File counterpart: relays unless IsFileDeleted withholds the file and, when scanning into
        /// a new database, notes the parent folder for the folder-item rows before inserting.
        /// </summary>
        public void FileSystemReader_eFileFoundEvent(SysFile objFile)
        {
            if (objFile.Name.StartsWith("$"))
            {
            }

            if (eFileFound != null)
            {
                if (!IsFileDeleted(objFile))
                {
                    eFileFound(objFile);
                    if (_scanningModeOn && !_DALInstance.m_isDataBaseExists)
                    {
                        if (!_lstAllFolderContainsItem.Contains(objFile.FileID.ParentFolderID.FolderNodeNumber))
                        {
                            _lstAllFolderContainsItem.Add(objFile.FileID.ParentFolderID.FolderNodeNumber);
                        }

                        _DALInstance.Insert(objFile);
                    }
                }
            }
        }

        /// <summary>
        /// Passed on as is, without the increase-only rule of RaisePercentageEvent.
        /// </summary>
        private void FileSystemReader_eUpdatePercent(int Percent)
        {
            if (eUpdatePercent != null)
            {
                eUpdatePercent(Percent);
            }
        }

        /// <summary>
        /// Lists each requested folder through its reader and raises eFileFound only for SysFile
        /// and EDBFile items that pass the filter. With a date filter, the chosen date has to fall
        /// within From and To, and the name has to contain the search text ignoring case unless the
        /// text is empty. Without a date filter only a name match counts, so empty text raises
        /// nothing. Null params, no folders, or a From of MinValue or MaxValue return at once.
        /// </summary>
        public void Search(SearchReaderParams p_objSearchReaderParams)
        {
            List<Object> lstFoldersToSearch = null;
            Object[] objSearchResultArr = null;

            DateTime foruseonlydate = DateTime.MinValue;
            SysFile sysFile = null;
            EDBFile edbFile = null;

            if (p_objSearchReaderParams == null || p_objSearchReaderParams.FoldersToSearch == null
                || p_objSearchReaderParams.From == DateTime.MinValue
                || p_objSearchReaderParams.From == DateTime.MaxValue)
                return;

            // The readers' GetFolderObjects raise every file of the folder; a search raises only the files it finds.
            FileFound listeners = eFileFound;
            try
            {
                lstFoldersToSearch = p_objSearchReaderParams.FoldersToSearch;
                foreach (SysFolder folder in lstFoldersToSearch)
                {
                    try
                    {
                        // Cleared before each listing and restored right after; the finally block
                        // restores it on every path.
                        eFileFound = null;
                        IFileSystemReader reader = GetFileSystemReaderFrom(folder.FolderID.ReaderID);
                        if (reader != null)
                        {
                            objSearchResultArr = reader.GetFolderObjects(folder.FolderID);
                        }
                        else if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
                        {
                            // No reader has the folder's ReaderID, so the partition is found by
                            // comparing each reader's PartitionOffset with the folder's partition
                            // offset. If none matches, reader stays null and the resulting
                            // exception is caught for this folder.
                            reader = null;
                            int index = 0;
                            foreach (String readerKey in _fileSystemReaders.Keys)
                            {
                                //Search for Deleted files was failing earlier as else readerKey would be returned.
                                //Now, by comparing the partition offset, we get the exact partition.
                                if (_fileSystemReaders[readerKey].PartitionOffset == folder.FolderID.PartitionID.PartitionIdOrOffset)
                                {
                                    reader = _fileSystemReaders[readerKey];
                                    break;
                                }
                                index++;
                            }

                            objSearchResultArr = reader.GetFolderObjects(folder.FolderID);
                        }
                        eFileFound = listeners;

                        if (objSearchResultArr != null && objSearchResultArr.Length > 0)
                        {
                            foreach (Object obj in objSearchResultArr)
                            {
                                try
                                {
                                    if (obj != null && obj.GetType() == typeof(SysFile))
                                    {
                                        sysFile = (SysFile)obj;
                                        // Filter types are compared by their enum names as text.
                                        if (!p_objSearchReaderParams.FilterType.ToString().Equals(Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_NONE)))
                                        {
                                            if (p_objSearchReaderParams.FilterType.ToString().Equals(Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_CREATED_DATE))) foruseonlydate = sysFile.Created;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals(Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_MODIFIED_DATE))) foruseonlydate = sysFile.Modified;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals(Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_LAST_ACCESS_DATE))) foruseonlydate = sysFile.LastAccess;
                                            if (foruseonlydate >= p_objSearchReaderParams.From && foruseonlydate <= p_objSearchReaderParams.To)
                                            {
                                                if (!string.IsNullOrEmpty(sysFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch) &&
                                                    sysFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                                {
                                                    if (eFileFound != null)
                                                        eFileFound(sysFile);
                                                }
                                                else if (string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                                {
                                                    if (eFileFound != null)
                                                        eFileFound(sysFile);
                                                }
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(sysFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch) &&
                                                    sysFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                        {
                                            if (eFileFound != null)
                                                eFileFound(sysFile);
                                        }
                                    }
                                    else if (obj != null && obj.GetType() == typeof(EDBFile))
                                    {
                                        edbFile = (EDBFile)obj;
                                        if (!p_objSearchReaderParams.FilterType.ToString().Equals(
                                                Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_NONE)))
                                        {
                                            if (p_objSearchReaderParams.FilterType.ToString().Equals(
                                                    Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_CREATED_DATE)))
                                                foruseonlydate = edbFile.Created;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals(
                                                        Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_MODIFIED_DATE)))
                                                foruseonlydate = edbFile.Modified;
                                            else if (p_objSearchReaderParams.FilterType.ToString().Equals(
                                                        Enum.GetName(typeof(SearchFilterType), SearchFilterType.SEARCH_FILTER_LAST_ACCESS_DATE)))
                                                foruseonlydate = edbFile.LastAccess;
                                            if (foruseonlydate >= p_objSearchReaderParams.From && foruseonlydate <= p_objSearchReaderParams.To)
                                            {
                                                if (!string.IsNullOrEmpty(edbFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch) &&
                                                        edbFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                                {
                                                    if (eFileFound != null)
                                                        eFileFound(edbFile);
                                                }
                                                else if (string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch))
                                                {
                                                    if (eFileFound != null)
                                                        eFileFound(edbFile);
                                                }
                                            }
                                        }
                                        else if (!string.IsNullOrEmpty(edbFile.Name) && !string.IsNullOrEmpty(p_objSearchReaderParams.TextToSearch) &&
                                                    edbFile.Name.ToLower().Contains(p_objSearchReaderParams.TextToSearch.ToLower()))
                                        {
                                            if (eFileFound != null)
                                                eFileFound(edbFile);
                                        }
                                    }

                                }
                                catch (Exception ex)
                                {
                                    Logger.Error("Exception iterating File Collection..!!!");
                                    Logger.Error(ex.Message);
                                    Logger.Error(ex.StackTrace);
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Exception iterating Folder Collection..!!!");
                        Logger.Error(ex.Message);
                        Logger.Error(ex.StackTrace);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
                Logger.Error(ex.StackTrace);
            }
            finally
            {
                eFileFound = listeners;
            }
        }

        /// <summary>
        /// Maps each data-run row by column position into a DataRunAttribute; a stop request or an
        /// error returns the runs read so far.
        /// </summary>
        private List<DataRunAttribute> getAllDataRunsAttributes(DataSet dt_AllDataRunAttributes)
        {
            List<DataRunAttribute> objlList = new List<DataRunAttribute>();
            try
            {
                foreach (DataRow row in dt_AllDataRunAttributes.Tables[0].Rows)
                {
                    if (_isStopGetFolderObjects)
                    {
                        break;
                    }
                    DataRunAttribute aObject = new DataRunAttribute();

                    aObject.Index = (long)row[0];
                    aObject.LogicalVCNOffsetInCluster = (long)row[1];
                    aObject.VCNOffset = (long)row[2];
                    aObject.LogicalClusterLength = (long)row[3];
                    aObject.ClusterLength = (long)row[4];
                    aObject.PreviousIndex = (long)row[5];
                    aObject.NextIndex = (long)row[6];
                    aObject.OffsetRealtiveToPreviousOperation = (DataRunAttribute.Operation)row[7];

                    objlList.Add(aObject);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return objlList;
        }

        /// <summary>
        /// Builds a SysFile from the database rows for the ID; with several rows the last one wins,
        /// as each overwrites the same object. Returns null when there is no row or the stop flag
        /// is already set; errors are logged and whatever was built is returned. Needs _DALInstance
        /// from Scan.
        /// </summary>
        private SysFile GetFile(FileID p_objFileID)
        {
            SysFile sysFile = null;
            DataSet datasetDataRunAttributes = null;
            try
            {
                if (p_objFileID != null)
                {
                    DataSet dt_GetSpecificRow = _DALInstance.getFileFromDataBase(p_objFileID);

                    foreach (DataRow row in dt_GetSpecificRow.Tables[0].Rows)
                    {
                        //checking from stopper12 in scanning
                        if(_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (sysFile == null) sysFile = new SysFile();
                        sysFile.ActualSize = (long)(row[0]);
                        sysFile.Attributes = (int)(row[1]);

                        sysFile.Created = (DateTime)(row[2]);
                        sysFile.Deleted = (Boolean)(row[3]);

                        sysFile.FileID = new FileID();
                        sysFile.FileID.FileNodeNumber = (long)(row[4]);

                        sysFile.FileID.ParentFolderID = new FolderID();
                        sysFile.FileID.ParentFolderID.FolderNodeNumber = (long)(row[5]);

                        sysFile.FileID.ParentFolderID.PartitionID = new PartitionId();
                        sysFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)(row[6]);
                        sysFile.FileID.ParentFolderID.PartitionID.ReaderId = (String)(row[7]);

                        sysFile.FolderPath = (String)(row[8]);

                        sysFile.IsDataResident = (Boolean)(row[9]);

                        sysFile.LastAccess = (DateTime)(row[10]);

                        sysFile.Modified = (DateTime)(row[11]);

                        sysFile.Name = (String)(row[12]);

                        sysFile.VMReaderStream = row[13];
                        if (!sysFile.IsDataResident)
                        {
                            // Column 17 holds the key of the file's data runs.
                            datasetDataRunAttributes = _DALInstance.getDataRunAttributesFromDataBase((String)(row[17]));
                            List<DataRunAttribute> listDataRunAttrivutes = getAllDataRunsAttributes(datasetDataRunAttributes);
                            sysFile.VMReaderStream = listDataRunAttrivutes;
                        }

                        sysFile.ShortName = (String)(row[14]);

                        sysFile.SizeOnDisk = (long)(row[15]);

                        //Readerstream contains the File starting offset
                        sysFile.ReaderStream = row[16];
                    }


                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.StackTrace);
                Logger.Error(ex.Message);
            }
            return sysFile;
        }

        /// <summary>
        /// Same as GetFile with the lookup narrowed by folder path; the five-argument read methods
        /// use this form.
        /// </summary>
        private SysFile GetFile(FileID p_objFileID, string FolderPath)
        {
            SysFile sysFile = null;
            DataSet datasetDataRunAttributes = null;
            try
            {
                if (p_objFileID != null)
                {
                    DataSet dt_GetSpecificRow = _DALInstance.getFileFromDataBase(p_objFileID, FolderPath);

                    foreach (DataRow row in dt_GetSpecificRow.Tables[0].Rows)
                    {
                        //checking from stopper13 in scanning
                        if (_isStopGetFolderObjects)
                        {
                            break;
                        }
                        if (sysFile == null) sysFile = new SysFile();
                        sysFile.ActualSize = (long)(row[0]);
                        sysFile.Attributes = (int)(row[1]);

                        sysFile.Created = (DateTime)(row[2]);
                        sysFile.Deleted = (Boolean)(row[3]);

                        sysFile.FileID = new FileID();
                        sysFile.FileID.FileNodeNumber = (long)(row[4]);

                        sysFile.FileID.ParentFolderID = new FolderID();
                        sysFile.FileID.ParentFolderID.FolderNodeNumber = (long)(row[5]);

                        sysFile.FileID.ParentFolderID.PartitionID = new PartitionId();
                        sysFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset = (long)(row[6]);
                        sysFile.FileID.ParentFolderID.PartitionID.ReaderId = (String)(row[7]);

                        sysFile.FolderPath = (String)(row[8]);

                        sysFile.IsDataResident = (Boolean)(row[9]);

                        sysFile.LastAccess = (DateTime)(row[10]);

                        sysFile.Modified = (DateTime)(row[11]);

                        sysFile.Name = (String)(row[12]);

                        sysFile.VMReaderStream = row[13];
                        if (!sysFile.IsDataResident)
                        {
                            datasetDataRunAttributes = _DALInstance.getDataRunAttributesFromDataBase((String)(row[17]));
                            List<DataRunAttribute> listDataRunAttrivutes = getAllDataRunsAttributes(datasetDataRunAttributes);
                            sysFile.VMReaderStream = listDataRunAttrivutes;
                        }

                        sysFile.ShortName = (String)(row[14]);

                        sysFile.SizeOnDisk = (long)(row[15]);

                        //Readerstream contains the File starting offset
                        sysFile.ReaderStream = row[16];
                    }


                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }
            return sysFile;
        }

        /// <summary>
        /// Undoes the NTFS update-sequence substitution for the first sector of a record: the
        /// array's offset is the 16-bit value at byte 4, and the two bytes after its sequence
        /// number go back to bytes 510 and 511. With the array at 48, bytes 50 and 51 are copied.
        /// Bytes 1022 and 1023 are left as read. Always returns true; errors are only logged.
        /// </summary>
        private bool IsRemoveSequenceNumber(ref byte[] dataBuffer)
        {
            bool bStatus = true;
            try
            {
                Logger.Error("inside IsRemoveSequenceNumber");
                ushort x = BitConverter.ToUInt16(dataBuffer, 4);
                dataBuffer[510] = dataBuffer[x + 2];
                dataBuffer[511] = dataBuffer[x + 3];
            }
            catch (Exception ex)
            {
                Logger.Error(ex.Message);
            }

            return bStatus;
        }
        //27-06-2008
        public int Read(FileID p_objFileID, out byte[] p_btBuffer, long p_lngOffset, int p_intSize, string FilePath)
        {
            // Five-argument form of the whole-file read: the record is looked up by ID and folder
            // path, RAW partitions take the FAT32 path, and an unknown reader ID or any error
            // returns -1.
            int bytesRead = -1;
            p_btBuffer = null;
            try
            {
                IFileSystemReader currentFileSystemReader = _fileSystemReaders[p_objFileID.ParentFolderID.PartitionID.ReaderId];
                if (currentFileSystemReader is NTFSReader)
                {


                    bytesRead = ReadFromNTFS(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (currentFileSystemReader is FAT32Reader || currentFileSystemReader is RAWReader)
                {
                    bytesRead = ReadFromFAT32(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (currentFileSystemReader is FAT16Reader)
                {
                    bytesRead = ReadFromFAT16(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
                else if (currentFileSystemReader is exFATReader)
                {
                    bytesRead = ReadFromexFAT(currentFileSystemReader, p_objFileID, out p_btBuffer, p_intSize, FilePath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            return bytesRead;
        }

        /// <summary>
        /// Resident data is taken from the 1024-byte MFT record at the byte offset in ReaderStream:
        /// once the sequence bytes are restored, ActualSize bytes are copied from the position in
        /// VMReaderStream. With ReaderStream 4235264, VMReaderStream 24 and ActualSize 100, record
        /// bytes 24 to 123 are returned. Non-resident data goes through the monitor as in the
        /// four-argument form. Errors return -1.
        /// </summary>
        private int ReadFromNTFS(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            Logger.Error("inside ReadFromNTFS");
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            try
            {
                NTFSReader ntfsReader = (currentFileSystemReader as NTFSReader);

                SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
                sysFile.CurrentSysFile = GetFile(p_objFileID, FilePath);
                sysFile.StorageReaderInstance = this;

                if (sysFile.CurrentSysFile.IsDataResident)
                {
                    Logger.Error("inside if loop-START");
                    long fileActualSize = sysFile.CurrentSysFile.ActualSize;
                    long fileNodeNumber = sysFile.CurrentSysFile.FileID.FileNodeNumber;

                    // ReaderStream and VMReaderStream are unboxed with (long), so they have to
                    // hold boxed long values; any other boxed type throws and the catch returns
                    // -1.
                    long diskOffset = (long)sysFile.CurrentSysFile.ReaderStream;

                    bStatus = GetDataBufferFromDiskOffset(diskOffset, out p_btBuffer, 1024);
                    Logger.Error("after GetDataBufferFromDiskOffset");

                    IsRemoveSequenceNumber(ref p_btBuffer);
                    Logger.Error("after IsRemoveSequenceNumber");
                    Logger.Error("p_btBuffer length" + p_btBuffer.Length);
                    Logger.Error("actualSize" + fileActualSize);
                    Logger.Error("VMReaderStream" + sysFile.CurrentSysFile.VMReaderStream.ToString());
                    Logger.Error("p_btBuffer" + p_btBuffer.ToString());

                    byte[] tempBytes = new byte[fileActualSize];
                    Array.Copy(p_btBuffer, (long)sysFile.CurrentSysFile.VMReaderStream, tempBytes, 0, fileActualSize);
                    p_btBuffer = tempBytes;

                    bytesRead = p_btBuffer.Length;
                    Logger.Error("inside if loop-End");
                }
                else
                {
                    Logger.Error("inside else loop-START");
                    //***START OF TEMPORARY FIX FOR 10-FEB-2012 VERSION
                    //Have NumberOfClustersss global, destroyed it once it uses.
                    //This is to avoid sequential reading of previous data runs.
                    if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                    {
                        m_objActiveTransferFile = sysFile.CurrentSysFile;
                        NumberOfClustersRead = 0;
                    }
                    //***END OF TEMPORARY FIX FOR 10-FEB-2012 VERSION

                    bStatus = sysFile.GetDataBufferFromNonResidentData(ntfsReader.CurrentSysStorageReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                    if (bStatus) bytesRead = p_btBuffer.Length;
                    Logger.Error("inside else loop-End");
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }

            return bytesRead;
        }

        /// <summary>
        /// Database-backed FAT32 and RAW read; unlike the four-argument form it never asks the
        /// FAT32Reader for the record. Resident files return -1.
        /// </summary>
        private int ReadFromFAT32(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            FAT32Reader fat32Reader = (currentFileSystemReader as FAT32Reader);

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            sysFile.CurrentSysFile = GetFile(p_objFileID, FilePath);
            sysFile.StorageReaderInstance = this;

            if (!sysFile.CurrentSysFile.IsDataResident)
            {
                //***START OF TEMPORARY FIX FOR 10-FEB-2012 VERSION
                //Have NumberOfClustersss global, destroyed it once it uses.
                //This is to avoid sequential reading of previous data runs.
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }
                //***END OF TEMPORARY FIX FOR 10-FEB-2012 VERSION

                bStatus = sysFile.GetDataBufferFromNonResidentData(SysReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;

        }

        //04 Dec 2012 - To minimize coding at different location, this function is added.
        private int ReadFromexFAT(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, String FilePath)
        {
            // exFAT read with the record taken from the database by ID and path; the data comes
            // through the exFAT reader's SysReader.
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            exFATReader exFATReader = (currentFileSystemReader as exFATReader);

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            sysFile.CurrentSysFile = GetFile(p_objFileID, FilePath);
            sysFile.StorageReaderInstance = this;

            if (!sysFile.CurrentSysFile.IsDataResident)
            {
                //***START OF TEMPORARY FIX FOR 10-FEB-2012 VERSION
                //Have NumberOfClustersss global, destroyed it once it uses.
                //This is to avoid sequential reading of previous data runs.
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }
                //***END OF TEMPORARY FIX FOR 10-FEB-2012 VERSION

                bStatus = sysFile.GetDataBufferFromNonResidentData(exFATReader.CurrentSysStorageReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;

        }

        //04 Dec 2012 - Modified to handle review mode
        private int ReadFromexFAT(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize)
        {
            // exFAT read with the record taken from the exFATReader instead of the database.
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            exFATReader exFATReader = (currentFileSystemReader as exFATReader);

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            sysFile.CurrentSysFile = (currentFileSystemReader as exFATReader).GetFile(p_objFileID);
            sysFile.StorageReaderInstance = this;

            if (!sysFile.CurrentSysFile.IsDataResident)
            {
                //***START OF TEMPORARY FIX FOR 10-FEB-2012 VERSION
                //Have NumberOfClustersss global, destroyed it once it uses.
                //This is to avoid sequential reading of previous data runs.
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }
                //***END OF TEMPORARY FIX FOR 10-FEB-2012 VERSION

                bStatus = sysFile.GetDataBufferFromNonResidentData(exFATReader.CurrentSysStorageReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;

        }

        /// <summary>
        /// FAT16 read with the record taken from the database by ID and path; the data comes
        /// through the FAT16 reader's SysReader.
        /// </summary>
        private int ReadFromFAT16(IFileSystemReader currentFileSystemReader, FileID p_objFileID, out byte[] p_btBuffer, int p_intSize, string FilePath)
        {
            bool bStatus = true;

            int bytesRead = -1;
            p_btBuffer = null;
            FAT16Reader fat16Reader = (currentFileSystemReader as FAT16Reader);

            SysFileIOMonitor sysFile = SysFileIOMonitor.Instance();
            sysFile.CurrentSysFile = GetFile(p_objFileID, FilePath);
            sysFile.StorageReaderInstance = this;

            if (!sysFile.CurrentSysFile.IsDataResident)
            {
                if (m_objActiveTransferFile != null && (m_objActiveTransferFile.FileID == null || m_objActiveTransferFile.FileID.FileNodeNumber != sysFile.CurrentSysFile.FileID.FileNodeNumber))
                {
                    m_objActiveTransferFile = sysFile.CurrentSysFile;
                    NumberOfClustersRead = 0;
                }

                bStatus = sysFile.GetDataBufferFromNonResidentData(fat16Reader.CurrentSysStorageReaderInstance, sysFile.CurrentSysFile, out p_btBuffer,ref NumberOfClustersRead);
                if (bStatus) bytesRead = p_btBuffer.Length;
            }

            return bytesRead;

        }

        public bool Serialize(string p_filePath)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Sets the stop flag, detaches this class's handlers from every reader and asks each to
        /// stop. The flag stays set until Scan, GetFolderFiles with a path or GetFiles with a list
        /// clears it.
        /// </summary>
        public void StopScan()
        {
            _isStopGetFolderObjects = true;

            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                foreach (string readerKey in _fileSystemReaders.Keys)
                {
                    _fileSystemReaders[readerKey].eFileFoundEvent -= new DelFileFound(FileSystemReader_eFileFoundEvent);
                    _fileSystemReaders[readerKey].eFolderFoundEvent -= new DelFolderFound(FileSystemReader_eFolderFoundEvent);
                    _fileSystemReaders[readerKey].eUpdatePercent -= new UpdatePercent(FileSystemReader_eUpdatePercent);
                    _fileSystemReaders[readerKey].StopScan();
                }
            }
        }

        /// <summary>
        /// Raised by the relay handlers, by the recycle-bin pass for released items and by Search
        /// for matches; Search swaps eFileFound out while it lists folders.
        /// </summary>
        public event FileFound eFileFound;
        public event FolderFound eFolderFound;
        public event PartitionFound ePartitionFound;
        public event UpdateProgress eUpdatePercent;

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Runs the same cleanup as Dispose when the object is collected.
        /// </summary>
        ~VHDReader()
        {
            Dispose();
        }

        /// <summary>
        /// Resets the shared progress mark, forgets the partition readers without disposing them,
        /// and disposes the SysReader they all read through.
        /// </summary>
        public void Dispose()
        {
            CurrentPercentage = 0;
            if (_fileSystemReaders != null && _fileSystemReaders.Count > 0)
            {
                _fileSystemReaders.Clear();
                _fileSystemReaders = null;
            }
            if (SysReaderInstance != null) SysReaderInstance.Dispose();
        }

        #endregion
    }
}
