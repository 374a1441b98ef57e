namespace Utilities
{
    /// <summary>
    /// Bitrate and sampling-rate tables of the MPEG audio frame header (ISO/IEC 11172-3 and 13818-3).
    /// </summary>
    public static class MP3Encoding
    {
        /// <summary>
        /// Kbit/s by bitrate index (row) and column: 0 MPEG-1 Layer I, 1 MPEG-1 Layer II, 2 MPEG-1 Layer III,
        /// 3 MPEG-2 Layer I, 4 MPEG-2 Layer II and III. 0 is "free", the last row is not allowed.
        /// </summary>
        public static readonly int[,] BitrateEncoding =
        {
            { 0, 0, 0, 0, 0 },
            { 32, 32, 32, 32, 8 },
            { 64, 48, 40, 48, 16 },
            { 96, 56, 48, 56, 24 },
            { 128, 64, 56, 64, 32 },
            { 160, 80, 64, 80, 40 },
            { 192, 96, 80, 96, 48 },
            { 224, 112, 96, 112, 56 },
            { 256, 128, 112, 128, 64 },
            { 288, 160, 128, 144, 80 },
            { 320, 192, 160, 160, 96 },
            { 352, 224, 192, 176, 112 },
            { 384, 256, 224, 192, 128 },
            { 416, 320, 256, 224, 144 },
            { 448, 384, 320, 256, 160 },
            { 0, 0, 0, 0, 0 }
        };

        /// <summary>
        /// Hz by sampling-rate index (row) and version bit (column): 0 MPEG-2, 1 MPEG-1. The last row is reserved.
        /// </summary>
        public static readonly int[,] FrequencyEncoding =
        {
            { 22050, 44100 },
            { 24000, 48000 },
            { 16000, 32000 },
            { 0, 0 }
        };

        /// <summary>
        /// Column of BitrateEncoding for the version bit (1 MPEG-1, 0 MPEG-2) and the layer bits (3 Layer I, 2 Layer II, 1 Layer III);
        /// -1 for the reserved layer 0.
        /// </summary>
        public static int ObtainColumnIndexForBitrates(byte versionBit, byte layerBits)
        {
            if (layerBits == 0)
                return -1;
            if (versionBit == 1)
                return 3 - layerBits;
            return layerBits == 3 ? 3 : 4;
        }
    }
}
