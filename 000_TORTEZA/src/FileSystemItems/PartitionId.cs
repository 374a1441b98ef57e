using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// Identifies a partition: the reader that owns it and its offset on the disk.
    /// </summary>
    public class PartitionId
    {
        public PartitionId()
        {
        }

        public PartitionId(String readerId, String partitionIdOrOffset)
        {
            ReaderId = readerId;
            PartitionIdOrOffset = Int64.Parse(partitionIdOrOffset);
        }

        public Int64 PartitionIdOrOffset { get; set; }
        public String ReaderId { get; set; }
    }
}
