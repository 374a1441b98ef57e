/*
 * Describes one partition of a disk image and the geometry of its file system. A file-system
 * reader fills in the geometry from the boot sector, and the storage and search code then read it
 * back.
 */
using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A partition of a disk image and the geometry of its file system.
    /// </summary>
    public class PartitionInfo
    {
        public FileSystemType FileSystemType { get; set; }
        public Byte[] BootSector { get; set; }
        public Int64 Offset { get; set; }
        public Int64 OffsetInSectors { get; set; }
        public Int64 TotalSpace { get; set; }
        /// <summary>
        /// FAT16Reader sets this to BytesPerSectors times SectorsPerCluster; for example, 512 × 4 =
        /// 2048.
        /// </summary>
        public Int64 BytesPerCluster { get; set; }
        public Int64 BytesPerSectors { get; set; }
        public Int64 SectorsPerCluster { get; set; }
        public PartitionId PartitionID { get; set; }
        public String PartitionLabel { get; set; }
        public String PartitionLabelWMI { get; set; }
        public String PartitionLetter { get; set; }
        public Int64 FreeSpace { get; }
        public Int64 DeviceSize { get; }
        public String DeviceID { get; }
        public String DeviceMediaType { get; }
        public String DeviceModel { get; }
    }
}
