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
        [FieldOffset(16)]
        public ushort Reserved;
        [FieldOffset(18)]
        public ushort KeyValueCount;
    }
}
