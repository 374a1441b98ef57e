/*
 * Tests the VHDX reader through Host.OpenVhdx. It covers MBR, GPT, lost and unpartitioned disks,
 * raw reads, normal and formatted scans, folder browsing, lookups by file ID, recycle-bin naming,
 * stopping a scan, CSV reports and cross-format scanning. Its static members describe the volume
 * layout of the test images and are also used by VhdReaderTests. Any setting changed through
 * Host.Setting is reset in a finally block, and a fresh Host is opened after each change, so a
 * failing assert cannot leak a setting into later tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using PrinoVex;
using PrinoVex.Storage.IO;
using PrinoVex.VHDXStorage;
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The jobs of the VHDX reader, through VHDXReaderFactory, on images made by images.sh.
    /// </summary>
    [Collection("WorkingDirectory")]
    public class VhdxReaderTests : IDisposable
    {
        /// <summary>
        /// Declared as long so that products such as 73 * MiB are computed as long and compare
        /// equal to the long Offset and TotalSpace values.
        /// </summary>
        private const long MiB = 1024 * 1024;
        /// <summary>
        /// Listed in partition order on the MBR images. "FAT32" names the folder of the FAT32X
        /// partition, as in Partition(FAT32).
        /// </summary>
        public static readonly string[] FileSystems = { "FAT32", "NTFS", "FAT16", "exFAT" };
        /// <summary>
        /// Path is relative to the volume root. Name is the key under which TestImages holds the
        /// expected content.
        /// </summary>
        internal static readonly (string Path, string Name)[] FilesOnEveryVolume =
        {
            ("ReadMe.txt", "ReadMe.txt"), (@"Docs\Long File Name.txt", "Long File Name.txt"), (@"Docs\Notes.txt", "Notes.txt"), (@"Docs\Sub\Big.bin", "Big.bin")
        };

        /// <summary>
        /// A new instance exists for every test case, so each test has its own working directory,
        /// which Dispose releases.
        /// </summary>
        private readonly WorkingDirectory _workingDirectory = new WorkingDirectory();

        public void Dispose()
        {
            _workingDirectory.Dispose();
        }

        /// <summary>
        /// Builds a volume's root path with a leading backslash and no trailing one, e.g.
        /// Root("gpt.vhdx", "exFAT") = \gpt.vhdx\Partition(exFAT).
        /// </summary>
        public static string Root(string image, string fileSystem)
        {
            return @"\" + image + @"\Partition(" + fileSystem + ")";
        }

        /// <summary>
        /// Every folder and file images.sh put on each volume of the MBR disk, with its path and size.
        /// </summary>
        internal static void AssertEveryVolumeListed(Host host, string image)
        {
            // Each of the four volumes must list its root, Orphan-Folder, Docs and Docs\Sub as
            // folders that are not deleted.
            foreach (string fileSystem in FileSystems)
            {
                string root = Root(image, fileSystem);
                foreach (string folder in new[] { root, root + @"\Orphan-Folder", root + @"\Docs", root + @"\Docs\Sub" })
                    Assert.Contains(host.Folders, f => f.FolderPath == folder && !f.Deleted);
                foreach ((string path, string name) in FilesOnEveryVolume)
                    Assert.Equal(TestImages.Content(name).Length, host.File(root + @"\" + path).ActualSize);
            }
        }

        [Theory]
        [InlineData("mbr-dynamic.vhdx")]
        [InlineData("mbr-fixed.vhdx")]
        public void OpensMbrDisksWithTheirPartitions(string image)
        {
            PartitionInfo[] partitions = Host.OpenVhdx(TestImages.PathOf(image)).Reader.GetPartitions();

            Assert.Equal(new[] { FileSystemType.FAT32X, FileSystemType.NTFS, FileSystemType.FAT16, FileSystemType.exFAT }, partitions.Select(p => p.FileSystemType));
            // Offsets are compared as exact byte values here, unlike the MiB-rounded check in the
            // VHD tests.
            Assert.Equal(new[] { 1 * MiB, 41 * MiB, 57 * MiB, 73 * MiB }, partitions.Select(p => p.Offset));
            Assert.Equal(new[] { 40 * MiB, 16 * MiB, 16 * MiB, 16 * MiB }, partitions.Select(p => p.TotalSpace));
            Assert.All(partitions, p => Assert.Equal(image, p.PartitionLabel));
        }

        [Fact]
        public void OpensGptDisksWithTheirPartitionsOnceAndScansThem()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("gpt.vhdx"));
            PartitionInfo[] partitions = host.Reader.GetPartitions();

            Assert.Equal(new[] { FileSystemType.FAT32, FileSystemType.NTFS, FileSystemType.exFAT }, partitions.Select(p => p.FileSystemType));
            // On the GPT disk the partitions sit at 1, 41 and 57 MiB, with sizes 40, 16 and 16
            // MiB.
            Assert.Equal(new[] { 1 * MiB, 41 * MiB, 57 * MiB }, partitions.Select(p => p.Offset));
            Assert.Equal(new[] { 40 * MiB, 16 * MiB, 16 * MiB }, partitions.Select(p => p.TotalSpace));
            Assert.All(partitions, p => Assert.Null(p.PartitionLabelWMI));

            host.Scan(ScanType.NormalScan);
            Assert.Equal(TestImages.Content("Big.bin"), host.Read(host.File(Root("gpt.vhdx", "exFAT") + @"\Docs\Sub\Big.bin"), true));

            // The exFAT root directory read from the cluster the settings give, 2 by default, where it is on this disk.
            Host.Setting("IsExFATRootDirectoryStartClusterSet", "true");
            try
            {
                // A new Host is opened and scanned after the setting changes, so the changed value
                // is in force from the start of that Host.
                Host set = Host.OpenVhdx(TestImages.PathOf("gpt.vhdx"));
                set.Scan(ScanType.NormalScan);
                Assert.Equal(TestImages.Content("Big.bin"), set.Read(set.File(Root("gpt.vhdx", "exFAT") + @"\Docs\Sub\Big.bin"), true));
            }
            finally
            {
                // Setting the value to null clears it, so later tests run with the default.
                Host.Setting("IsExFATRootDirectoryStartClusterSet", null);
            }
        }

        [Fact]
        public void RefusesWhatIsNotAVhdxAndLogsAMissingFile()
        {
            // Unlike the VHD opener, which returns a reader with no partitions, the VHDX opener
            // refuses a .vhd file with the header-not-found message.
            PossiblyCorruptFileException error = Assert.Throws<PossiblyCorruptFileException>(() => Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhd")));
            Assert.Equal(Common.HeaderNotFoundExceptionMessage, error.Message);

            // The full path is taken first because the logged message must contain exactly that
            // text.
            string missing = Path.GetFullPath("missing.vhdx");
            // The test expects a missing file to surface from OpenVhdx as a
            // NotImplementedException.
            Assert.Throws<NotImplementedException>(() => Host.OpenVhdx(missing));
            // Single requires exactly one MemoryAppender in the log4net repository of the reader's
            // assembly, and that appender holds the captured events.
            MemoryAppender log = LogManager.GetRepository(typeof(VHDXReader).Assembly).GetAppenders().OfType<MemoryAppender>().Single();
            Assert.Contains(log.GetEvents(), e => e.RenderedMessage == missing + " open error.");
        }

        [Fact]
        public void ReadsTheDiskAcrossABlockOfADynamicImage()
        {
            IStorageReader reader = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx")).Reader;

            // The read starts 4096 bytes before 24 MiB. The first half must equal boundary.bin and
            // the rest must be zeros.
            Assert.True(reader.GetDataBufferFromDiskOffset(24 * MiB - 4096, out byte[] data, 8192));
            Assert.Equal(TestImages.Content("boundary.bin").Concat(new byte[4096]), data);
        }

        [Fact]
        public void NormalScanReportsEveryFolderAndFileAndStoresThem()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx"));

            // Scan returns true when the normal scan completes.
            Assert.True(host.Scan(ScanType.NormalScan));

            AssertEveryVolumeListed(host, "mbr-dynamic.vhdx");
            // A normal scan lists the deleted Gone.txt on the FAT and exFAT volumes. The NTFS one
            // is absent, and it appears only in the formatted scan further below.
            foreach (string fileSystem in new[] { "FAT32", "FAT16", "exFAT" })
                Assert.True(host.File(Root("mbr-dynamic.vhdx", fileSystem) + @"\Gone.txt").Deleted);
            Assert.DoesNotContain(host.Files, f => f.FolderPath == Root("mbr-dynamic.vhdx", "NTFS") + @"\Gone.txt");
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 30), host.File(Root("mbr-dynamic.vhdx", "FAT32") + @"\ReadMe.txt").Modified);
            // The scan must have stored one database row per reported folder, read back through
            // the reader's _DALInstance.
            Assert.Equal(host.Folders.Count, ((VHDXReader)host.Reader)._DALInstance.getAllFoldersFromDatabase().Tables[0].Rows.Count);
            // A name with spaces and a comma must come through whole on exFAT.
            Assert.Contains(host.Files, f => f.FolderPath == Root("mbr-dynamic.vhdx", "exFAT") + @"\A longer name, second.txt");
        }

        [Fact]
        public void BrowsesFoldersFromTheDatabaseAndTheReaderAndGetsFilesByID()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx"));
            host.Scan(ScanType.NormalScan);

            foreach (string fileSystem in FileSystems)
            {
                string docs = Root("mbr-dynamic.vhdx", fileSystem) + @"\Docs";
                SysFolder folder = host.Folder(docs);
                string[] expected = { docs + @"\Long File Name.txt", docs + @"\Notes.txt" };

                host.Files.Clear();
                // The overload that takes a path and the one that takes only the ID must report
                // the same two files.
                host.Reader.GetFolderFiles(folder.FolderID, folder.FolderPath);
                Assert.Equal(expected, host.Files.Select(f => f.FolderPath).OrderBy(p => p, StringComparer.Ordinal));

                host.Files.Clear();
                host.Reader.GetFolderFiles(folder.FolderID);
                Assert.Equal(expected, host.Files.Select(f => f.FolderPath).OrderBy(p => p, StringComparer.Ordinal));

                // Looking files up by ID, alone or paired with a path, must return the same two
                // files.
                SysFile[] byID = host.Reader.GetFiles(host.Files.Select(f => f.FileID).ToArray());
                Assert.Equal(expected, byID.Select(f => f.FolderPath).OrderBy(p => p, StringComparer.Ordinal));
                SysFile[] byIDAndPath = host.Reader.GetFiles(host.Files.Select(f => new KeyValuePair<FileID, string>(f.FileID, f.FolderPath)).ToList());
                Assert.Equal(expected, byIDAndPath.Select(f => f.FolderPath).OrderBy(p => p, StringComparer.Ordinal));
            }
        }

        [Theory]
        [InlineData("mbr-dynamic.vhdx")]
        [InlineData("mbr-fixed.vhdx")]
        public void ReadsEveryFileExactlyThroughBothOverloads(string image)
        {
            Host host = Host.OpenVhdx(TestImages.PathOf(image));
            host.Scan(ScanType.NormalScan);

            foreach (string fileSystem in FileSystems)
                foreach ((string path, string name) in FilesOnEveryVolume)
                {
                    SysFile file = host.File(Root(image, fileSystem) + @"\" + path);
                    Assert.Equal(TestImages.Content(name), host.Read(file, true));
                    Assert.Equal(TestImages.Content(name), host.Read(file, false));
                }
            // Frag.bin is read only on the exFAT volume.
            Assert.Equal(TestImages.Content("Frag.bin"), host.Read(host.File(Root(image, "exFAT") + @"\Docs\Sub\Frag.bin"), true));
            // The small NTFS ReadMe.txt is reported as resident in its record, while Big.bin is
            // not.
            Assert.True(host.File(Root(image, "NTFS") + @"\ReadMe.txt").IsDataResident);
            Assert.False(host.File(Root(image, "NTFS") + @"\Docs\Sub\Big.bin").IsDataResident);
        }

        [Fact]
        public void FormattedScanReportsDeletedEntriesAndScanOldToo()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx"));
            // A formatted scan finds the NTFS Gone.txt that the normal scan left out, and its
            // content can still be read.
            host.Scan(ScanType.FormattedScan);
            SysFile gone = host.File(Root("mbr-dynamic.vhdx", "NTFS") + @"\Gone.txt");
            Assert.True(gone.Deleted);
            Assert.Equal(TestImages.Content("Gone.txt"), host.Read(gone, true));
            string exFAT = Root("mbr-dynamic.vhdx", "exFAT");
            Assert.Equal(TestImages.Content("Notes.txt"), host.Read(host.File(exFAT + @"\Docs\Notes.txt"), true));
            Assert.Contains(host.Files, f => f.FolderPath == exFAT + @"\A longer name, second.txt");
            // Exactly one carved BMP must appear under the exFAT volume's own Raw Files\BMP
            // folder.
            Assert.Equal(TestImages.Content("carved.bmp"), host.Read(host.Files.Single(f => f.FolderPath.StartsWith(exFAT + @"\Raw Files\BMP\")), true));
            // Entries with no creation date, and those after them, are listed too
            Assert.Equal(TestImages.Content("Notes.txt"), host.Read(host.File(Root("mbr-dynamic.vhdx", "FAT32") + @"\Docs\Notes.txt"), true));
            // Big.bin on FAT32 stays listed as not deleted in the formatted scan.
            Assert.False(host.File(Root("mbr-dynamic.vhdx", "FAT32") + @"\Docs\Sub\Big.bin").Deleted);

            // A fresh Host runs Scan_old with the formatted scan type and a Temp folder under the
            // current directory, and it must also mark Gone.txt as deleted.
            Host old = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx"));
            ((VHDXReader)old.Reader).Scan_old(new FSReaderScanParams(ScanType.FormattedScan, false, Path.GetFullPath("Temp")));
            Assert.True(old.File(Root("mbr-dynamic.vhdx", "NTFS") + @"\Gone.txt").Deleted);
        }

        [Fact]
        public void FormattedScanOfAnUnpartitionedDiskCarvesFiles()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("raw.vhdx"));
            PartitionInfo disk = host.Reader.GetPartitions().Single();
            // A disk with no partition table yields one entry of type None covering the whole 8
            // MiB image.
            Assert.Equal((FileSystemType.None, 8 * MiB), (disk.FileSystemType, disk.TotalSpace));

            host.Scan(ScanType.FormattedScan);

            string rawFiles = @"\" + Common.DefaultPartitionLabel + @"\Partition(RAW)\Raw Files";
            // Exactly five files are carved, one per expected source below.
            Assert.Equal(5, host.Files.Count);
            foreach ((string folder, string name) in new[] { ("SQLITE", "carved.sqlite"), ("BMP", "carved.bmp"), ("MP3", "carved.mp3"), ("MP3", "end.mp3"), ("RA", "carved.ra") })
            {
                // The two MP3 files share a folder, so each is told apart by its size. Single
                // therefore needs every size in this list to differ.
                SysFile carved = host.Files.Single(f => f.FolderPath.StartsWith(rawFiles + @"\" + folder + @"\") && f.ActualSize == TestImages.Content(name).Length);
                Assert.Equal(TestImages.Content(name), host.Read(carved, true));
            }
        }

        [Fact]
        public void ScansALostPartitionOnlyWhenAsked()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("lost.vhdx"));
            // The same recovered-partition order as the VHD test, here with exact byte offsets.
            Assert.Equal(new[] { (FileSystemType.FAT32X, 1 * MiB, null), (FileSystemType.FAT16, 57 * MiB, null), (FileSystemType.NTFS, 41 * MiB, "Lost-Partition"), (FileSystemType.exFAT, 73 * MiB, "Lost-Partition") },
                host.Reader.GetPartitions().Select(p => (p.FileSystemType, p.Offset, p.PartitionLabelWMI)));

            host.Scan(ScanType.NormalScan);
            // Without the extra flag, a normal scan lists nothing from the lost NTFS partition.
            Assert.DoesNotContain(host.Files, f => f.FolderPath.StartsWith(Root("lost.vhdx", "NTFS")));

            Host deleted = Host.OpenVhdx(TestImages.PathOf("lost.vhdx"));
            // Passing true makes the scan include the lost partition, so its files become
            // readable.
            deleted.Scan(ScanType.NormalScan, true);
            Assert.Equal(TestImages.Content("Big.bin"), deleted.Read(deleted.File(Root("lost.vhdx", "NTFS") + @"\Docs\Sub\Big.bin"), true));
        }

        [Fact]
        public void ReportsARecycledFileUnderItsOriginalName()
        {
            Host host = Host.OpenVhdx(TestImages.PathOf("recycle.vhdx"));
            host.Scan(ScanType.NormalScan);

            // The FAT32 recycle bin has a per-user folder, named here by a SID.
            string bin = Root("recycle.vhdx", "FAT32") + @"\$RECYCLE.BIN\S-1-5-21-1-1-1-1000\";
            Assert.Equal(TestImages.Content("$RAB12CD.txt").Length, host.File(bin + "report.txt").ActualSize);
            Assert.DoesNotContain(host.Files, f => f.Name.StartsWith("$I") || f.Name.StartsWith("$R"));

            // With the setting false, the recycled entries keep their stored upper-case names,
            // $RAB12CD.TXT and $IAB12CD.TXT.
            Host.Setting("IsRecycledBinFileNameShown", "false");
            try
            {
                Host plain = Host.OpenVhdx(TestImages.PathOf("recycle.vhdx"));
                plain.Scan(ScanType.NormalScan);
                Assert.Equal(TestImages.Content("$RAB12CD.txt").Length, plain.File(bin + "$RAB12CD.TXT").ActualSize);
                Assert.Contains(plain.Files, f => f.FolderPath == bin + "$IAB12CD.TXT");
            }
            finally
            {
                Host.Setting("IsRecycledBinFileNameShown", null);
            }
        }

        [Theory]
        [InlineData("mbr-dynamic.vhdx")]
        [InlineData("mbr-dynamic.vhd")]
        public void StopsAScanFromAnEventAndReadsFoldersBackOnTheNextScan(string image)
        {
            // The opener is chosen by extension; ".vhdx" does not end with ".vhd", so it goes to
            // OpenVhdx.
            Host host = image.EndsWith(".vhd") ? Host.OpenVhd(TestImages.PathOf(image)) : Host.OpenVhdx(TestImages.PathOf(image));
            // The handler stops the scan at the first reported file, so only one file is listed.
            host.Reader.eFileFound += file => host.Reader.StopScan();
            host.Scan(ScanType.NormalScan);
            Assert.Single(host.Files);
            // The folders are saved and cleared. The second scan, still with the handler attached,
            // must bring back the same set of folders and again one file.
            List<string> scanned = host.Folders.Select(f => f.FolderPath).ToList();
            host.Folders.Clear();

            host.Scan(ScanType.NormalScan);
            Assert.Equal(scanned.OrderBy(p => p), host.Folders.Select(f => f.FolderPath).OrderBy(p => p));
            Assert.Single(host.Files);
        }

        [Fact]
        public void WritesTheFailedItemsReportsAndTheFAT32AndExFATReportsWhenAsked()
        {
            // With error reports on, a formatted scan must still list the FAT32 Notes.txt.
            Host.Setting("IsErrorReportsGenerated", "true");
            try
            {
                Host host = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx"));
                host.Scan(ScanType.FormattedScan);
                Assert.Contains(host.Files, f => f.FolderPath == Root("mbr-dynamic.vhdx", "FAT32") + @"\Docs\Notes.txt");

                // Both CSV settings are turned on before a new Host is opened, so the normal scan
                // writes the FAT32 and exFAT reports.
                Host.Setting("IsCSVReportGeneratedForFAT32", "true");
                Host.Setting("IsCSVReportGeneratedForexFAT", "true");
                host = Host.OpenVhdx(TestImages.PathOf("mbr-dynamic.vhdx"));
                host.Scan(ScanType.NormalScan);
                AssertEveryVolumeListed(host, "mbr-dynamic.vhdx");
            }
            finally
            {
                // All three settings are cleared even if an assert above fails.
                Host.Setting("IsErrorReportsGenerated", null);
                Host.Setting("IsCSVReportGeneratedForFAT32", null);
                Host.Setting("IsCSVReportGeneratedForexFAT", null);
            }
            // Reports land in a Reports folder under the current directory. An AllFiles CSV must
            // name the FAT32 Big.bin path.
            Assert.Contains(Directory.GetFiles("Reports", "* - AllFiles*.csv"), r => File.ReadAllText(r).Contains(Root("mbr-dynamic.vhdx", "FAT32") + @"\Docs\Sub\Big.bin"));
            string folders = Directory.GetFiles("Reports", "*Scan Report(Folders).csv").Single();
            // A line of the folder report starts with the folder's name followed by its full path.
            Assert.Contains("Docs," + Root("mbr-dynamic.vhdx", "exFAT") + @"\Docs,", File.ReadLines(folders));

            string[] reports = Directory.GetFiles("Reports", "*Scan Report(Failed Items).csv");
            Assert.NotEmpty(reports);
            // Every failed-items report starts with the header line "Name , Path , Message".
            Assert.All(reports, r => Assert.Equal("Name , Path , Message", File.ReadLines(r).First()));

            // A report named without a folder that is already there is numbered beside it.
            new CSVWriter("report.csv").Dispose();
            // The second writer to the same name produces report(1).csv, with the same header
            // line.
            new CSVWriter("report.csv").Dispose();
            Assert.Equal("Name , Path , Message", File.ReadLines("report(1).csv").First());
        }

        [Fact]
        public void FormattedScanOfAFatPartitionReportsTheFilesOfEarlierNtfsRecords()
        {
            // With cross-format support on, a formatted scan of the FAT partition also reports
            // files from earlier NTFS records under the NTFS root. The setting is put back to
            // "false" afterwards.
            Host.Setting("CrossFormatSupported", "true");
            try
            {
                Host host = Host.OpenVhdx(TestImages.PathOf("crossfat.vhdx"));
                host.Scan(ScanType.FormattedScan);

                string ntfs = Root("crossfat.vhdx", "NTFS");
                // The earlier NTFS Big.bin must keep its full size.
                Assert.Equal(TestImages.Content("Big.bin").Length, host.File(ntfs + @"\Docs\Sub\Big.bin").ActualSize);
                Assert.Contains(host.Files, f => f.FolderPath == ntfs + @"\ReadMe.txt");
            }
            finally
            {
                Host.Setting("CrossFormatSupported", "false");
            }
        }
    }
}
