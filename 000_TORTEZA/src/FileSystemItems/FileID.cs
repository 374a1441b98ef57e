using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// Identifies a file: its node number inside the folder that holds it.
    /// </summary>
    public class FileID
    {
        public Int64 FileNodeNumber { get; set; }
        public FolderID ParentFolderID { get; set; }
    }
}
