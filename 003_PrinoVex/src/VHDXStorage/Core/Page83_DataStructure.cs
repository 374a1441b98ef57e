using System.Runtime.InteropServices;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// Structure holding the Page 83Data
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    public struct Page83_DataStructure
    {
        /// <summary>
        /// The 16-byte GUID is the whole structure.
        /// </summary>
        [FieldOffset(0)]
        public GUID Page83Data;
    }
}
