/*
 * These read integers with the most significant byte first. For example, bytes 0x12 0x34 give
 * 0x1234. The wider reads are built from ToUInt16, and an index too close to the array's end
 * throws IndexOutOfRangeException.
 */
using System;

namespace Utilities
{
    /// <summary>
    /// Reads big-endian integers from a byte array.
    /// </summary>
    public static class BigEndianConverter
    {
        public static UInt16 ToUInt16(byte[] value, int startIndex)
        {
            return (UInt16)((value[startIndex] << 8) | value[startIndex + 1]);
        }

        public static UInt32 ToUInt32(byte[] value, int startIndex)
        {
            return ((UInt32)ToUInt16(value, startIndex) << 16) | ToUInt16(value, startIndex + 2);
        }

        public static Int32 ToInt32(byte[] value, int startIndex)
        {
            // The bits are reinterpreted, not range-checked, so bytes FF FF FF FF give -1.
            return (Int32)ToUInt32(value, startIndex);
        }
    }

    public static class BigEndianReader
    {
        public static UInt32 ReadUInt24(byte[] value, int startIndex)
        {
            // Three bytes: 01 02 03 give 0x010203.
            return ((UInt32)value[startIndex] << 16) | BigEndianConverter.ToUInt16(value, startIndex + 1);
        }
    }

    public static class ByteReader
    {
        public static byte ReadByte(byte[] value, int startIndex)
        {
            return value[startIndex];
        }
    }
}
