using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// Identifies a folder: its node number in a partition of a reader.
    /// </summary>
    public class FolderID
    {
        public FolderID()
        {
        }

        public FolderID(String readerId, String partitionIdOrOffset, String folderNodeNumber)
        {
            PartitionID = new PartitionId(readerId, partitionIdOrOffset);
            FolderNodeNumber = Int64.Parse(folderNodeNumber);
        }

        public Int64 FolderNodeNumber { get; set; }
        public PartitionId PartitionID { get; set; }

        /// <summary>
        /// The ID of the file-system reader that found the folder.
        /// </summary>
        public String ReaderID
        {
            get { return PartitionID == null ? null : PartitionID.ReaderId; }
        }
    }
}
