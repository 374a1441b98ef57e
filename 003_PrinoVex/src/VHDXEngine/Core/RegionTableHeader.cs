/*
 * Explicit layout of four 32-bit unsigned fields placed back to back at offsets 0, 4, 8 and 12,
 * sixteen bytes in all.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXEngine.Core
{
    /// <summary>
    /// Region table header structure
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RegionTableHeader
    {
        [FieldOffset(0)]
        public uint Signature;
        [FieldOffset(4)]
        public uint Checksum;
        [FieldOffset(8)]
        public uint EntryCount;
        [FieldOffset(12)]
        public uint Reserved;
    }
}
