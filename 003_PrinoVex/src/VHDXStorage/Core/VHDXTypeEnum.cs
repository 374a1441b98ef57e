namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// Enumeration providing the VHDX Type
    /// </summary>
    public enum VHDXTypeEnum
    {
        Fixed = 0,
        Dynamic = 1,
        Differencing = 2,
        /// <summary>
        /// None is placed after the three disk types.
        /// </summary>
        None = 3
    }
}
