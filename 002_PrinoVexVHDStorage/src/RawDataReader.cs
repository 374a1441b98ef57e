using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using System.Runtime.CompilerServices;

using TORTEZA.FileSystemItems;
using TORTEZA.Storage;
using Utilities;

using log4net;

namespace PrinoVex.VHDStorage
{
    /// <summary>
    /// Carves files out of raw disk data by file type. Each reader finds where a file starts and
    /// how long it is, and the result is stored on a SysFile as one data run. All state is static,
    /// so every scan in the process shares the name counter, the stop flag and the set of carved
    /// start offsets.
    /// </summary>
    class RawDataReader
    {
        /// <summary>
        /// Running number appended to carved file names. It only grows, so names stay distinct for
        /// the life of the process.
        /// </summary>
        static long S_intRawFilesIterator;
        /// <summary>
        /// Polled inside the long loops so a scan can be abandoned. It is volatile so that a write
        /// from another thread is seen without locking. GenerateFileFromRawData clears it on every
        /// call, so a stop has to be raised after a carve has begun to take effect.
        /// </summary>
        internal static volatile bool m_boolIsStopScan;
        /// <summary>
        /// Once set, GenerateFileFromRawData refuses all further carving.
        /// </summary>
        internal static volatile bool m_IsFirstSweepThroughVolumeComplete;
        /// <summary>
        /// Start offsets of files already carved. Only GenerateFileFromRawData adds to it, and only
        /// on success. Clusters passed through inside a file go to the caller's set instead.
        /// </summary>
        internal static HashSet<long> m_ProcessedDiskOffsets;
        static readonly ILog ErrorLogger;
        static RawDataReader()
        {
            S_intRawFilesIterator = 0;
            m_boolIsStopScan = false;
            m_IsFirstSweepThroughVolumeComplete = false;
            m_ProcessedDiskOffsets = new HashSet<long>();
            ErrorLogger = LogManager.GetLogger(typeof(RawDataReader));
        }

        /// <summary>
        /// Checks if the subdirectory for a particular extension has already been created.
        /// </summary>
        /// <param name="f_intFileTypeID">It represents a file extension</param>
        /// <param name="p_AllFolders">List of folders already created</param>
        /// <returns>True if folder has been created. Else returns False.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckIfFolderForExtensionIsCreated(int f_intFileTypeID, ref Dictionary<long, Dictionary<long, object>> p_AllFolders)
        {
            // Extension folders are keyed by the negated type ID (see InverseID), so the lookup
            // uses that key rather than the ID itself. An exception, such as a null dictionary, is
            // logged and reported as not created.
            bool l_boolIsFolderCreated = false;
            try
            {
                long l_longParentDirectoryInodeNumber = InverseID(f_intFileTypeID);
                l_boolIsFolderCreated = p_AllFolders.ContainsKey(l_longParentDirectoryInodeNumber);

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);

            }
            return l_boolIsFolderCreated;
        }

        /// <summary>
        /// Generates unique ID for every new sub-folder for an extension.
        /// The new sub-folder would be created for the extension of a deleted file,
        /// which carved from a disk.
        /// </summary>
        /// <param name="p_intFileTypeID">It represents a file extension</param>
        /// <returns>It returns unique ID to be assigned to a new sub-folder, if it doesn't already exists</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int InverseID(int p_intFileTypeID)
        {
            try
            {
                // Equals -p_intFileTypeID, so 7 gives -7 and -7 gives 7. In the default unchecked
                // context int.MinValue comes back unchanged instead of throwing.
                return p_intFileTypeID - p_intFileTypeID * 2;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
                return -1;
            }
        }

        /// <summary>
        /// Accepts the file extension and generates file on basis of file format which is been asked for.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longClusterSize">Cluster size for drive that is been scanned.</param>
        /// <param name="p_longOffset">Physical offset from where the formatting starts.</param>
        /// <param name="p_objFileFromRaw">OUT PARAMETER IMPORTANT :- Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">The was to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if the file was generated properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool GenerateFileFromRawData(IStorageReader p_sysStorageReaderInstance, long p_longClusterSize, long p_longOffset, out SysFile p_objFileFromRaw, ref int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // Dispatches on the type ID to the matching reader, then names and dates the carved
            // file. p_objFileFromRaw stays null when carving is refused before dispatch, and is a
            // new SysFile otherwise, even if carving then fails. The office and OOXML readers and
            // the remap below may replace p_intFileTypeID, and the caller sees the final ID.
            bool l_boolResult = false;
            long l_longRawDataEndOffset = -1;
            p_objFileFromRaw = null;
            string l_strFileExtension = string.Empty;

            // Every call clears any pending stop request before the checks below, so a stop raised
            // between two carves does not reach the next one.
            m_boolIsStopScan = false;
            // Once the first sweep is marked complete, nothing more is carved and the out file
            // stays null.
            if (m_IsFirstSweepThroughVolumeComplete)
                return l_boolResult;
            // A start offset that already produced a file is never carved twice.
            if (m_ProcessedDiskOffsets != null && m_ProcessedDiskOffsets.Count > 0)
                if (m_ProcessedDiskOffsets.Contains(p_longOffset))
                    return l_boolResult;

            p_objFileFromRaw = new SysFile();
            try
            {
                switch (p_intFileTypeID)
                {
                    case (int)FileTypeIDEnum.FileType.MP3:
                        l_boolResult = ReadMP3File(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out l_longRawDataEndOffset, ref p_hashAllProcessedDiskOffsets);
                        // ReadMP3File returns false at its normal end, the first position where no
                        // frame header follows, and true only when a stop request breaks its loop.
                        // So false with an end value other than -1 means frames were found, and
                        // l_longRawDataEndOffset holds their byte count from p_longOffset.
                        if (!l_boolResult && !l_longRawDataEndOffset.Equals(-1))
                        {
                            // The MP3 end value is a byte count from p_longOffset, which is the
                            // form the typed overload expects.
                            l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_longRawDataEndOffset, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                        }
                        break;

                    case (int)FileTypeIDEnum.FileType.MSOFFICE:
                        // Passed by ref so that the detected DOC, PPT or XLS replaces the generic
                        // ID before the name is built below.
                        l_boolResult = ConstructRawOfficeFiles(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, out l_longRawDataEndOffset, ref p_intFileTypeID, p_objFileFromRaw, ref p_hashAllProcessedDiskOffsets);
                        break;

                    case (int)FileTypeIDEnum.FileType.OOXML:
                        // May replace the generic OOXML ID with a specific document type read from
                        // the archive's content types.
                        l_boolResult = ConstructRawOOXMLFiles(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, ref p_intFileTypeID, out l_longRawDataEndOffset, p_objFileFromRaw, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.AVI:
                    case (int)FileTypeIDEnum.FileType.WAV:
                        l_boolResult = ReadRIFFBasedFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.BMP:
                        l_boolResult = ReadBMPFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.PST:
                    case (int)FileTypeIDEnum.FileType.OST:
                        l_boolResult = ReadPSTFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;

                    case (int)FileTypeIDEnum.FileType.MRW:
                        l_boolResult = ReadMRWFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.ANI:
                        l_boolResult = ReadANIFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.AU:
                        l_boolResult = ReadAUFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.SWF:
                        l_boolResult = ReadSWFFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.AIFF:
                        l_boolResult = ReadAIFFFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.CDR:
                        l_boolResult = ReadCDRFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.VQF:
                        l_boolResult = ReadVQFFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.ISO:
                        l_boolResult = ReadISOFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.RA:
                        l_boolResult = ReadRAFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.P7Z:
                        l_boolResult = Read7ZFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.RPM:
                        l_boolResult = ReadRPMFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.SQLITE:
                        l_boolResult = ReadSQLITEFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.NSF:
                        l_boolResult = ReadNSFFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.MKV:
                        l_boolResult = ReadMKVFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.TIFFm:
                    case (int)FileTypeIDEnum.FileType.TIFFm2:
                    case (int)FileTypeIDEnum.FileType.TIFFm3:
                        l_boolResult = ReadTIFFBFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.TIFFI:
                    case (int)FileTypeIDEnum.FileType.TIFFI2:
                    case (int)FileTypeIDEnum.FileType.TIFFI3:
                        l_boolResult = ReadTIFFLFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.CR2B:
                        l_boolResult = ReadCR2BFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.CR2L:
                        l_boolResult = ReadCR2LFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.DBX:
                        l_boolResult = ReadDBXFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.ICO:
                        l_boolResult = ReadICOFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.RAF:
                        l_boolResult = ReadRAFFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.PAT:
                        l_boolResult = ReadPATFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    case (int)FileTypeIDEnum.FileType.CAB:
                        l_boolResult = ReadCABFile(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_objFileFromRaw, p_intFileTypeID, ref p_hashAllProcessedDiskOffsets);
                        break;
                    // Types without a size reader are bounded by searching forward for their
                    // trailer. That gives an absolute end offset, so the overload without a type
                    // ID is used, and it subtracts the start.
                    default:
                        l_boolResult = ValidateFileBounds(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out l_longRawDataEndOffset, ref p_hashAllProcessedDiskOffsets);
                        if (l_boolResult)
                            l_boolResult = ConvertRawDataClusterToDataRuns(p_objFileFromRaw, p_longOffset, l_longRawDataEndOffset, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                        break;
                }

                if (l_boolResult)
                {
                    // C# enum names cannot start with a digit, so ToString() cannot give such an
                    // extension. This table supplies the extension text instead.
                    if (FileTypeIDEnum.FileTypeStartingWithNumber.ContainsKey(p_intFileTypeID))
                    {
                        try
                        {
                            FileTypeIDEnum.FileTypeStartingWithNumber.TryGetValue(p_intFileTypeID, out l_strFileExtension);
                        }
                        catch (KeyNotFoundException knfex)
                        {
                            ErrorLogger.Error(knfex);
                            ErrorLogger.Error(knfex.Message);
                        }
                    }
                    else if (FileTypeIDEnum.ConflictSameFileExtension.ContainsKey(p_intFileTypeID))
                    {
                        try
                        {
                            FileTypeIDEnum.ConflictSameFileExtension.TryGetValue(p_intFileTypeID, out l_strFileExtension);

                        }
                        catch (KeyNotFoundException knfex)
                        {
                            ErrorLogger.Error(knfex);
                            ErrorLogger.Error(knfex.Message);
                        }

                        // The type ID itself is replaced here. Because the parameter is ref, the
                        // caller also receives the remapped ID.
                        if (FileTypeIDEnum.ResolveFolderCreationProblem.ContainsKey(p_intFileTypeID))
                        {
                            try
                            {
                                FileTypeIDEnum.ResolveFolderCreationProblem.TryGetValue(p_intFileTypeID, out p_intFileTypeID);
                            }
                            catch (KeyNotFoundException knfex)
                            {
                                ErrorLogger.Error(knfex);
                                ErrorLogger.Error(knfex.Message);
                            }
                        }
                    }
                    else
                        l_strFileExtension = ((FileTypeIDEnum.FileType)p_intFileTypeID).ToString();

                    // The name is extension, counter, a dot, then the lower-case extension.
                    // Extension MP3 with counter 5 gives MP35.mp3. The counter is consumed only on
                    // this success path.
                    p_objFileFromRaw.Name = l_strFileExtension + (S_intRawFilesIterator++).ToString() + "." + l_strFileExtension.ToLower();

                    //Generate File Time-stamps --> Creation Date, Modified Date, Last Access Date
                    p_objFileFromRaw.Created = p_objFileFromRaw.Modified = p_objFileFromRaw.LastAccess = DateTime.Today;

                    // Recorded only on success, so a start offset that failed can be tried again
                    // later.
                    m_ProcessedDiskOffsets.Add(p_longOffset);
                }
            }
            catch (Exception err)
            {
                // Any exception from a reader ends up here. p_objFileFromRaw is then a new SysFile
                // holding whatever the reader set, and the result reached so far is returned.
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// This method constructs raw office files.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of MS office file.</param>
        /// <param name="p_longClusterSize">Cluster size.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_RawDataEndOffset">End offset of MS Office file.</param>
        /// <param name="p_objRawFile">Generates a file of [SysFile] type</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed</param>
        /// <returns>True if the file was generated properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConstructRawOOXMLFiles(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, ref int p_intFileTypeID, out long p_RawDataEndOffset, SysFile p_objRawFile, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // OOXML documents are zip archives. The carved bytes are written to a temporary zip
            // and extracted, and the [Content_Types] part is inspected to tell the exact document
            // type. The end offset comes from the trailer search. The ID is refined only when
            // extraction succeeds.
            p_RawDataEndOffset = -1;
            bool l_boolResult = false;

            try
            {
                l_boolResult = ValidateFileBounds(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out p_RawDataEndOffset, ref p_hashAllProcessedDiskOffsets);
                if (l_boolResult)
                {
                    l_boolResult = SaveOOXmlAsZip(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_RawDataEndOffset);
                    l_boolResult = ExtractOOXMLArchive();
                    if (l_boolResult)
                    {
                        string l_strTemporaryOOXMLDirectoryPath = GetExtractFolderPath();
                        // The return value is ignored. If the content types part is missing or
                        // unreadable, the ID keeps its generic value and the file is still carved.
                        ParseContentTypeXML(l_strTemporaryOOXMLDirectoryPath, ref p_intFileTypeID);

                        l_boolResult = ConvertRawDataClusterToDataRuns(p_objRawFile, p_longOffset, p_RawDataEndOffset, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                    // Runs whether or not extraction worked, so the next carve starts without a
                    // leftover archive or folder. The temporary paths are fixed, so only one OOXML
                    // carve can use them at a time.
                    EmptyTemporaryDirectory();
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }

        /// <summary>
        /// Saves OOXML or Open Office file as a zip file.
        /// </summary>
        /// <param name="p_objSysStorageReader">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of MS Office file.</param>
        /// <param name="p_longClusteSize">Cluster size for the device</param>
        /// <param name="p_longEndOffset">End offset of the MSOffice file.</param>
        /// <returns>True if file to byte stream to DiskSector conversion successful.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SaveOOXmlAsZip(IStorageReader p_objSysStorageReader, long p_longOffset, long p_longClusteSize, long p_longEndOffset)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                string l_strTemporaryOOXmlArchivePath = GetTemporaryArchivePath();
                // The read length is an int, so end minus start must fit in one. For example, a
                // span of 2 GiB or more does not.
                p_objSysStorageReader.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int) (p_longEndOffset - p_longOffset));
                // WriteAllBytes replaces any archive left by an earlier carve.
                File.WriteAllBytes(l_strTemporaryOOXmlArchivePath, l_byteDataBuffer);
                l_boolResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Parses [Content_Types.xml] to identify actual office file format.
        /// </summary>
        /// <param name="p_strXMLDirectory">Directory in which the OOXML archive contents are extracted.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <returns>True if parsing of [Content_Types.xml] succeeds and actual file type is retrieved.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ParseContentTypeXML(string p_strXMLDirectory, ref int p_intFileTypeID)
        {
            // Sets p_intFileTypeID from the part names in [Content_Types], then refines
            // spreadsheet and word-processing IDs from the content types. The ID is left unchanged
            // when nothing matches. Returns false only when the part is absent or loading fails.
            bool l_boolIsCompleted = false;
            try
            {
                string l_strExtractedOOXMLContentXMLPath = Path.Combine(p_strXMLDirectory, Common.OOXMLContentTypeName);
                if (File.Exists(l_strExtractedOOXMLContentXMLPath))
                {
                    // DTDs are skipped and no resolver is set, so loading carved XML never fetches
                    // external resources.
                    XmlReaderSettings l_xmlReaderSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
                    XDocument l_xdoc;
                    using (XmlReader l_xmlReader = XmlReader.Create(l_strExtractedOOXMLContentXMLPath, l_xmlReaderSettings))
                        l_xdoc = XDocument.Load(l_xmlReader);
                    XNamespace l_DefaultNameSpace = l_xdoc.Root.GetDefaultNamespace();
                    // The XName string form is {namespace}local, which lets Descendants match the
                    // namespaced Override elements.
                    string l_FileInfo = "{" + l_DefaultNameSpace.ToString() + "}" + Common.OOXMLOverrideAttributeName;
                    // Both queries are deferred. Each enumeration, and each Count() call below,
                    // walks the document again.
                    IEnumerable<string> l_PartNameAttributeValue = from DescendantNodes in l_xdoc.Root.Descendants(l_FileInfo)
                                                                   select (string) DescendantNodes.Attribute(Common.OOXMLPartNameAttribute);
                    IEnumerable<string> l_ContentTypeAttributeValue = from DescendantNodes in l_xdoc.Root.Descendants(l_FileInfo)
                                                                       select (string)DescendantNodes.Attribute(Common.OOXMLContentTypeAttribute);
                    // There is no break, so every Override element is checked and the last match
                    // decides. A package with both a workbook part and a document part ends up
                    // with whichever comes later.
                    foreach (var l_strResit in l_PartNameAttributeValue)
                    {
                        if (l_strResit != null)
                        {
                            if (l_strResit.Contains(Common.XLSXIdentifierInOOXML))
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLSX;
                            else if (l_strResit.Contains(Common.PPTXIdentifierInOOXML))
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.PPTX;
                            else if (l_strResit.Contains(Common.DOCXIdentifierInOOXML))
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.DOCX;
                            else if (l_PartNameAttributeValue.Count() == 1 && l_strResit.Contains(Common.XPSIdentifierInOOXML))
                            {
                                // Reached only when the package has exactly one Override element,
                                // since Count() counts all of them, including those without a
                                // PartName.
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XPS;
                            }
                        }
                    }
                    if (p_intFileTypeID == (int)FileTypeIDEnum.FileType.XLSX)
                    {
                        l_FileInfo = "{" + l_DefaultNameSpace.ToString() + "}" + Common.OOXMLDefaultExtensionAttributeName;
                        // This loop still runs over the Override content types, because its query
                        // was built before l_FileInfo changed above; the first match wins. An
                        // Override without a ContentType attribute yields null, and Contains on it
                        // throws. The catch then returns false with the ID as far as it got.
                        foreach (var f_strContentType in l_ContentTypeAttributeValue)
                        {
                            if (f_strContentType.Contains(Common.XLTXIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int) FileTypeIDEnum.FileType.XLTX;
                                break;
                            }
                            else if (f_strContentType.Contains(Common.XLTMIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int) FileTypeIDEnum.FileType.XLTM;
                                break;
                            }
                            else if (f_strContentType.Contains(Common.XLSMIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLSM;
                                break;
                            }
                        }

                        // Rebuilt with the new element name, so this pass sees the content types
                        // of the Default elements instead.
                        l_ContentTypeAttributeValue = from DescendantNodes in l_xdoc.Root.Descendants(l_FileInfo)
                                                      select (string)DescendantNodes.Attribute(Common.OOXMLContentTypeAttribute);
                        foreach (var l_strExtension in l_ContentTypeAttributeValue)
                        {
                            if (l_strExtension.Contains(Common.XLSBIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLSB;
                                break;
                            }
                        }
                    }
                    // Once the XLSX branch has run, the ID is no longer DOCX, so at most one of
                    // the two refinements applies. This loop always uses the Override content
                    // types.
                    if (p_intFileTypeID == (int)FileTypeIDEnum.FileType.DOCX)
                    {
                        foreach (var l_strExtension in l_ContentTypeAttributeValue)
                        {
                            if (l_strExtension.Contains(Common.DOCMIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int) FileTypeIDEnum.FileType.DOCM;
                                break;
                            }
                            else if (l_strExtension.Contains(Common.DOTXIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int) FileTypeIDEnum.FileType.DOTX;
                                break;
                            }
                            else if (l_strExtension.Contains(Common.DOTMIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int) FileTypeIDEnum.FileType.DOTM;
                                break;
                            }
                            else if (l_strExtension.Contains(Common.XLSBIdentifierInOOXML))
                            {
                                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLSB;
                                break;
                            }
                        }
                    }
                    l_boolIsCompleted = true;
                }
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex);
            }
            return l_boolIsCompleted;
        }

        /// <summary>
        /// Retrieves the path in which the OOXML archive needs to be created.
        /// </summary>
        /// <returns>Path in which Temp.zip is created.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetTemporaryArchivePath()
        {
            // Returns Temp/Temp.zip under the current directory and creates the Temp folder if it
            // is missing. Every caller, the cleanup included, recreates that folder as a side
            // effect. The working directory is read on each call, so changing it mid-scan moves
            // these paths.
            string l_strTemporaryOOXmlArchiveDirectory = Path.Combine(Environment.CurrentDirectory, "Temp");
            string l_strTemporaryOOXmlArchiveName = "Temp.zip";
            string l_strNewArchiveFile = Path.Combine(l_strTemporaryOOXmlArchiveDirectory, l_strTemporaryOOXmlArchiveName);
            if (!Directory.Exists(l_strTemporaryOOXmlArchiveDirectory))
            {
                Directory.CreateDirectory(l_strTemporaryOOXmlArchiveDirectory);
            }
            return (Path.Combine(l_strTemporaryOOXmlArchiveDirectory, l_strTemporaryOOXmlArchiveName));
        }
        /// <summary>
        /// Retrieves the path in which the OOXML archive needs to be extracted.
        /// </summary>
        /// <returns>Path to the folder in which contents of OOXML archives are extracted.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string GetExtractFolderPath()
        {
            // Extraction goes to a Temp folder nested inside the archive's Temp folder, so
            // deleting the outer folder removes both.
            string l_strTemporaryOOXmlExtractDictory = Path.Combine(Environment.CurrentDirectory, "Temp");
            string l_strTemporaryOOXMlExtractFolder = "Temp";
            string l_strExtractLocationPath = Path.Combine(l_strTemporaryOOXmlExtractDictory, l_strTemporaryOOXMlExtractFolder);
            return (Path.Combine(l_strTemporaryOOXmlExtractDictory, l_strTemporaryOOXMlExtractFolder));
        }
        /// <summary>
        /// Deletes the temporary directory in which the OOXML archive and extracted contents are created.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void EmptyTemporaryDirectory()
        {
            // Deletes the whole Temp folder under the current directory recursively, including
            // anything else placed there. GetTemporaryArchivePath has just recreated the folder if
            // it was missing.
            string l_strTemporaryOOXMLArchivePath = GetTemporaryArchivePath();
            string l_strTemporaryDirectory = Path.GetDirectoryName(l_strTemporaryOOXMLArchivePath);
            try
            {
                if (File.Exists(l_strTemporaryOOXMLArchivePath))
                    File.Delete(l_strTemporaryOOXMLArchivePath);
                if(Directory.Exists(l_strTemporaryDirectory))
                    Directory.Delete(l_strTemporaryDirectory, true);
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
        }
        /// <summary>
        /// Extracts files of the OOXML archive.
        /// </summary>
        /// <returns>True if files are extracted properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ExtractOOXMLArchive()
        {
            bool l_boolResult = false;
            try
            {
                string l_strTemporaryOOXMLArchivePath = GetTemporaryArchivePath();
                string l_strTemporaryOOXMLExtractDirectory = GetExtractFolderPath();
                // ExtractToDirectory throws IOException when a file it would write already exists,
                // so output from an earlier carve is removed first.
                if (Directory.Exists(l_strTemporaryOOXMLExtractDirectory))
                {
                    Directory.Delete(l_strTemporaryOOXMLExtractDirectory, true);
                }
                // A carved span that is not a valid zip throws here. The error is logged and the
                // result is false.
                ZipFile.ExtractToDirectory(l_strTemporaryOOXMLArchivePath, l_strTemporaryOOXMLExtractDirectory);
                l_boolResult = true;
            }
            catch (Exception ex)
            {
                ErrorLogger.Error(ex.Message);
            }
            return l_boolResult;
        }

        /// <summary>
        /// Reads MP3 file given the starting location.
        /// </summary>
        /// <param name="p_sysStorageInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Location from where the MP3 [id3v2] file starts.</param>
        /// <param name="p_longClusterSize">Cluster size for volume in consideration.</param>
        /// <param name="p_intFileTypeID">File type ID linked with MP3 in our FileTypeIDEnum</param>
        /// <param name="p_RawDataEndOffset">End offset for the file.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that are already processed.</param>
        /// <returns>True if the MP3 file end for the input starting offset is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMP3File(IStorageReader p_sysStorageInstance, long p_longOffset, long p_longClusterSize, int p_intFileTypeID, out long p_RawDataEndOffset, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // Walks MP3 frames from the start cluster and reads a further cluster whenever a frame
            // crosses a cluster end. On return p_RawDataEndOffset is the byte count from
            // p_longOffset to the end of the last frame, or -1 if no frame was found.
            p_RawDataEndOffset = -1;
            bool l_boolIsMoreClusterReadingNeeded = true;
            byte[] l_byteDataBuffer = null;
            bool l_boolReadNextCluster = false;
            int l_intSignatureOffset = 0;
            int l_intOffsetInNextFrame = 0;
            // The first cluster is read before the loop so that a leading tag header can be
            // skipped. Because l_boolReadNextCluster starts false, the loop then parses this same
            // buffer first.
            l_boolIsMoreClusterReadingNeeded = p_sysStorageInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
            if (l_boolIsMoreClusterReadingNeeded)
            {
                // When the three-byte marker is present, frames begin after a header whose length
                // is stored in bytes 6 to 9 at seven bits per byte, plus the 10 header bytes.
                // Bytes 00 00 02 01 give (2 << 7) | 1 = 257, so the first frame is searched at
                // 267.
                if (l_byteDataBuffer[0] == 73 && l_byteDataBuffer[1] == 68 && l_byteDataBuffer[2] == 51)
                    l_intSignatureOffset = 10 + ((l_byteDataBuffer[6] << 21) | (l_byteDataBuffer[7] << 14) | (l_byteDataBuffer[8] << 7) | l_byteDataBuffer[9]);
            }

            while (l_boolIsMoreClusterReadingNeeded)
            {
                // Breaking here returns true, unlike the normal end, which returns false.
                if (m_boolIsStopScan)
                {
                    break;
                }
                if (l_boolReadNextCluster)
                {
                    p_longOffset += p_longClusterSize;
                    l_boolIsMoreClusterReadingNeeded = p_sysStorageInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                    // Created on first use because the caller may pass null. The ref parameter
                    // hands the new set back.
                    if (p_hashAllProcessedDiskOffsets == null)
                        p_hashAllProcessedDiskOffsets = new HashSet<long>();
                    // Each continuation cluster is recorded in the caller's set. The start cluster
                    // is not.
                    if (!p_hashAllProcessedDiskOffsets.Contains(p_longOffset))
                        p_hashAllProcessedDiskOffsets.Add(p_longOffset);
                }
                if (l_boolIsMoreClusterReadingNeeded)
                {
                    // Reading continues while frames follow one another. The first offset without
                    // a frame header ends the walk.
                    l_boolIsMoreClusterReadingNeeded = ReadMP3Frames(ref l_byteDataBuffer, out l_boolReadNextCluster, ref l_intSignatureOffset, ref l_intOffsetInNextFrame, ref p_RawDataEndOffset);
                }
            }
            return l_boolIsMoreClusterReadingNeeded;
        }
        /// <summary>
        /// Parses individul frames of a MP3 file.
        /// </summary>
        /// <param name="p_byteDataBuffer">The byte array on which the parsing is to be carried upon.</param>
        /// <param name="p_boolReadNextCluster">OUT PARAMETER --> Contains bool value indicating if the new cluster and needs to be according to the offset calculated in the current frame.</param>
        /// <param name="p_intSignatureOffset">The new offset to start frame retieval from in the current cluster.</param>
        /// <param name="p_intOffsetInNextFrame">In case the current cluster ends in between a frame, it gives the offset from where the next frame can be found.</param>
        /// <param name="p_longRawDataEndOffset">End offset of the MP3 file as calculated by the function.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMP3Frames(ref byte[] p_byteDataBuffer, out bool p_boolReadNextCluster, ref int p_intSignatureOffset, ref int p_intOffsetInNextFrame, ref long p_longRawDataEndOffset)
        {
            // Parses one frame header at p_intSignatureOffset in the current cluster buffer and
            // advances the offsets to the next frame. Returns false when no frame header is found
            // there, which ends the walk.
            bool l_boolResult = false;
            p_boolReadNextCluster = false;
            try
            {
                l_boolResult = FileTypeSignatures.IsMP3SignatureFound(ref p_byteDataBuffer, p_intSignatureOffset);
                if (l_boolResult)
                {
                    int l_intFrameSize = 0;

                    // The header is read from the signature byte and the two bytes after it, so
                    // all three must lie inside the buffer.
                    if (p_intSignatureOffset >= p_byteDataBuffer.Length - 2)
                        return false;
                    // In the byte after the signature, bit 3 and the two-bit value in bits 1 and 2
                    // select the bitrate column. The next byte holds the bitrate index in its high
                    // four bits, the frequency index in bits 2 and 3, and padding in bit 1.
                    byte l_ThirdAndFourthBits = (byte)((p_byteDataBuffer[p_intSignatureOffset + 1] & 15));
                    byte l_FifthBit = (byte)((p_byteDataBuffer[p_intSignatureOffset + 1] & 8) >> 3);
                    byte l_MPEGVersionIndex = (byte)((l_ThirdAndFourthBits & 6) >> 1);
                    byte l_bitrateIndex = (byte)((p_byteDataBuffer[p_intSignatureOffset + 2] & 240) >> 4);
                    byte l_SamplingRateFrequencyIndex = (byte)((p_byteDataBuffer[p_intSignatureOffset + 2] & 12) >> 2);
                    byte l_PaddingBit = (byte)((p_byteDataBuffer[p_intSignatureOffset + 2] & 2) >> 1);

                    int l_ColumnIndexForBitrates = MP3Encoding.ObtainColumnIndexForBitrates(l_FifthBit, l_MPEGVersionIndex);
                    int l_BitRate = MP3Encoding.BitrateEncoding[l_bitrateIndex, l_ColumnIndexForBitrates];
                    int l_SamplingRateFrequency = MP3Encoding.FrequencyEncoding[l_SamplingRateFrequencyIndex, l_FifthBit];

                    if (l_PaddingBit == 0)
                    {
                        // Frame length is 144 × bitrate in bit/s ÷ frequency, truncated, plus one
                        // byte when padded. A table entry of 128 at 44100 gives 144 × 128000 /
                        // 44100 = 417, or 418 with padding.
                        l_intFrameSize = ((((144 * (l_BitRate * 1000))) / (l_SamplingRateFrequency)));
                    }
                    else
                    {
                        l_intFrameSize = ((((144 * (l_BitRate * 1000))) / (l_SamplingRateFrequency)) + l_PaddingBit);
                    }
                    // On the first frame the end value starts at that frame's position in the
                    // first buffer. After frame lengths are added it is the byte count from the
                    // carve start, including any leading tag header.
                    if (p_longRawDataEndOffset == -1)
                        p_longRawDataEndOffset = p_intSignatureOffset;
                    // A frame that runs past this buffer continues in the next cluster, and the
                    // next search offset is the part of it not yet read. With a 4096-byte buffer
                    // and a 418-byte frame at 4000, 96 bytes are here, so the next frame is
                    // searched at 322 in the next cluster.
                    if (p_intSignatureOffset + l_intFrameSize >= p_byteDataBuffer.Length)
                    {
                        p_intOffsetInNextFrame = l_intFrameSize - ((p_byteDataBuffer.Length) - p_intSignatureOffset);
                        p_intSignatureOffset = p_intOffsetInNextFrame;
                        p_boolReadNextCluster = true;
                    }
                    else
                    {
                        p_boolReadNextCluster = false;
                        p_intOffsetInNextFrame = 0;
                        p_intSignatureOffset += l_intFrameSize;
                    }
                    p_longRawDataEndOffset += l_intFrameSize;
                    l_boolResult = true;
                }
                else
                    l_boolResult = false;
            }
            catch (Exception err)
            {
                // An index outside a table or the buffer, or a zero frequency, throws. That ends
                // the walk the same way a missing header does.
                ErrorLogger.Error(err);
                l_boolResult = false;
                p_boolReadNextCluster = false;
                return l_boolResult;
            }
            return l_boolResult;
        }
        /// <summary>
        /// Reads RIFF based file -- WAV and AVI.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster Size</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRIFFBasedFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                // Only the first cluster is read, because every size below comes from the file's
                // header. The typed overload then takes that size as a length from p_longOffset.
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadRIFFBasedFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Fetches size of RIFF based file.
        /// </summary>
        /// <param name="f_byteDataBuffer">The data from which file size is to be retrieved.</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM --> file size from retrieved data</param>
        /// <returns>True if file size is retrieved properly from the data, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRIFFBasedFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            // As in every size reader here, a buffer too short for the field makes the read throw,
            // which is logged and gives false.
            try
            {
                int l_byteIteratorOffset = 0;
                l_byteIteratorOffset += 4;
                // The stored value excludes the first 8 bytes, the four-byte id and the size field
                // itself, hence the + 8: a stored 36 gives 44 bytes.
                f_longFileSizeInBytes = BitConverter.ToInt32(f_byteDataBuffer, l_byteIteratorOffset);
                f_longFileSizeInBytes += 8;
                l_boolResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a BMP file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadBMPFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadBMPFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Fetches file size for BMP files.
        /// </summary>
        /// <param name="f_byteDataBuffer">The data buffer from which BMP file size is to be determined</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -- > The file size as determined by the function.</param>
        /// <returns>True if file size is retrieved properly from the data, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadBMPFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            // 20971520 is 20 × 1024 × 1024. Sizes outside 0 to that limit are rejected, which also
            // screens out data that only looks like a header.
            long l_maxLimitForBMP = 20971520; //BMP files can be hardly greater than 20MB in size
            try
            {
                int l_byteIteratorOffset = 0;
                l_byteIteratorOffset += 2;
                f_longFileSizeInBytes = BitConverter.ToInt32(f_byteDataBuffer, l_byteIteratorOffset);
                if (f_longFileSizeInBytes < 0 || f_longFileSizeInBytes > l_maxLimitForBMP)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of PST file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadPSTFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadPSTFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads PST file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for PST file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -- >  File size for the PST file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadPSTFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_intOffset = 0;
                l_intOffset += 184;
                // Signed 32-bit read at offset 184. Negative values are rejected, so no size of
                // 2^31 or more is accepted.
                f_longFileSizeInBytes = BitConverter.ToInt32(f_byteDataBuffer, l_intOffset);

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }

        /// <summary>
        /// Read start and size of a file of MRW file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMRWFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadMRWFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads MRW file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for MRW file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM --> File size for the MRW file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMRWFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            long l_APP1Size = 0;         //Size of the first image block
            long l_JpegImageWidth = 0;   // Width of the JPEG image
            long l_JpegImageHeight = 0;  //Height of the JPEG image
            long l_BitsPerPixel = 0;     //Bits per pixel of the image
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 4;
                // All fields read here are big-endian, at offsets 4, 24, 26 and 32.
                l_APP1Size = (long)(Utilities.BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset));
                l_IteratorOffset += 20;
                l_JpegImageWidth = (long)(Utilities.BigEndianConverter.ToUInt16(f_byteDataBuffer, l_IteratorOffset));
                l_IteratorOffset += 2;
                l_JpegImageHeight = (long)(Utilities.BigEndianConverter.ToUInt16(f_byteDataBuffer, l_IteratorOffset));
                l_IteratorOffset += 6;
                l_BitsPerPixel = (long)(Utilities.ByteReader.ReadByte(f_byteDataBuffer, l_IteratorOffset));
                // Size is 8 + the first block + width × height × bits per pixel ÷ 8. A block of
                // 1000 with 640 × 480 at 12 bits gives 8 + 1000 + 460800 = 461808.
                f_longFileSizeInBytes = 8 + l_APP1Size + (((l_JpegImageWidth * l_JpegImageHeight) * l_BitsPerPixel) / 8);
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of ANI file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadANIFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadANIFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads ANI file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for ANI file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the ANI file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadANIFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 4;
                // The + 8 is added in uint before widening, so a stored 4294967292 wraps to 4. A
                // stored 100 gives 108.
                f_longFileSizeInBytes += (long)(BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + 8);
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of AU file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadAUFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadAUFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads AU file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for AU file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the AU file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadAUFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 4;
                // Size is the sum of the big-endian words at offsets 4 and 8: 24 and 88200 give
                // 88224.
                f_longFileSizeInBytes += (long)(BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset));
                l_IteratorOffset += 4;
                f_longFileSizeInBytes += (long)(BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset));
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of SWF file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadSWFFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadSWFFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads SWF file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for SWF file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the SWF file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadSWFFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 4;
                // The little-endian word at offset 4 is taken as the whole size, with nothing
                // added.
                f_longFileSizeInBytes = BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset);

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of AIFF file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadAIFFFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                long l_longSizeOfFile = 0;
                l_boolResult = ReadAIFFFileSize(ref l_byteDataBuffer, out l_longSizeOfFile);
                if (l_boolResult)
                {
                    l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_longSizeOfFile, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Reads AIFF file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for AIFF file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the AIFF file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadAIFFFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 4;
                // Big-endian word at 4 plus 8, added in uint before widening: 1000 gives 1008.
                f_longFileSizeInBytes += (long)(Utilities.BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + 8);
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of CDR file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadCDRFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadCDRFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads CDR file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for CDR file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the CDR file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadCDRFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 4;
                // Little-endian word at 4 plus 8, added in uint before widening: 1000 gives 1008.
                f_longFileSizeInBytes += (long)(BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + 8);
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of VQF file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadVQFFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadVQFFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads VQF file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for VQF file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the VQF file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadVQFFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                // The first four-byte tag found anywhere in the cluster is used. If none is found
                // this offset stays 0, and both words below are read from the start of the buffer.
                int l_IteratorOffset = 0;
                //TWIN VQF Tag Search
                for (int i = 0; i < f_byteDataBuffer.Length - 4; i++)
                {
                    if (f_byteDataBuffer[i] == 68 && f_byteDataBuffer[i + 1] == 83 && f_byteDataBuffer[i + 2] == 73 && f_byteDataBuffer[i + 3] == 90)
                    {
                        l_IteratorOffset = i + 4;
                        break;
                    }
                }
                // Size is the word after the tag, plus the next word, plus that second word's
                // offset, plus 4. A tag at 12 with words 100 and 5000 gives 100 + 5000 + 20 + 4 =
                // 5124.
                f_longFileSizeInBytes += (long)(BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset));
                l_IteratorOffset += 4;
                f_longFileSizeInBytes += (long)(BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + l_IteratorOffset + 4);
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of ISO file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadISOFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadISOFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads ISO file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for ISO file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the ISO file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadISOFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 80;
                f_longFileSizeInBytes += (long)(BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset));
                // The word at 80 is multiplied by 2048 and 32768 is subtracted: 1000 gives
                // 2,015,232. A word of 16 gives 0, which passes. A word of 15 or less goes
                // negative and is rejected.
                f_longFileSizeInBytes = (f_longFileSizeInBytes * 2048) - 32768;
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of RA file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRAFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadRAFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads RA file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for RA file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the RA file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRAFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                // Only buffers with these two bytes at 16 and 17 are sized. Anything else returns
                // false with a size of 0.
                if (f_byteDataBuffer[16] == 234 && f_byteDataBuffer[17] == 96)
                {
                    l_IteratorOffset = 18;
                    // Starts at the big-endian word at 18 plus 26. It then grows by one for every
                    // byte from offset 22 up to a three-byte marker, plus one more. A word of 100
                    // with the marker at 32 gives 126 + 10 + 1 = 137. Without the marker in the
                    // buffer, the scan runs off the end, throws and gives false.
                    f_longFileSizeInBytes = (long)(BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + 4 + l_IteratorOffset + 4);
                    l_IteratorOffset += 4;

                    while (!(f_byteDataBuffer[l_IteratorOffset] == 108 && f_byteDataBuffer[l_IteratorOffset + 1] == 112 && f_byteDataBuffer[l_IteratorOffset + 2] == 99))
                    {
                        f_longFileSizeInBytes += 1;
                        l_IteratorOffset += 1;
                    }

                    f_longFileSizeInBytes += 1;

                    if (f_longFileSizeInBytes < 0)
                        return l_boolResult;
                    l_boolResult = true;
                }

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of 7Z file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool Read7ZFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long Filelength = 0;
                    l_boolResult = Read7ZFileSizze(ref l_byteDataBuffer, out Filelength);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, Filelength, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads 7Z file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for 7Z file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the 7Z file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool Read7ZFileSizze(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 12;

                // The little-endian word at 12 plus 86: 1000 gives 1086. uint plus int is computed
                // in long, so the sum does not wrap.
                f_longFileSizeInBytes = BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + 16 + 70;

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of RPM file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRPMFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadRPMFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads RPM file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for RPM file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the RPM file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRPMFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 0;
                l_IteratorOffset += 332;

                // Big-endian word at 332 plus 4504: 10000 gives 14504.
                f_longFileSizeInBytes = BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) + 4504;

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of SQLite file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadSQLITEFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadSQLITEFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads SQLite file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for SQLite file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the SQLite file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadSQLITEFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 16;
                // Product of the big-endian 16-bit value at 16 and the 32-bit value at 28: 4096
                // and 250 give 1,024,000.
                f_longFileSizeInBytes = BigEndianConverter.ToUInt16(f_byteDataBuffer, l_IteratorOffset) * BigEndianConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset + 12);

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of NSF file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadNSFFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadNSFFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads NSF file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for NSF file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the NSF file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadNSFFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                int l_IteratorOffset = 89;
                // Little-endian word at 89 times 65536. uint times int is computed in long, so the
                // product does not wrap: 20 gives 1,310,720.
                f_longFileSizeInBytes = BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset) * 65536;

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of MKV file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMKVFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    // The cluster size is passed on because the MKV size is rounded to whole
                    // clusters.
                    l_boolResult = ReadMKVFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes, p_longClusterSize);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Reads MKV file size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for MKV file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the MKV file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadMKVFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes, long p_longClusterSize)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            try
            {
                // Looks in the first 200 bytes for a two-byte id followed by a 4-byte or 3-byte
                // big-endian size, and the first id found wins. The reads can reach offset 204.
                for (int i = 0; i < 200; i++)
                {
                    if (f_byteDataBuffer[i] == 172 && f_byteDataBuffer[i + 1] == 132)
                    {
                        f_longFileSizeInBytes = BigEndianConverter.ToUInt32(f_byteDataBuffer, i + 2);
                        break;
                    }
                    if (f_byteDataBuffer[i] == 172 && f_byteDataBuffer[i + 1] == 131)
                    {
                        f_longFileSizeInBytes = BigEndianReader.ReadUInt24(f_byteDataBuffer, i + 2);
                        break;
                    }
                }

                // Rounded up to whole clusters with one cluster always added. With 4096-byte
                // clusters, 10000 and 8192 both become 12288, and a size that was never found (0)
                // becomes 4096.
                f_longFileSizeInBytes = f_longFileSizeInBytes / p_longClusterSize;
                f_longFileSizeInBytes = (f_longFileSizeInBytes + 1) * p_longClusterSize;

                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;

            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Constructs raw office files.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance</param>
        /// <param name="p_longOffset">Start offset of office file.</param>
        /// <param name="p_longClusterSize">Cluster size of the volume.</param>
        /// <param name="f_longRawDataEnd">OUT PARAM --> End offset of the office file as calculated by the function.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_objFileFromRaw">Generate a file of [SysFile] type.</param>
        /// <param name="p_hashAllProcessedDiskOffsets"> List of cluster offsets that have already been processed.</param>
        /// <returns>True if the office file is recovered completely, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConstructRawOfficeFiles(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, out long f_longRawDataEnd, ref int p_intFileTypeID, SysFile p_objFileFromRaw, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // Sizes a legacy office file by trailer search and picks DOC, PPT or XLS from the
            // application name in its summary properties. The first search uses the generic ID.
            // When the name gives XLS, or no known application, the search is repeated with the
            // resulting ID.
            bool l_boolResult = false;
            string l_strAuthor = string.Empty;
            string l_strOfficeApp = string.Empty;

            f_longRawDataEnd = -1;
            // Its result and end offset are overwritten on the next line; only the author and
            // application strings are used.
            l_boolResult = ReadRawOffice97_2003Files(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, out f_longRawDataEnd, out l_strAuthor, out l_strOfficeApp);
            l_boolResult = ValidateFileBounds(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out f_longRawDataEnd, ref p_hashAllProcessedDiskOffsets);
            if (l_boolResult)
                l_boolResult = ConvertRawDataClusterToDataRuns(p_objFileFromRaw, p_longOffset, f_longRawDataEnd, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
            // Checked in this order, so a string naming two applications takes the first.
            if (l_strOfficeApp.Contains("Word"))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.DOC;
            else if (l_strOfficeApp.Contains("PowerPoint"))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.PPT;
            else if (l_strOfficeApp.Contains("Excel"))
                p_intFileTypeID = (int)FileTypeIDEnum.FileType.XLS;
            // DOC and PPT keep the bounds from the first search.
            if (p_intFileTypeID == (int)FileTypeIDEnum.FileType.XLS || p_intFileTypeID == (int)FileTypeIDEnum.FileType.MSOFFICE)
            {
                l_boolResult = ValidateFileBounds(p_sysStorageReaderInstance, p_longOffset, p_longClusterSize, p_intFileTypeID, out f_longRawDataEnd, ref p_hashAllProcessedDiskOffsets);
                if (l_boolResult)
                    l_boolResult = ConvertRawDataClusterToDataRuns(p_objFileFromRaw, p_longOffset, f_longRawDataEnd, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
            }
            string l_strFileType = ((FileTypeIDEnum.FileType)p_intFileTypeID).ToString();
            // The name is author, counter and extension. GenerateFileFromRawData renames the file
            // when carving succeeds, so this name remains only when it fails.
            p_objFileFromRaw.Name = l_strAuthor + (S_intRawFilesIterator++).ToString() + "." + l_strFileType.ToLower();
            return l_boolResult;
        }

        /// <summary>
        /// Read start and size of a file of Ms office 97-2003 Document.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_intOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_longRawDataEndOffset">End offset for file.</param>
        /// <param name="p_strFileAuthor">Author who created the document.</param>
        /// <param name="p_strOfficeApp">Name of the application OFFICE FILE belongs to.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadRawOffice97_2003Files(IStorageReader p_sysStorageReaderInstance, long p_intOffset, long p_longClusterSize, out long p_longRawDataEndOffset, out string p_strFileAuthor, out string p_strOfficeApp)
        {
            // Follows the compound file header to the directory, finds the SummaryInformation
            // entry and reads the author and application name. Returns true once the first cluster
            // is read, whether or not the properties were found. The end offset stays 0.
            p_longRawDataEndOffset = 0;
            p_strFileAuthor = string.Empty;
            p_strOfficeApp = string.Empty;
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            int l_intOffset = 0;
            long l_longPropertyStreamLength = 0;
            int l_intPropertyStreamOffset = 0;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_intOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    l_intOffset = 48;  //Moving to Directory FAT Start offset. 
                    int l_intDirectorySectorLocationOffset = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);  // Sid value of the CFDE FAT entry.
                    // Sectors are 512 bytes and the 512-byte header comes first, so sector n
                    // starts (n + 1) × 512 bytes after the file start; sector 3 starts at 2048.
                    // The product is int arithmetic, so a sector number above 4,194,302 wraps
                    // before widening.
                    long l_intDirectorySectorLocation = (l_intDirectorySectorLocationOffset + 1) * 512;   //Sector location for the Directory Information.
                    l_intDirectorySectorLocation += p_intOffset;

                    ParseCompoundFileDirectoryEntry(p_sysStorageReaderInstance, l_intDirectorySectorLocation, (int)p_longClusterSize, out l_intPropertyStreamOffset, out l_longPropertyStreamLength);
                    // The same sector arithmetic, applied to the property stream's start sector.
                    long l_intPropertySetLocation = (l_intPropertyStreamOffset + 1) * 512;
                    l_intPropertySetLocation += p_intOffset;
                    // A length of 0 means the entry was not found in the scanned cluster.
                    if (l_longPropertyStreamLength != 0)
                        ParsePropertySetStream(p_sysStorageReaderInstance, l_intPropertySetLocation, l_longPropertyStreamLength, out p_strFileAuthor, out p_strOfficeApp);

                    l_boolResult = true;
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }

        /// <summary>
        /// Parses CFDE ie. Compound File Directory Entry to find out start of property stream in document.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="Offset">Location of the CFDE [Compound File Directory Entry].</param>
        /// <param name="p_longClusterSize">Cluster size for the volume.</param>
        /// <param name="p_PropertyStreamOffset">Offset for [docSummaryInformation] PropertyStream within the OUT PARAM.</param>
        /// <param name="p_PropertyStreamLenght">Offset for [SummaryInformation] PropertyStream within the OUT PARAM.</param>
        /// <returns>True if CFDE entry is located properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ParseCompoundFileDirectoryEntry(IStorageReader p_sysStorageReaderInstance, long Offset, int p_longClusterSize, out int p_PropertyStreamOffset, out long p_PropertyStreamLenght)
        {
            // Scans 128-byte directory entries within one cluster for the SummaryInformation
            // stream and returns its start sector and size. Returns the read result, not whether
            // the entry was found. Both outputs stay 0 when it is absent.
            p_PropertyStreamLenght = 0;
            p_PropertyStreamOffset = 0;
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            int l_intOffset = 0;
            string l_strSearchFile = "SummaryInformation";
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(Offset, out l_byteDataBuffer, p_longClusterSize);
                // Only whole entries are examined: with 4096-byte clusters that is 32 entries. The
                // directory is not followed beyond this cluster.
                while (!(l_intOffset + 128 > p_longClusterSize))
                {
                    if (m_boolIsStopScan)
                    {
                        break;
                    }
                    if (!(l_byteDataBuffer[l_intOffset] == 0x05 && l_byteDataBuffer[l_intOffset + 1] == 0x00))
                    {
                        l_intOffset += 128;
                    }
                    else
                    {
                        // Names are stored two bytes per character. Reading from offset 2 as ASCII
                        // skips the first character, which is tested above, and removing the zero
                        // bytes turns a plain-ASCII name into a comparable string. 38 bytes covers
                        // the 18 characters of the name searched for.
                        string s = System.Text.Encoding.ASCII.GetString(l_byteDataBuffer, l_intOffset + 2, 38).Replace("\0", "").Trim();
                        if (s.Equals(l_strSearchFile))
                        {
                            // The start sector is the Int32 at entry + 116, and the size is the
                            // Int64 at entry + 120.
                            l_intOffset += 116;
                            p_PropertyStreamOffset = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                            l_intOffset += 4;
                            p_PropertyStreamLenght = BitConverter.ToInt64(l_byteDataBuffer, l_intOffset);
                            break;
                        }
                        else
                            l_intOffset += 128;

                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Parses Property Stream data for information of document's author and application being used to create the document.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longPropertySetOffset">Offset to the property set extracted from the CFDE.</param>
        /// <param name="p_longPropertyStreamLength">Length of the Property Stream.</param>
        /// <param name="p_strAuthor">OUT PARAM -->  Author.</param>
        /// <param name="p_strOfficeApp">OUT PARAM -->  Application in which the file was created</param>
        /// <returns>True if author and App was found, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ParsePropertySetStream(IStorageReader p_sysStorageReaderInstance, long p_longPropertySetOffset, long p_longPropertyStreamLength, out string p_strAuthor, out string p_strOfficeApp)
        {
            // Reads the property stream as one buffer and walks its 8-byte id/offset pairs for the
            // author (id 4) and the application name (id 0x12). It stops as soon as the
            // application name is read, so an author pair after it is not reached.
            p_strAuthor = string.Empty;
            p_strOfficeApp = string.Empty;
            bool l_booResult = false;
            byte[] l_byteDataBuffer = null;
            int l_intOffset = 0;
            try
            {
                // The length is cast to int, and the stream is read in one piece.
                l_booResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longPropertySetOffset, out l_byteDataBuffer, (int)p_longPropertyStreamLength);
                l_intOffset += 44;
                // The Int32 at 44 is the section's offset within the stream. Pairs start 8 bytes
                // into the section, past two 4-byte fields.
                int l_intPropertActualOffset = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                l_intOffset = l_intPropertActualOffset;
                l_intOffset += 8;

                while (l_intOffset < p_longPropertyStreamLength)
                {
                    if (m_boolIsStopScan)
                    {
                        break;
                    }
                    int l_intPropertOffsetValue = 0;
                    if (l_byteDataBuffer[l_intOffset] == 0x12 && l_byteDataBuffer[l_intOffset + 1] == 0x00 && l_byteDataBuffer[l_intOffset + 2] == 0x00 && l_byteDataBuffer[l_intOffset + 3] == 0x00)
                    {
                        l_intOffset += 4;
                        l_intPropertOffsetValue = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                        // Value offsets in the pairs are relative to the section start, which is
                        // why that start is passed along.
                        ReadPropertyValue(ref l_byteDataBuffer, l_intPropertActualOffset, l_intPropertOffsetValue, out p_strOfficeApp);
                        l_intOffset += 4;
                        break;
                    }
                    else if (l_byteDataBuffer[l_intOffset] == 0x04 && l_byteDataBuffer[l_intOffset + 1] == 0x00 && l_byteDataBuffer[l_intOffset + 2] == 0x00 && l_byteDataBuffer[l_intOffset + 3] == 0x00)
                    {
                        l_intOffset += 4;
                        l_intPropertOffsetValue = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                        ReadPropertyValue(ref l_byteDataBuffer, l_intPropertActualOffset, l_intPropertOffsetValue, out p_strAuthor);
                        l_intOffset += 4;
                    }
                    l_intOffset += 8;

                }
                l_booResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_booResult;
        }
        /// <summary>
        /// Fetches input property value from the passed bytes.
        /// </summary>
        /// <param name="f_byteDataBuffer">Byte data array on which the function is executed upon.</param>
        /// <param name="f_intOffset">Offset.</param>
        /// <param name="f_intPropertyOffset">Property Offset.</param>
        /// <param name="Value">OUT PARAMETER</param>
        /// <returns>True if the value is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool ReadPropertyValue(ref byte[] f_byteDataBuffer, int f_intOffset, int f_intPropertyOffset, out string Value)
        {
            // Reads a value only when its 4-byte type is 0x1E. An Int32 byte count follows, then
            // that many ASCII bytes; zero bytes are removed and whitespace trimmed. Other types
            // leave Value empty.
            Value = string.Empty;
            bool l_boolResult = false;
            int l_intOffset = f_intOffset + f_intPropertyOffset;
            try
            {
                if (f_byteDataBuffer[l_intOffset] == 0x1E && f_byteDataBuffer[l_intOffset + 1] == 0x00 && f_byteDataBuffer[l_intOffset + 2] == 0x00 && f_byteDataBuffer[l_intOffset + 3] == 0x00)
                {
                    l_intOffset += 4;
                    int l_intPropertyCharecherLength = BitConverter.ToInt32(f_byteDataBuffer, l_intOffset);
                    l_intOffset += 4;
                    Value = System.Text.Encoding.ASCII.GetString(f_byteDataBuffer, l_intOffset, l_intPropertyCharecherLength).Replace("\0", "").Trim();

                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of TIFF file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadTIFFBFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // Sizes a big-endian TIFF from its first directory when that is not at offset 8. When
            // it is at 8, the size is the last strip offset plus its byte count.
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    int Length = 4;
                    long l_TagCount = 0;
                    long l_StripOffset = 0;
                    long l_StripByteOffset = 0;
                    long value = 0;
                    long tagid = 0;
                    long NextIFDoffset = 0;
                    long IFDGallaryOffset = 0;
                    // The first directory offset is the big-endian word at byte 4.
                    long Offset = BigEndianConverter.ToUInt32(l_byteDataBuffer, Length);
                    long Slack = 0;
                    if (Offset != 8)
                    {
                        // The directory offset is aligned down to a cluster boundary, and two
                        // clusters are read from there. A directory starting near the end of one
                        // cluster is then still whole in the buffer. Slack is its position in that
                        // buffer.
                        Slack = Offset % p_longClusterSize;
                        Offset = Offset / p_longClusterSize;
                        Offset = Offset * p_longClusterSize;

                        NextIFDoffset = p_longOffset + Offset;
                        l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize * 2);

                        int l_OffsetBasedOnNextOffset = BigEndianConverter.ToUInt16(l_byteDataBuffer, (int)Slack);
                        // The size runs to the end of the directory: 12 bytes per entry, 2 for the
                        // count and 4 for the next-offset field. It is then rounded up with one
                        // cluster always added. Offset 10000 with 4096-byte clusters and 20
                        // entries gives 8192 + 4 + 1808 + 2 + 240 = 10246, which becomes 12288.
                        l_FileSizeInBytes = Offset + 4 + Slack + (2 + (12 * BigEndianConverter.ToUInt16(l_byteDataBuffer, (int)Slack)));

                        l_FileSizeInBytes = l_FileSizeInBytes / p_longClusterSize;
                        l_FileSizeInBytes = l_FileSizeInBytes + 1;
                        l_FileSizeInBytes = l_FileSizeInBytes * p_longClusterSize;

                        NextIFDoffset = p_longOffset + l_FileSizeInBytes;
                        l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize);
                        if (l_boolResult)
                        {
                            // Both branches break, so only the first eight bytes of the following
                            // cluster are tested. All zero keeps the size; anything else adds one
                            // more cluster, so 12288 becomes 16384.
                            for (int i = 0; i < (p_longClusterSize / 4); i++)
                            {
                                if (l_byteDataBuffer[i] == 0x00 && l_byteDataBuffer[i + 1] == 0x00 && l_byteDataBuffer[i + 2] == 0x00 && l_byteDataBuffer[i + 3] == 0x00 && l_byteDataBuffer[i + 4] == 0x00 && l_byteDataBuffer[i + 5] == 0x00 && l_byteDataBuffer[i + 6] == 0x00 && l_byteDataBuffer[i + 7] == 0x00)
                                {
                                    l_FileSizeInBytes = l_FileSizeInBytes;
                                    break;
                                }
                                else
                                {
                                    l_FileSizeInBytes = l_FileSizeInBytes / p_longClusterSize;
                                    l_FileSizeInBytes = l_FileSizeInBytes + 1;
                                    l_FileSizeInBytes = l_FileSizeInBytes * p_longClusterSize;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Searches the start of the header for a 0x014A entry with field type 4.
                        // Its value leads to a second offset, and the directory there is loaded,
                        // aligned as above.
                        for (int i = 0; i <= 400; i++)
                            if (l_byteDataBuffer[i] == 0x01 && l_byteDataBuffer[i + 1] == 0x4A)
                            {
                                i += 2;
                                tagid = BigEndianConverter.ToUInt16(l_byteDataBuffer, i);
                                if (tagid == 4)
                                {
                                    i += 6;
                                    IFDGallaryOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                    i = (int)IFDGallaryOffset + 4;
                                    IFDGallaryOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);

                                    Slack = IFDGallaryOffset % p_longClusterSize;

                                    IFDGallaryOffset = IFDGallaryOffset / p_longClusterSize;
                                    IFDGallaryOffset = IFDGallaryOffset * p_longClusterSize;
                                    NextIFDoffset = p_longOffset + IFDGallaryOffset;
                                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize * 2);
                                    break;
                                }
                            }
                        // Looks for the 0x0111 and 0x0117 entries with field type 4. value is
                        // their entry count, and with 4-byte entries value × 4 is the byte length
                        // of each table.
                        for (int i = 8; i < 250; i++)
                        {
                            if (l_byteDataBuffer[i] == 0x01 && l_byteDataBuffer[i + 1] == 0x11)
                            {
                                i += 2;
                                tagid = BigEndianConverter.ToUInt16(l_byteDataBuffer, i);
                                if (tagid == 4)
                                {
                                    i += 2;
                                    value = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                    i += 4;
                                    l_StripOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                    l_FileSizeInBytes = value * 4;
                                }
                            }
                            if (l_byteDataBuffer[i] == 0x01 && l_byteDataBuffer[i + 1] == 0x17)
                            {
                                i += 2;
                                tagid = BigEndianConverter.ToUInt16(l_byteDataBuffer, i);
                                if (tagid == 4)
                                {
                                    i += 2;
                                    value = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                    i += 4;
                                    l_StripByteOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                    l_FileSizeInBytes = value * 4;
                                }
                            }
                        }
                        // Reads from the file start far enough to cover the l_StripByteOffset
                        // table, so its last entry can be read.
                        l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)(l_StripByteOffset + l_FileSizeInBytes));
                        // With one strip, the size is its start plus its byte count, e.g. 2000 +
                        // 50000 = 52000. With several strips, the last entries of both tables are
                        // added: 10 strips give 40-byte tables, and a last start of 90000 with
                        // 5000 bytes gives 95000.
                        if (value == 1)
                        {
                            l_FileSizeInBytes = l_StripOffset + l_StripByteOffset;
                        }
                        else
                        {
                            long Filedata = BigEndianConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripOffset + (l_FileSizeInBytes - 4)));
                            long Filedatatwo = BigEndianConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripByteOffset + (l_FileSizeInBytes - 4)));
                            l_FileSizeInBytes = Filedata + Filedatatwo;
                        }
                    }
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of TIFF file. ---> Little Endian.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadTIFFLFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    int Length = 4;
                    long l_TagCount = 0;
                    long l_StripOffset = 0;
                    long l_StripByteOffset = 0;
                    long value = 0;
                    long tagid = 0;
                    long NextIFDoffset = 0;
                    long IFDGallaryOffset = 0;
                    long Offset = BitConverter.ToUInt32(l_byteDataBuffer, Length);
                    long Slack = 0;
                    // Little-endian variant. The directory path is taken only for offsets of 256
                    // or more; smaller offsets go to the tag search below. The cluster after the
                    // directory is not inspected here.
                    if (Offset != 8 && Offset >= 256)
                    {
                        Slack = Offset % p_longClusterSize;
                        Offset = Offset / p_longClusterSize;
                        Offset = Offset * p_longClusterSize;

                        NextIFDoffset = p_longOffset + Offset;
                        l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize * 2);

                        l_FileSizeInBytes = Offset + 4 + Slack + (2 + (12 * BitConverter.ToUInt16(l_byteDataBuffer, (int)Slack)));

                        l_FileSizeInBytes = l_FileSizeInBytes / p_longClusterSize;
                        l_FileSizeInBytes = l_FileSizeInBytes + 1;
                        l_FileSizeInBytes = l_FileSizeInBytes * p_longClusterSize;
                    }
                    else
                    {
                        for (int i = 0; i <= 400; i++)
                            if (l_byteDataBuffer[i] == 0x4A && l_byteDataBuffer[i + 1] == 0x01)
                            {
                                i += 2;
                                tagid = BitConverter.ToUInt16(l_byteDataBuffer, i);
                                if (tagid == 4)
                                {
                                    i += 6;
                                    IFDGallaryOffset = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                    i = (int)IFDGallaryOffset + 4;

                                    IFDGallaryOffset = BitConverter.ToUInt32(l_byteDataBuffer, i);

                                    Slack = IFDGallaryOffset % p_longClusterSize;

                                    IFDGallaryOffset = IFDGallaryOffset / p_longClusterSize;
                                    IFDGallaryOffset = IFDGallaryOffset * p_longClusterSize;
                                    NextIFDoffset = p_longOffset + IFDGallaryOffset;

                                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize * 2);

                                    break;
                                }
                            }
                        // The search runs from 8 bytes past Slack. Slack stays 0 unless a 0x4A01
                        // entry was followed above.
                        for (int i = (int)Slack + 8; i < Slack + 250; i++)
                        {
                            if (l_byteDataBuffer[i] == 0x11 && l_byteDataBuffer[i + 1] == 0x01)
                            {
                                i += 2;
                                tagid = BitConverter.ToUInt16(l_byteDataBuffer, i);
                                if (tagid == 4)
                                {
                                    i += 2;
                                    value = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                    i += 4;
                                    l_StripOffset = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                    l_TagCount = value * 4;
                                }
                            }
                            if (l_byteDataBuffer[i] == 0x17 && l_byteDataBuffer[i + 1] == 0x01)
                            {
                                i += 2;
                                tagid = BitConverter.ToUInt16(l_byteDataBuffer, i);
                                i += 2;
                                value = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                i += 4;
                                l_StripByteOffset = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                l_TagCount = value * 4;

                            }
                        }
                        l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)(l_StripByteOffset + l_TagCount));
                        if (value == 1)
                        {
                            l_FileSizeInBytes = l_StripOffset + l_StripByteOffset;
                        }
                        else
                        {
                            long Filedata = BitConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripOffset + (l_TagCount - 4)));
                            long Filedatatwo = BitConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripByteOffset + (l_TagCount - 4)));
                            l_FileSizeInBytes = Filedata + Filedatatwo;
                        }
                    }
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of CR2 file. ---> Big Endian.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadCR2BFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    int Length = 12;
                    long l_StripOffset = 0;
                    long l_StripByteOffset = 0;
                    long value = 0;
                    long tagid = 0;
                    long NextIFDoffset = 0;
                    // The word at 12 is the directory offset used. It is aligned down to a
                    // cluster, and two clusters are read so the directory fits in the buffer. The
                    // strip tables are then handled as in the TIFF readers.
                    long IFDGallaryOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, Length);
                    long Slack = IFDGallaryOffset % p_longClusterSize;

                    IFDGallaryOffset = IFDGallaryOffset / p_longClusterSize;
                    IFDGallaryOffset = IFDGallaryOffset * p_longClusterSize;
                    NextIFDoffset = p_longOffset + IFDGallaryOffset;

                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize * 2);

                    for (int i = (int)Slack; i < Slack + 250; i++)
                    {
                        if (l_byteDataBuffer[i] == 0x01 && l_byteDataBuffer[i + 1] == 0x11)
                        {
                            i += 2;
                            tagid = BigEndianConverter.ToUInt16(l_byteDataBuffer, i);
                            if (tagid == 4)
                            {
                                i += 2;
                                value = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                i += 4;
                                l_StripOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                l_FileSizeInBytes = value * 4;
                            }
                        }
                        if (l_byteDataBuffer[i] == 0x01 && l_byteDataBuffer[i + 1] == 0x17)
                        {
                            i += 2;
                            tagid = BigEndianConverter.ToUInt16(l_byteDataBuffer, i);
                            if (tagid == 4)
                            {
                                i += 2;
                                value = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                i += 4;
                                l_StripByteOffset = BigEndianConverter.ToUInt32(l_byteDataBuffer, i);
                                l_FileSizeInBytes = value * 4;
                            }
                        }
                    }
                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)(l_StripByteOffset + l_FileSizeInBytes));
                    if (value == 1)
                    {
                        l_FileSizeInBytes = l_StripOffset + l_StripByteOffset;
                    }
                    else
                    {
                        long Filedata = BigEndianConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripOffset + (l_FileSizeInBytes - 4)));
                        long Filedatatwo = BigEndianConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripByteOffset + (l_FileSizeInBytes - 4)));
                        l_FileSizeInBytes = Filedata + Filedatatwo;
                    }
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of CR2 file. ---> Little Endian.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadCR2LFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    int Length = 12;
                    long l_StripOffset = 0;
                    long l_StripByteOffset = 0;
                    long value = 0;
                    long tagid = 0;
                    long NextIFDoffset = 0;
                    // Little-endian counterpart of ReadCR2BFile, with the tag bytes matched in
                    // reversed order.
                    long IFDGallaryOffset = BitConverter.ToUInt32(l_byteDataBuffer, Length);
                    long Slack = IFDGallaryOffset % p_longClusterSize;

                    IFDGallaryOffset = IFDGallaryOffset / p_longClusterSize;
                    IFDGallaryOffset = IFDGallaryOffset * p_longClusterSize;
                    NextIFDoffset = p_longOffset + IFDGallaryOffset;

                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(NextIFDoffset, out l_byteDataBuffer, (int)p_longClusterSize * 2);

                    for (int i = (int)Slack; i < Slack + 250; i++)
                    {
                        if (l_byteDataBuffer[i] == 0x11 && l_byteDataBuffer[i + 1] == 0x01)
                        {
                            i += 2;
                            tagid = BitConverter.ToUInt16(l_byteDataBuffer, i);
                            if (tagid == 4)
                            {
                                i += 2;
                                value = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                i += 4;
                                l_StripOffset = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                l_FileSizeInBytes = value * 4;
                            }
                        }
                        if (l_byteDataBuffer[i] == 0x17 && l_byteDataBuffer[i + 1] == 0x01)
                        {
                            i += 2;
                            tagid = BitConverter.ToUInt16(l_byteDataBuffer, i);
                            if (tagid == 4)
                            {
                                i += 2;
                                value = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                i += 4;
                                l_StripByteOffset = BitConverter.ToUInt32(l_byteDataBuffer, i);
                                l_FileSizeInBytes = value * 4;
                            }
                        }
                    }
                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)(l_StripByteOffset + l_FileSizeInBytes));
                    if (value == 1)
                    {
                        l_FileSizeInBytes = l_StripOffset + l_StripByteOffset;
                    }
                    else
                    {
                        long Filedata = BitConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripOffset + (l_FileSizeInBytes - 4)));
                        long Filedatatwo = BitConverter.ToUInt32(l_byteDataBuffer, (int)(l_StripByteOffset + (l_FileSizeInBytes - 4)));
                        l_FileSizeInBytes = Filedata + Filedatatwo;
                    }
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of DBX file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadDBXFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    long l_FileSizeInBytes = 0;
                    l_boolResult = ReadDBXFileSize(ref l_byteDataBuffer, out l_FileSizeInBytes, p_longClusterSize);
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read DBXfile size.
        /// </summary>
        /// <param name="f_byteDataBuffer">Buffer from which file size for DBX file of question is to be retrieved</param>
        /// <param name="f_longFileSizeInBytes">OUT PARAM -->  File size for the DBX file.</param>
        /// <returns>True if file size is retrieved properly, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadDBXFileSize(ref byte[] f_byteDataBuffer, out long f_longFileSizeInBytes, long p_longClusterSize)
        {
            bool l_boolResult = false;
            f_longFileSizeInBytes = 0;
            int l_IteratorOffset = 124;
            try
            {
                // The little-endian word at 124 is used as the whole size.
                f_longFileSizeInBytes = BitConverter.ToUInt32(f_byteDataBuffer, l_IteratorOffset);
                if (f_longFileSizeInBytes < 0)
                    return l_boolResult;
                l_boolResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of ICO file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadICOFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                if (l_boolResult)
                {
                    // Little-endian word at 14, rounded up with one cluster always added: 5000
                    // with 4096-byte clusters gives 8192.
                    long l_FileSizeInBytes = BitConverter.ToUInt32(l_byteDataBuffer, 14);
                    long Value = 0;

                    Value = l_FileSizeInBytes / p_longClusterSize;
                    Value = Value + 1;
                    l_FileSizeInBytes = Value * p_longClusterSize;

                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_FileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of RAF file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadRAFFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, (int)p_longClusterSize);
                int l_IteratorOffset = 0;
                if (l_boolResult)
                {
                    l_IteratorOffset = 84;
                    // The size is the sum of the big-endian words at 84, 88, 96 and 104. The
                    // 4-byte gaps at 92 and 100 are skipped.
                    long l_Header = BigEndianConverter.ToUInt32(l_byteDataBuffer, l_IteratorOffset);
                    l_IteratorOffset += 4;
                    long l_Indexlength = BigEndianConverter.ToUInt32(l_byteDataBuffer, l_IteratorOffset);
                    l_IteratorOffset += 8;
                    long l_ImageDataSize = BigEndianConverter.ToUInt32(l_byteDataBuffer, l_IteratorOffset);
                    l_IteratorOffset += 8;
                    long l_ImageRawDataSize = BigEndianConverter.ToUInt32(l_byteDataBuffer, l_IteratorOffset);
                    long l_size = l_Header + l_Indexlength + l_ImageDataSize + l_ImageRawDataSize;
                    l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_size, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of PAT file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadPATFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                // Reads 2 MiB (2 × 1024 × 1024) from the start regardless of cluster size, to
                // leave room for the entry walk below. Walking past it throws and gives false.
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, 2097152);
                if (l_boolResult)
                {
                    int l_intOffset = 6;
                    long l_longFileSizeInBytes = 0;
                    long count = BigEndianConverter.ToUInt32(l_byteDataBuffer, l_intOffset);
                    // A count larger than the bytes left in the buffer is rejected before the
                    // array is allocated.
                    if (count > l_byteDataBuffer.Length - l_intOffset)
                        return false;
                    long[] l_longFileSizeFromArray = new long[count];
                    l_intOffset += 4;
                    for (int i = 0; i < count; i++)
                    {
                        // Each entry has 12 fixed bytes, a length word and that many 2-byte units,
                        // 4 more bytes, a string with a one-byte length, and 4 more bytes. The
                        // data size word and the data itself follow. Sizes are summed, and the
                        // total is rounded up with one cluster always added.
                        l_intOffset += 12;
                        l_intOffset += BigEndianConverter.ToInt32(l_byteDataBuffer, l_intOffset) * 2;
                        l_intOffset += 4;
                        l_intOffset += l_byteDataBuffer[l_intOffset] + 1;
                        l_intOffset += 4;
                        l_longFileSizeFromArray[i] = BigEndianConverter.ToUInt32(l_byteDataBuffer, l_intOffset);
                        l_longFileSizeInBytes += l_longFileSizeFromArray[i];
                        l_intOffset += 4;
                        l_intOffset += (int)(l_longFileSizeFromArray[i]);
                    }
                    long value = 0;
                    value = l_longFileSizeInBytes / p_longClusterSize;
                    value = value + 1;
                    l_longFileSizeInBytes = value * p_longClusterSize;
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_longFileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }
        /// <summary>
        /// Read start and size of a file of CAB file.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_longOffset">Start offset of file.</param>
        /// <param name="p_longClusterSize">Cluster size of volume.</param>
        /// <param name="p_objFileFromRaw">Generates a file of [SysFile] type.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if file is recovered properly, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ReadCABFile(IStorageReader p_sysStorageReaderInstance, long p_longOffset, long p_longClusterSize, SysFile p_objFileFromRaw, int p_intFileTypeID, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            try
            {
                // Reads 2 MiB from the start, of which only header fields are used.
                l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_longOffset, out l_byteDataBuffer, 2097152);
                if (l_boolResult)
                {
                    // The default size is the little-endian Int32 at 8. When the Int16 at 30 is 4,
                    // the size becomes the Int32 at 44, plus the Int32 at 48 only if the value at
                    // 8 equals the value at 44. If 8 and 44 both hold 5000 and 48 holds 300, the
                    // size is 5300.
                    int l_intOffset = 8;
                    long l_longFileSizeInBytes = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                    l_intOffset = 30;
                    int l_intCab16BitData = BitConverter.ToInt16(l_byteDataBuffer, l_intOffset);
                    if (l_intCab16BitData == 4)
                    {
                        l_intOffset = 44;
                        long l_longHeaderSize = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                        long l_longMoreImageQuantity = 0;
                        l_intOffset += 4;
                        if (l_longFileSizeInBytes == l_longHeaderSize)
                        {
                            l_longMoreImageQuantity = BitConverter.ToInt32(l_byteDataBuffer, l_intOffset);
                            l_longFileSizeInBytes += l_longMoreImageQuantity;
                        }
                        l_longFileSizeInBytes = l_longHeaderSize + l_longMoreImageQuantity;
                    }
                    if (l_boolResult)
                    {
                        l_boolResult = ConvertRawDataClusterToDataRuns(p_intFileTypeID, p_objFileFromRaw, p_longOffset, l_longFileSizeInBytes, p_longClusterSize, ref p_hashAllProcessedDiskOffsets);
                    }
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err.Message);
            }

            return l_boolResult;
        }

        /// <summary>
        /// Validates bounds using trailer sequences for a particular file extension.
        /// </summary>
        /// <param name="p_sysStorageReaderInstance">SysStorageReader Instance.</param>
        /// <param name="p_intOffset">Start offset to read from.</param>
        /// <param name="p_intClusterSize">Cluster size for the volume.</param>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_RawDataEndOffset">OUT PARAMETER --> Return the end offset of the file after the trailering sequence has been found.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if the bpund croding has been done properly with the trailer signature, false for other scenarios</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ValidateFileBounds(IStorageReader p_sysStorageReaderInstance, long p_intOffset, long p_intClusterSize, int p_intFileTypeID, out long p_RawDataEndOffset, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // Reads forward one cluster at a time and stops at the first cluster in which
            // CheckTrailerSignature reports the trailer. If limit is reached or a stop is
            // requested first, the result is false and p_RawDataEndOffset stays -1. A cluster that
            // cannot be read is skipped; it does not end the search.
            p_RawDataEndOffset = -1;
            bool l_boolResult = false;
            byte[] l_byteDataBuffer = null;
            int l_intIndexTrailerSequenceFound = 0;
            int l_intIncrementer = 0;
            long l_longActualOffset = p_intOffset;

            try
            {
                long limit = 0;
                // These two types may run to 314572800 bytes (300 × 1024 × 1024). All other types
                // use the configured maximum.
                if (p_intFileTypeID == (int)FileTypeIDEnum.FileType.INSTALLSHIELD || p_intFileTypeID == (int)FileTypeIDEnum.FileType.CMD)
                    limit = 314572800;
                else
                    limit = ConfigurationSettings.MaxSizeForCarving;
                // l_intIncrementer × cluster size is the distance scanned so far. With a cluster
                // size of 0 that distance never grows, so only a found trailer or a stop request
                // ends the loop.
                while ((l_intIncrementer * p_intClusterSize) < limit)
                {
                    if (m_boolIsStopScan)
                    {
                        break;
                    }
                    // The caller may pass null, so the set is created here and handed back through
                    // ref. This method adds no offsets to it.
                    if (p_hashAllProcessedDiskOffsets == null)
                        p_hashAllProcessedDiskOffsets = new HashSet<long>();
                    int l_intMatchingIndex = -1;
                    l_boolResult = p_sysStorageReaderInstance.GetDataBufferFromDiskOffset(p_intOffset, out l_byteDataBuffer, (int)p_intClusterSize);
                    if (l_boolResult)
                    {
                        l_boolResult = FileTypeSignatures.CheckTrailerSignature(p_intFileTypeID, ref l_byteDataBuffer, out l_intIndexTrailerSequenceFound);
                        if (l_boolResult)
                        {
                            // The absolute end is the original start, plus the clusters passed ×
                            // cluster size, plus the index reported within the current cluster.
                            // Start 1,000,000, 4096-byte clusters and a trailer at index 100 of
                            // the third cluster give 1,000,000 + 8192 + 100 = 1,008,292.
                            p_RawDataEndOffset = l_longActualOffset + ((l_intIncrementer * p_intClusterSize) + l_intIndexTrailerSequenceFound);
                            break;
                        }
                    }
                    l_intIncrementer++;
                    p_intOffset += p_intClusterSize;
                }
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }

        /// <summary>
        /// Computes cluster start and size from start and end offset.
        /// </summary>
        /// <param name="p_objFileFromRaw">OUT PARAM --> Object of TORTEZA.Filesystem which contains details of the datarun as well as file size.</param>
        /// <param name="p_longOffset">Start Offset.</param>
        /// <param name="p_longDiskClusterSize">Cluster size for the volume.</param>
        /// <param name="p_longRawDataEnd">End offset.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of processed disk offsets.</param>
        /// <returns>True if successful, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertRawDataClusterToDataRuns(TORTEZA.FileSystemItems.SysFile p_objFileFromRaw, long p_longOffset, long p_longRawDataEnd, long p_longDiskClusterSize, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            // Takes an absolute end offset and records one contiguous run of end minus start bytes
            // from p_longOffset. Start 1,000,000 and end 1,008,292 give 8,292 bytes. Callers that
            // hold a size rather than an end must use the overload with a type ID.
            bool l_boolResult = false;
            long l_longFileSizeInBytes = p_longRawDataEnd - p_longOffset;
            try
            {
                List<DataRunAttribute> l_objDataRunList = new List<DataRunAttribute>();
                DataRunAttribute l_objDataRunAttribute = new DataRunAttribute();

                // Both values set here are in bytes: a disk offset and a length.
                l_objDataRunAttribute.VCNOffset = p_longOffset;
                l_objDataRunAttribute.ClusterLength = p_longRawDataEnd - p_longOffset;

                if (l_objDataRunList == null)
                    l_objDataRunList = new List<DataRunAttribute>();
                if (l_objDataRunList != null)
                    l_objDataRunList.Add(l_objDataRunAttribute);

                p_objFileFromRaw.SizeOnDisk = p_objFileFromRaw.ActualSize = p_longRawDataEnd - p_longOffset;
                p_objFileFromRaw.VMReaderStream = l_objDataRunList;
                l_boolResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }
        /// <summary>
        /// Computes cluster start and size from start and end offset for a particular file type.
        /// </summary>
        /// <param name="p_intFileTypeID">File type ID to be recovered.</param>
        /// <param name="p_objFileFromRaw">OUT PARAM --> Object of TORTEZA.Filesystem which contains details of the datarun as well as file size.</param>
        /// <param name="p_longOffset">Start Offset.</param>
        /// <param name="p_longRawDataEnd">End offset.</param>
        /// <param name="p_longDiskClusterSize">Cluster size for the volume.</param>
        /// <param name="p_hashAllProcessedDiskOffsets">List of cluster offsets that have already been processed.</param>
        /// <returns>True if successful, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ConvertRawDataClusterToDataRuns(int p_intFileTypeID, TORTEZA.FileSystemItems.SysFile p_objFileFromRaw, long p_longOffset, long p_longRawDataEnd, long p_longDiskClusterSize, ref HashSet<long> p_hashAllProcessedDiskOffsets)
        {
            bool l_boolResult = false;
            long l_longFileSizeInBytes = 0;
            long l_longRawDataEndOffset = 0;
            // Unlike the overload without a type ID, p_longRawDataEnd here is a byte count from
            // p_longOffset, not an end offset. Every type listed passes a size. A new size-based
            // type must be added to this switch, or its run length stays 0 while SizeOnDisk and
            // ActualSize still take p_longRawDataEnd.
            switch (p_intFileTypeID)
            {
                case (int)FileTypeIDEnum.FileType.MP3:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.AVI:
                case (int)FileTypeIDEnum.FileType.WAV:
                case (int)FileTypeIDEnum.FileType.BMP:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.PST:
                case (int)FileTypeIDEnum.FileType.OST:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.MRW:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.ANI:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.AU:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.SWF:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.AIFF:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.CDR:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.VQF:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.ISO:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.RA:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.P7Z:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.RPM:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.NSF:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.SQLITE:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.MKV:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.TIFFm:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.TIFFI:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.CR2B:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.CR2L:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.DBX:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.ICO:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.RAF:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.PAT:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.TIFFm2:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.TIFFI2:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.TIFFm3:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.TIFFI3:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
                case (int)FileTypeIDEnum.FileType.CAB:
                    l_longFileSizeInBytes = p_longRawDataEnd;
                    l_longRawDataEndOffset = p_longRawDataEnd;
                    break;
            }
            try
            {
                List<DataRunAttribute> l_objDataRunList = new List<DataRunAttribute>();
                DataRunAttribute l_objDataRunAttribute = new DataRunAttribute();
                l_objDataRunAttribute.VCNOffset = p_longOffset;
                l_objDataRunAttribute.ClusterLength = l_longFileSizeInBytes;
                p_objFileFromRaw.SizeOnDisk = p_objFileFromRaw.ActualSize = p_longRawDataEnd;
                if (l_objDataRunList == null)
                    l_objDataRunList = new List<DataRunAttribute>();
                if (l_objDataRunList != null)
                    l_objDataRunList.Add(l_objDataRunAttribute);
                p_objFileFromRaw.VMReaderStream = l_objDataRunList;
                int l_iteratorOffset = (int)(p_longOffset + p_longRawDataEnd) / (int)p_longDiskClusterSize;
                l_boolResult = true;
            }
            catch (Exception err)
            {
                ErrorLogger.Error(err);
            }
            return l_boolResult;
        }

        /// <summary>
        /// Checks if any file has already been carved at the starting location of the method.
        /// </summary>
        /// <param name="p_longOffset">Start offset from which the check is to be done.</param>
        /// <returns>True if there is no file that was carved from the start offset, false for other scenarios.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool CheckDuplication(long p_longOffset)
        {
            // True means no file has been carved from this start offset yet. Only start offsets of
            // successful carves are in the set; clusters passed through inside a file are not.
            bool l_boolResult = true;
            try
            {
                if (m_ProcessedDiskOffsets != null && m_ProcessedDiskOffsets.Count > 0)
                    if (m_ProcessedDiskOffsets.Contains(p_longOffset))
                        l_boolResult = false;

            }
            catch (Exception err)
            {

                ErrorLogger.Error(err);
            }

            return l_boolResult;
        }
    }
}
