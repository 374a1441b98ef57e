/*
 * Explicit layout with a 64-bit signature at byte 0 and, at byte 8, a reference to a byte array.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// File identifier
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct FileIdentifier
    {
        [FieldOffset(0)]
        public ulong Signature;
        [FieldOffset(8)]
        public byte[] Creator;
    }
}
