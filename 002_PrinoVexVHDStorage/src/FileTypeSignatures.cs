using System;
using System.Runtime.CompilerServices;

using Utilities;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Header and trailer signatures of the file types that RawDataReader carves, as each format's specification gives them.
    /// </summary>
    static class FileTypeSignatures
    {
        /// <summary>
        /// Types told by their header bytes alone: the type, then pairs of offset and bytes (one char a byte), all of which must match.
        /// </summary>
        private static readonly Object[][] HeaderSignatures =
        {
            new Object[] { FileTypeIDEnum.FileType.SQLITE, 0, "SQLite format 3\0" },
            new Object[] { FileTypeIDEnum.FileType.RAF, 0, "FUJIFILMCCD-RAW " },
            new Object[] { FileTypeIDEnum.FileType.CR2L, 0, "II*\0\u0010\0\0\0CR\u0002\0" },
            new Object[] { FileTypeIDEnum.FileType.CR2B, 0, "MM\0*\0\0\0\u0010CR\u0002\0" },
            new Object[] { FileTypeIDEnum.FileType.TIFFI, 0, "II*\0" },
            new Object[] { FileTypeIDEnum.FileType.TIFFm, 0, "MM\0*" },
            new Object[] { FileTypeIDEnum.FileType.AVI, 0, "RIFF", 8, "AVI " },
            new Object[] { FileTypeIDEnum.FileType.WAV, 0, "RIFF", 8, "WAVE" },
            new Object[] { FileTypeIDEnum.FileType.ANI, 0, "RIFF", 8, "ACON" },
            new Object[] { FileTypeIDEnum.FileType.CDR, 0, "RIFF", 8, "CDR" },
            new Object[] { FileTypeIDEnum.FileType.AIFF, 0, "FORM", 8, "AIFF" },
            new Object[] { FileTypeIDEnum.FileType.AIFF, 0, "FORM", 8, "AIFC" },
            // Unicode PST/OST header (wVer 23, or 36 for an OST of 4 KB pages), whose ROOT holds ibFileEof at 184.
            new Object[] { FileTypeIDEnum.FileType.PST, 0, "!BDN", 8, "SM\u0017\0" },
            new Object[] { FileTypeIDEnum.FileType.OST, 0, "!BDN", 8, "SO\u0017\0" },
            new Object[] { FileTypeIDEnum.FileType.OST, 0, "!BDN", 8, "SO\u0024\0" },
            new Object[] { FileTypeIDEnum.FileType.MRW, 0, "\0MRM", 8, "\0PRD" },
            new Object[] { FileTypeIDEnum.FileType.AU, 0, ".snd" },
            // Uncompressed SWF only: the length field of a compressed one gives its inflated size.
            new Object[] { FileTypeIDEnum.FileType.SWF, 0, "FWS" },
            new Object[] { FileTypeIDEnum.FileType.VQF, 0, "TWIN" },
            // ISO 9660 primary volume descriptor (sector 16), from which the ISO reader counts.
            new Object[] { FileTypeIDEnum.FileType.ISO, 0, "\u0001CD001\u0001" },
            new Object[] { FileTypeIDEnum.FileType.RA, 0, ".ra\u00FD" },
            new Object[] { FileTypeIDEnum.FileType.P7Z, 0, "7z\u00BC\u00AF\u0027\u001C" },
            new Object[] { FileTypeIDEnum.FileType.RPM, 0, "\u00ED\u00AB\u00EE\u00DB" },
            new Object[] { FileTypeIDEnum.FileType.NSF, 0, "\u001A\0\0\u0004\0\0" },
            new Object[] { FileTypeIDEnum.FileType.MKV, 0, "\u001A\u0045\u00DF\u00A3" },
            new Object[] { FileTypeIDEnum.FileType.DBX, 0, "\u00CF\u00AD\u0012\u00FE\u00C5\u00FD\u0074\u006F" },
            new Object[] { FileTypeIDEnum.FileType.DBX, 0, "\u00CF\u00AD\u0012\u00FE\u00C6\u00FD\u0074\u006F" },
            new Object[] { FileTypeIDEnum.FileType.PAT, 0, "8BPT\0\u0001" },
            new Object[] { FileTypeIDEnum.FileType.CAB, 0, "MSCF\0\0\0\0" },
            // ZIP local file header: OOXML, XPS and OpenDocument packages, told apart once extracted.
            new Object[] { FileTypeIDEnum.FileType.OOXML, 0, "PK\u0003\u0004" }
        };

        /// <summary>
        /// Sizes of the BMP information headers (BITMAPCOREHEADER, OS/2 2.x, BITMAPINFOHEADER and its V2 to V5).
        /// </summary>
        private static readonly UInt32[] BMPInfoHeaderSizes = { 12, 16, 40, 52, 56, 64, 108, 124 };

        /// <summary>
        /// Tells the type of the file whose header starts the cluster.
        /// </summary>
        /// <param name="p_byteClusterBuffer">Data of the cluster.</param>
        /// <param name="p_intFileTypeID">OUT PARAM --> FileTypeIDEnum.FileType of the file found, -1 if none.</param>
        /// <returns>True if the cluster starts with the header of a carved type.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsRawDataFound(ref byte[] p_byteClusterBuffer, out int p_intFileTypeID)
        {
            p_intFileTypeID = -1;
            byte[] l_byteBuffer = p_byteClusterBuffer;
            if (l_byteBuffer == null || l_byteBuffer.Length < 512)
                return false;
            foreach (Object[] l_objSignature in HeaderSignatures)
            {
                bool l_boolIsMatch = true;
                for (int i = 1; i < l_objSignature.Length; i += 2)
                    l_boolIsMatch = l_boolIsMatch && IsMatch(l_byteBuffer, (int)l_objSignature[i], (string)l_objSignature[i + 1]);
                if (l_boolIsMatch)
                {
                    p_intFileTypeID = (int)(FileTypeIDEnum.FileType)l_objSignature[0];
                    return true;
                }
            }
            // BMP: "BM", the reserved fields zero, an information header of a known size.
            if (IsMatch(l_byteBuffer, 0, "BM") && BitConverter.ToUInt32(l_byteBuffer, 6) == 0 && Array.IndexOf(BMPInfoHeaderSizes, BitConverter.ToUInt32(l_byteBuffer, 14)) >= 0)
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.BMP;
            // ICO: reserved 0, type 1, a count of images whose directory ends where the first image starts.
            else if (IsMatch(l_byteBuffer, 0, "\0\0\u0001\0") && BitConverter.ToUInt16(l_byteBuffer, 4) > 0 && BitConverter.ToUInt32(l_byteBuffer, 18) == 6 + 16 * BitConverter.ToUInt16(l_byteBuffer, 4))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.ICO;
            // MP3: an ID3v2 tag (version bytes below 0xFF, a syncsafe size) or an MPEG audio frame header.
            else if ((IsMatch(l_byteBuffer, 0, "ID3") && l_byteBuffer[3] < 0xFF && l_byteBuffer[4] < 0xFF && (l_byteBuffer[6] | l_byteBuffer[7] | l_byteBuffer[8] | l_byteBuffer[9]) < 0x80) || IsMP3SignatureFound(ref p_byteClusterBuffer, 0))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.MP3;
            return p_intFileTypeID != -1;
        }

        /// <summary>
        /// Checks for an MPEG audio frame header: 11 sync bits, a version that is not reserved, a layer, a bitrate index
        /// and a sampling-rate index that MP3Encoding holds a value for.
        /// </summary>
        /// <param name="p_byteBuffer">Data to check.</param>
        /// <param name="p_intOffset">Offset of the frame header in the data.</param>
        /// <returns>True if a valid frame header is found at the offset.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsMP3SignatureFound(ref byte[] p_byteBuffer, int p_intOffset)
        {
            if (p_byteBuffer == null || p_intOffset < 0 || p_intOffset + 3 > p_byteBuffer.Length)
                return false;
            if (p_byteBuffer[p_intOffset] != 0xFF || (p_byteBuffer[p_intOffset + 1] & 0xE0) != 0xE0 || (p_byteBuffer[p_intOffset + 1] & 0x18) == 0x08)
                return false;
            byte l_byteVersionBit = (byte)((p_byteBuffer[p_intOffset + 1] & 8) >> 3);
            int l_intColumnIndex = MP3Encoding.ObtainColumnIndexForBitrates(l_byteVersionBit, (byte)((p_byteBuffer[p_intOffset + 1] & 6) >> 1));
            return l_intColumnIndex >= 0
                && MP3Encoding.BitrateEncoding[p_byteBuffer[p_intOffset + 2] >> 4, l_intColumnIndex] != 0
                && MP3Encoding.FrequencyEncoding[(p_byteBuffer[p_intOffset + 2] & 12) >> 2, l_byteVersionBit] != 0;
        }

        /// <summary>
        /// Looks in a cluster for the end marker of a type carved up to its trailer.
        /// </summary>
        /// <param name="p_intFileTypeID">File type ID being carved.</param>
        /// <param name="p_byteBuffer">Data of the cluster.</param>
        /// <param name="p_intIndex">OUT PARAM --> Index in the cluster just past the end marker.</param>
        /// <returns>True if the end marker is found.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckTrailerSignature(int p_intFileTypeID, ref byte[] p_byteBuffer, out int p_intIndex)
        {
            p_intIndex = -1;
            if (p_intFileTypeID != (int)FileTypeIDEnum.FileType.OOXML || p_byteBuffer == null)
                return false;
            // ZIP end of central directory record: 22 bytes, the last two the length of the comment that follows.
            for (int i = 0; i + 4 <= p_byteBuffer.Length; i++)
            {
                if (IsMatch(p_byteBuffer, i, "PK\u0005\u0006"))
                {
                    p_intIndex = i + 22 + (i + 22 <= p_byteBuffer.Length ? BitConverter.ToUInt16(p_byteBuffer, i + 20) : 0);
                    return true;
                }
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsMatch(byte[] p_byteBuffer, int p_intOffset, string p_strSignature)
        {
            if (p_intOffset + p_strSignature.Length > p_byteBuffer.Length)
                return false;
            for (int i = 0; i < p_strSignature.Length; i++)
                if (p_byteBuffer[p_intOffset + i] != p_strSignature[i])
                    return false;
            return true;
        }
    }
}
