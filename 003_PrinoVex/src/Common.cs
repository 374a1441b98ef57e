/*
 * Error messages with their codes, the GUIDs that name VHDX regions and metadata items, and the
 * OOXML names and content-type strings that separate the Office package formats.
 */
namespace PrinoVex
{
    /// <summary>
    /// Constants shared by the VHD and VHDX readers.
    /// </summary>
    public static class Common
    {
        public const string DefaultPartitionLabel = "Local Disk";

        /// <summary>
        /// Each message is paired with the numeric code declared just after it.
        /// </summary>
        public const string NullPartitionErrorCodeMessage = "No partition could be read from the image.";
        public const int NullPartitionErrorCode = 1;

        public const string HeaderNotFoundExceptionMessage = "The VHDX file identifier was not found: the file is not a VHDX image.";
        public const int HeaderSignatureNotFound = 2;

        #region MS-VHDX GUIDs as {Data1, Data2, Data3, Data4}, Data4 being bytes 8-15 read as a little-endian UInt64

        /// <summary>
        /// Data1 to Data3 fill only the low bits of their elements; the last element holds bytes
        /// 8-15 as one little-endian number, so its hex digits run in reverse byte order compared
        /// with the usual text form.
        /// </summary>
        public static readonly ulong[] MetaDataRegion = { 0x8B7CA206, 0x4790, 0x4B9A, 0x6E880F055F57FEB8 };
        public static readonly ulong[] BlockAllocationTableRegion = { 0x2DC27766, 0xF623, 0x4200, 0x084AFD9B5E11649D };
        public static readonly ulong[] FileParametersMetaData = { 0xCAA16737, 0xFA36, 0x4D43, 0x6BE744AAF033B6B3 };
        public static readonly ulong[] VirtualDiskSizeMetaData = { 0x2FA54224, 0xCD1B, 0x4876, 0xB8F43BD8BE5D11B2 };
        public static readonly ulong[] Page83DataMetaData = { 0xBECA12AB, 0xB2E6, 0x4523, 0x46C700E009C3EF93 };
        public static readonly ulong[] LogicalSectorSizeMetaData = { 0x8141BF1D, 0xA96F, 0x4709, 0x5FABFAA833F247BA };
        public static readonly ulong[] PhysicalSectorSizeMetaData = { 0xCDA348C7, 0x445D, 0x4471, 0x56C5515288E9C99C };
        public static readonly ulong[] ParentLocatorMetaData = { 0xA8D35F2D, 0xB30B, 0x454D, 0x0CAB3448D8D3F7AB };

        #endregion

        #region OOXML package names (ECMA-376 Part 2) and the parts and content types that tell the formats apart

        /// <summary>
        /// The part at the package root that gives the content type of every other part.
        /// </summary>
        public const string OOXMLContentTypeName = "[Content_Types].xml";
        /// <summary>
        /// Override entries map one part name to a content type, while Default entries map a file
        /// extension to one.
        /// </summary>
        public const string OOXMLOverrideAttributeName = "Override";
        public const string OOXMLDefaultExtensionAttributeName = "Default";
        public const string OOXMLPartNameAttribute = "PartName";
        public const string OOXMLContentTypeAttribute = "ContentType";

        /// <summary>
        /// The first three are folder names that appear in part names; the XPS entry is a file
        /// extension.
        /// </summary>
        public const string XLSXIdentifierInOOXML = "/xl/";
        public const string PPTXIdentifierInOOXML = "/ppt/";
        public const string DOCXIdentifierInOOXML = "/word/";
        public const string XPSIdentifierInOOXML = ".fdseq";

        /// <summary>
        /// Main-part content types that separate template, macro-enabled and binary variants, which
        /// share their folder names with the plain formats.
        /// </summary>
        public const string XLTXIdentifierInOOXML = "application/vnd.openxmlformats-officedocument.spreadsheetml.template.main+xml";
        public const string XLTMIdentifierInOOXML = "application/vnd.ms-excel.template.macroEnabled.main+xml";
        public const string XLSMIdentifierInOOXML = "application/vnd.ms-excel.sheet.macroEnabled.main+xml";
        public const string XLSBIdentifierInOOXML = "application/vnd.ms-excel.sheet.binary.macroEnabled.main";
        public const string DOCMIdentifierInOOXML = "application/vnd.ms-word.document.macroEnabled.main+xml";
        public const string DOTXIdentifierInOOXML = "application/vnd.openxmlformats-officedocument.wordprocessingml.template.main+xml";
        public const string DOTMIdentifierInOOXML = "application/vnd.ms-word.template.macroEnabledTemplate.main+xml";

        #endregion
    }
}
