/*
 * Callbacks a storage reader raises for found files, folders, partitions and scan progress.
 */
using TORTEZA.FileSystemItems;

namespace TORTEZA.Storage
{
    public delegate void FileFound(SysFile file);

    public delegate void FolderFound(SysFolder folder);

    public delegate void PartitionFound(PartitionInfo partition);

    public delegate void UpdateProgress(int percent);
}
