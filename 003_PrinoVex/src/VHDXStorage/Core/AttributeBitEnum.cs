using System;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// Bit enumeration used in the Attribute bit of the file table
    /// </summary>
    public enum AttributeBitEnum
    {
        ReadOnly = 0x0001,
        Hidden = 0x0002,
        System = 0x0004,
        VolumeLabel = 0x0008,
        Subdirectory = 0x0010,
        Archive = 0x0020,
        Device = 0x0040,
        Reserved = 0x0080,
        /// <summary>
        /// 0x000F sets the ReadOnly, Hidden, System and VolumeLabel bits together, so tests using
        /// single flags will match it.
        /// </summary>
        LongFileName = 0x000F
    }
}
