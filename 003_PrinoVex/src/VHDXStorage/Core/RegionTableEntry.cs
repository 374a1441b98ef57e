/*
 * Explicit layout of a 16-byte GUID at 0, a 64-bit file offset at 16 and a length at 24; Required
 * and Reserved both sit at byte 28 and share those four bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// Region tale entry structure
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct RegionTableEntry
    {
        [FieldOffset(0)]
        public GUID guid;
        [FieldOffset(16)]
        public UInt64 fileOffset;
        [FieldOffset(24)]
        public uint Length;
        [FieldOffset(28)]
        public uint Required;
        [FieldOffset(28)]
        public uint Reserved;
    }
}
