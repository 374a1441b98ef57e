using System;
using System.Collections.Generic;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A folder found by a file-system reader.
    /// </summary>
    public class SysFolder
    {
        public String Name { get; set; }
        public String ShortName { get; set; }
        public String FolderPath { get; set; }
        public SysFolderType FolderType { get; set; }
        public FolderID FolderID { get; set; }

        /// <summary>
        /// Node number of the parent folder.
        /// </summary>
        public Int64 ParentFolderID { get; set; }

        /// <summary>
        /// Node number and name of each folder on the path from the root.
        /// </summary>
        public Dictionary<Int64, String> PathSequence { get; set; }
        public Boolean Deleted { get; set; }
        public Boolean ContainItems { get; set; }
        public Int32 Attributes { get; set; }
        public DateTime Created { get; set; }
        public DateTime LastAccess { get; set; }
        public DateTime Modified { get; set; }
    }

    public enum SysFolderType
    {
        Normal,
        Directory
    }
}
