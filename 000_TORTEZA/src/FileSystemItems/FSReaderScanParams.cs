using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// What a scan is asked to do.
    /// </summary>
    public class FSReaderScanParams
    {
        public FSReaderScanParams(ScanType scanType, Boolean isDeletedPartitionScan, String tmpStoragePath)
        {
            ScanType = scanType;
            this.isDeletedPartitionScan = isDeletedPartitionScan;
            TmpStoragePath = tmpStoragePath;
        }

        public ScanType ScanType { get; }
        public PartitionInfo CurrentPartitionInfoToScan { get; set; }

        /// <summary>
        /// Whether partitions found only by their volume records (lost partitions) are scanned too.
        /// </summary>
        public Boolean isDeletedPartitionScan { get; }
        public String TmpStoragePath { get; }
    }
}
