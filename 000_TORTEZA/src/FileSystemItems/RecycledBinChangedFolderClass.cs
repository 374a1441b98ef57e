using System;

namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A recycle-bin folder renamed to its original name.
    /// </summary>
    public class RecycledBinChangedFolderClass
    {
        public Int64 FolderNodeNumber { get; set; }
        public String OlderSysFolderName { get; set; }
        public String OlderSysFolderPath { get; set; }
        public String ChangedSysFolderName { get; set; }
        public String ChangedSysFolderPath { get; set; }
    }
}
