using System;

namespace PrinoVex.VHDXStorage.Core
{
    /// <summary>
    /// BAT Entry structure
    /// </summary>
    public struct BATEntry
    {
        public byte State;
        public UInt64 Reserved;
        public Int64 FileOffsetInMB;
    }
}
