/*
 * Gives the sizes of a short FAT directory entry and the fields of a FAT boot sector. The 32-byte
 * entry holds an 8-character name and a 3-character extension, and FAT16Reader steps through
 * directory buffers in units of this size. The boot-sector struct covers both the shared BIOS
 * parameter block and the FAT32-only fields.
 */
using System;

namespace PrinoVex.VHDStorage.Core
{
    /// <summary>
    /// Layout of a FAT directory entry and of the FAT32 boot sector.
    /// </summary>
    public static class FAT32Structure
    {
        public const Int32 FileEntrySize = 32;
        public const Int32 FileNameLength = 8;
        public const Int32 FileExtensionLength = 3;

        /// <summary>
        /// FAT16Reader fills only the fields at byte offsets 11, 13, 14, 16, 17 and 22, plus the
        /// serial at 39; every other field stays at its default value.
        /// </summary>
        public struct BootSectorOrVBR
        {
            public UInt32 JumpInstruction;
            public UInt64 OEMName;
            public UInt16 BytesPerLogicalSector;
            public Byte LogicalSectorsPerCluster;
            public UInt16 CountOfReservedLogicalSectors;
            public Byte NumberOfCopiesOfFileAllocationTables;
            /// <summary>
            /// For FAT16, this fixes the size of the root directory, which comes straight after the
            /// FATs: 512 entries × 32 bytes = 16384 bytes.
            /// </summary>
            public UInt16 MaximumRootEntries;
            public UInt16 Unused;
            public Byte MediaDescriptor;
            public UInt16 SectorsPerFAT;
            public UInt16 SectorsPerTrack;
            public UInt16 NumberOfHeads;
            public UInt32 NumberOfHiddenSectorsInPartition;
            public UInt32 NumberOfSectorsInPartition;
            public UInt32 NumberOfSectorsPerFAT;
            public UInt16 Flags;
            public UInt16 VersionOfFAT32Drive;
            public UInt32 StartClusterNumberOfRootDirectory;
            public UInt16 FileInformationSectorNumber;
            public UInt16 BackupBootSectorNumber;
            public Byte[] Reserved;
            public Byte LogicalDriveNumberOfPartition;
            public Byte Unused1;
            public Byte ExtendedSignature;
            public UInt32 SerialNumberOfPartition;
            public Byte[] VolumeNameOfPartition;
            public UInt64 FATName;
            public UInt16 BootRecordSignature;
        }
    }
}
