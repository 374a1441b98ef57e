using System.Collections.Generic;

namespace Utilities
{
    /// <summary>
    /// Ids of the file types that are carved from raw space. A type's carved files are listed in the folder
    /// whose node number is minus its id, so the ids start above the root (0), orphan (-1) and raw-files (-2) folders.
    /// </summary>
    public static class FileTypeIDEnum
    {
        public enum FileType
        {
            MP3 = 3, MSOFFICE, OOXML, AVI, WAV, BMP, PST, OST, MRW, ANI, AU, SWF, AIFF, CDR, VQF, ISO, RA, P7Z, RPM, SQLITE, NSF, MKV,
            TIFFI, TIFFI2, TIFFI3, TIFFm, TIFFm2, TIFFm3, CR2B, CR2L, DBX, ICO, RAF, PAT, CAB, DOC, PPT, XLS,
            DOCX, DOCM, DOTX, DOTM, XLSX, XLSM, XLSB, XLTX, XLTM, PPTX, XPS, INSTALLSHIELD, CMD
        }

        /// <summary>
        /// Extensions of the types whose names cannot be the enum member's name because they start with a digit.
        /// </summary>
        public static Dictionary<int, string> FileTypeStartingWithNumber = new Dictionary<int, string>
        {
            { (int)FileType.P7Z, "7Z" }
        };

        /// <summary>
        /// Extensions of the types that share one extension.
        /// </summary>
        public static Dictionary<int, string> ConflictSameFileExtension = new Dictionary<int, string>
        {
            { (int)FileType.TIFFI, "TIF" }, { (int)FileType.TIFFI2, "TIF" }, { (int)FileType.TIFFI3, "TIF" },
            { (int)FileType.TIFFm, "TIF" }, { (int)FileType.TIFFm2, "TIF" }, { (int)FileType.TIFFm3, "TIF" },
            { (int)FileType.CR2B, "CR2" }, { (int)FileType.CR2L, "CR2" }
        };

        /// <summary>
        /// The id under which the carved files of the types that share an extension are grouped.
        /// </summary>
        public static Dictionary<int, int> ResolveFolderCreationProblem = new Dictionary<int, int>
        {
            { (int)FileType.TIFFI, (int)FileType.TIFFI }, { (int)FileType.TIFFI2, (int)FileType.TIFFI }, { (int)FileType.TIFFI3, (int)FileType.TIFFI },
            { (int)FileType.TIFFm, (int)FileType.TIFFI }, { (int)FileType.TIFFm2, (int)FileType.TIFFI }, { (int)FileType.TIFFm3, (int)FileType.TIFFI },
            { (int)FileType.CR2B, (int)FileType.CR2B }, { (int)FileType.CR2L, (int)FileType.CR2B }
        };
    }
}
