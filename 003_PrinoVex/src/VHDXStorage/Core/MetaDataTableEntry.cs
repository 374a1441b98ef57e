/*
 * Explicit layout of a 16-byte GUID at 0, then offset and length at 16 and 20. IsUser,
 * IsVirtualDisk, IsRequired and Reserved all sit at byte 24 and share the same four bytes, so
 * writing one changes the others; Reserved2 follows at 28.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// Meta data table entry structure
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct MetaDataTableEntry
    {
        [FieldOffset(0)]
        public GUID ItemId;
        [FieldOffset(16)]
        public uint Offset;
        [FieldOffset(20)]
        public uint Length;
        [FieldOffset(24)]
        public uint IsUser;
        [FieldOffset(24)]
        public uint IsVirtualDisk;
        [FieldOffset(24)]
        public uint IsRequired;
        [FieldOffset(24)]
        public uint Reserved;
        [FieldOffset(28)]
        public uint Reserved2;
    }
}
