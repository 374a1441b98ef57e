/*
 * Explicit 16-byte layout: a 32-bit field, two 16-bit fields, then the last eight bytes read as
 * one 64-bit value rather than separate bytes.
 */
using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// GUID structure holding 128 value
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct GUID
    {
        [FieldOffset(0)]
        public uint Data1;
        [FieldOffset(4)]
        public ushort Data2;
        [FieldOffset(6)]
        public ushort Data3;
        [FieldOffset(8)]
        public ulong Data4;
    }
}
