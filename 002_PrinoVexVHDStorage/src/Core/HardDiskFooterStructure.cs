using System;

namespace PrinoVex.VHDStorage.Core
{
    /// <summary>
    /// The 512-byte footer at the end of a VHD file.
    /// </summary>
    public struct HardDiskFooterStructure
    {
        public UInt64 Cookie;
        public UInt32 Features;
        public UInt32 FileFormatVersion;
        public Int64 DataOffset;
        public UInt32 TimeStamp;
        public UInt32 CreatorApplication;
        public UInt32 CreatorVersion;
        public UInt32 CreatorHostOS;
        public UInt64 OriginalSize;
        public UInt64 CurrentSize;
        public UInt32 DiskGeometry;
        public UInt32 DiskType;
        public UInt32 Checksum;
        public Byte[] UniqueId;
        public Byte SavedState;
    }

    /// <summary>
    /// The header of a dynamic or differencing VHD.
    /// </summary>
    public struct DynamicAndDifferencingDiskHeaderStructure
    {
    }
}
