/*
 * Explicit layout with a 64-bit signature at byte 0 and two 16-bit fields at 8 and 10. Bytes 12 to
 * 31 have no field, and Reserved2 at byte 32 is an array reference, not inline data.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXEngine.Core
{
    /// <summary>
    /// Meta data table header structure
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct MetaDataTableHeader
    {
        [FieldOffset(0)]
        public ulong Signature;
        [FieldOffset(8)]
        public ushort Reserved;
        [FieldOffset(10)]
        public ushort EntryCount;
        [FieldOffset(32)]
        public uint[] Reserved2;
    }
}
