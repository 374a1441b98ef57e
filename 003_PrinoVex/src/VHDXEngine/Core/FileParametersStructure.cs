/*
 * Explicit layout of four 32-bit unsigned fields at byte offsets 0, 4, 8 and 12, so the struct
 * spans 16 bytes in that fixed order.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXEngine.Core
{
    /// <summary>
    /// File parameters structure
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FileParametersStructure
    {
        [FieldOffset(0)]
        public uint BlockSize;
        [FieldOffset(4)]
        public uint LeaveBlocksAllocated;
        [FieldOffset(8)]
        public uint HasParent;
        [FieldOffset(12)]
        public uint Reserved;
    }
}
