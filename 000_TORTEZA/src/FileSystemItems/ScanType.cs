/*
 * The kinds of scan a caller can request through FSReaderScanParams.
 */
namespace TORTEZA.FileSystemItems
{
    public enum ScanType
    {
        NormalScan,
        DeepScan,
        FormattedScan
    }
}
