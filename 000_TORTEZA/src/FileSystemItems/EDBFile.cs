namespace TORTEZA.FileSystemItems
{
    /// <summary>
    /// A file that a search returns.
    /// </summary>
    public class EDBFile : SysFile
    {
    }
}
