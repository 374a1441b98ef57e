namespace PrinoVex.VHDStorage.Core
{
    /// <summary>
    /// Disk type of a VHD footer, with the values of the VHD specification.
    /// </summary>
    public enum VHDTypeEnum
    {
        None = 0,
        Fixed = 2,
        Dynamic = 3,
        Differencing = 4
    }
}
