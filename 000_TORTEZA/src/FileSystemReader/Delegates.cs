/*
 * Callbacks a file-system reader raises as it finds files and folders and as scan progress
 * changes.
 */
using TORTEZA.FileSystemItems;

namespace TORTEZA.FileSystemReader
{
    public delegate void DelFileFound(SysFile file);

    public delegate void DelFolderFound(SysFolder folder);

    public delegate void UpdatePercent(int percent);

    public delegate void DelGetActualOffset();

    public delegate void DelGetBuffer();
}
