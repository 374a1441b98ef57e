using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// Parent locator header structure index value is current(1) or previous(2) or both(3)
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct ParentLocatorHeaderStructure
    {
        [FieldOffset(0)]
        public GUID LocatorType;
        /// <summary>
        /// Reserved and KeyValueCount share offset 16, so writing one changes the other.
        /// </summary>
        [FieldOffset(16)]
        public ushort Reserved;
        [FieldOffset(16)]
        public ushort KeyValueCount;
    }
}
