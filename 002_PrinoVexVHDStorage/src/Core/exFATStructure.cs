using System;

namespace PrinoVex.VHDStorage.Core
{
    /// <summary>
    /// Layout of the exFAT volume boot record.
    /// </summary>
    public static class exFATStructure
    {
        public struct VolumeBootRecord
        {
            public UInt32 JumpBoot;
            public UInt64 FileSystemName;
            public UInt64 PartitionOffset;
            public UInt64 VolumeLength;
            public UInt32 FATOffset;
            public UInt32 FATLength;
            public UInt32 ClusterHeapOffset;
            public UInt32 ClusterCount;
            public UInt32 RootDirectoryFirstCluster;
            public UInt32 VolumeSerialNumber;
            public UInt16 FileSystemRevision;
            public UInt16 VolumeFlags;
            public Byte BytesPerSector;
            public Byte SectorsPerCluster;
            public Byte NumberOfFATS;
            public Byte DriveSelect;
            public Byte PercentageInUse;
        }
    }

    /// <summary>
    /// Entry types of an exFAT directory; an entry not in use has the high bit clear.
    /// </summary>
    public enum ENTRY_TYPE_CODE : byte
    {
        FILE_DIRECTORY_ENTRY = 0x85,
        FILE_DIRECTORY_ENTRY_DELETED = 0x05,
        STREAM_EXTENSION_DIRECTORY = 0xC0,
        STREAM_EXTENSION_DIRECTORY_DELETED = 0x40,
        FILE_NAME_DIRECTORY = 0xC1,
        FILE_NAME_DIRECTORY_DELETED = 0x41,
        VOLUME_LABEL = 0x83
    }

    /// <summary>
    /// File attributes of an exFAT file directory entry.
    /// </summary>
    public enum FILE_ATTRIBUTES : short
    {
        DIRECTORY = 0x10
    }
}
