namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// File system of a partition; the values are the MBR partition-type ids.
    /// </summary>
    public enum FileSystemType
    {
        NA = 0,
        None = 0,
        FAT12 = 0x01,
        FAT12_16 = 0x04,
        Extended = 0x05,
        Extended_05 = 0x05,
        FAT16 = 0x06,
        NTFS = 0x07,
        FAT32 = 0x0B,
        FAT32X = 0x0C,
        NTFSOnFAT32 = 0x0C,
        FAT16X = 0x0E,
        NTFSOnFAT16 = 0x0E,
        ExtendedPartition = 0x0F,
        Extended_0F = 0x0F,

        /// <summary>
        /// Not a partition-type id: set after a 0x07 boot sector reads "EXFAT".
        /// </summary>
        exFAT = 0x100
    }
}
