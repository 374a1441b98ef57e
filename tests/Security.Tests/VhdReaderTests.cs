/*
 * Drives the VHD reader through a Host built on each test image. It checks the partition lists of
 * MBR, GPT and lost-partition disks, a raw read across 24 MiB of a dynamic image, normal and deep
 * scans with file reads, folder browsing and search. Each test opens its own Host. Expected paths,
 * file systems and files come from the static helpers of VhdxReaderTests, so both readers are held
 * to one volume layout. Being in the "WorkingDirectory" collection keeps these tests from running
 * in parallel with the other tests of that collection.
 */
using System;
using System.Linq;
using PrinoVex;
using PrinoVex.VHDStorage;
using TORTEZA.FileSystemItems;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The jobs of the VHD reader, which the viewer program builds itself, on the images images.sh makes.
    /// </summary>
    [Collection("WorkingDirectory")]
    public class VhdReaderTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new class instance for every test case, so each test gets its own
        /// WorkingDirectory, which Dispose releases afterwards.
        /// </summary>
        private readonly WorkingDirectory _workingDirectory = new WorkingDirectory();

        public void Dispose()
        {
            _workingDirectory.Dispose();
        }

        [Theory]
        [InlineData("mbr-dynamic.vhd")]
        [InlineData("mbr-fixed.vhd")]
        public void OpensFixedAndDynamicDisksWithTheirPartitions(string image)
        {
            // Fixed and dynamic images must yield the same partition list, so the block layout of
            // the image does not change what the table gives.
            PartitionInfo[] partitions = Host.OpenVhd(TestImages.PathOf(image)).Reader.GetPartitions();

            Assert.Equal(new[] { FileSystemType.FAT32X, FileSystemType.NTFS, FileSystemType.FAT16, FileSystemType.exFAT }, partitions.Select(p => p.FileSystemType));
            // Offsets are compared in whole MiB by integer division: the NTFS partition at
            // 42991616 bytes gives 42991616 / 1048576 = 41.
            Assert.Equal(new long[] { 1, 41, 57, 73 }, partitions.Select(p => p.Offset / (1024 * 1024)));
            // Each partition is labelled with the image's file name, which Root also uses as the
            // first path segment.
            Assert.All(partitions, p => Assert.Equal(image, p.PartitionLabel));
        }

        [Fact]
        public void OpensGptDisksWithTheirPartitionsOnceAndScansThem()
        {
            Host host = Host.OpenVhd(TestImages.PathOf("gpt.vhd"));
            PartitionInfo[] partitions = host.Reader.GetPartitions();

            Assert.Equal(new[] { FileSystemType.FAT32, FileSystemType.NTFS, FileSystemType.exFAT }, partitions.Select(p => p.FileSystemType));
            Assert.Equal(new long[] { 40, 16, 16 }, partitions.Select(p => p.TotalSpace / (1024 * 1024)));
            // No GPT partition carries a PartitionLabelWMI, unlike the recovered partitions of
            // lost.vhd.
            Assert.All(partitions, p => Assert.Null(p.PartitionLabelWMI));

            host.Scan(ScanType.NormalScan);
            // The read goes through the exFAT volume to a file two folders deep, e.g.
            // \gpt.vhd\Partition(exFAT)\Docs\Sub\Big.bin.
            Assert.Equal(TestImages.Content("Big.bin"), host.Read(host.File(VhdxReaderTests.Root("gpt.vhd", "exFAT") + @"\Docs\Sub\Big.bin"), true));
        }

        [Fact]
        public void OpensThePartitionsAfterAnEmptyEntryAndFindsTheLostOnes()
        {
            PartitionInfo[] partitions = Host.OpenVhd(TestImages.PathOf("lost.vhd")).Reader.GetPartitions();

            // Partitions from the table come first with a null WMI label, then the recovered ones
            // tagged "Lost-Partition", so the list follows discovery rather than offset order.
            Assert.Equal(new[] { (FileSystemType.FAT32X, 1L, null), (FileSystemType.FAT16, 57L, null), (FileSystemType.NTFS, 41L, "Lost-Partition"), (FileSystemType.exFAT, 73L, "Lost-Partition") },
                partitions.Select(p => (p.FileSystemType, p.Offset / (1024 * 1024), p.PartitionLabelWMI)));
            // 16 * 1024 * 1024 = 16777216 bytes, the full size of the recovered exFAT partition.
            Assert.Equal(16 * 1024 * 1024, partitions[3].TotalSpace);
        }

        [Fact]
        public void ReadsTheDiskAcrossABlockOfADynamicImage()
        {
            // The 8192-byte read starts 4096 bytes before the 24 MiB mark. The first half must
            // equal boundary.bin, and the half from 24 MiB onwards must be zeros.
            Assert.True(Host.OpenVhd(TestImages.PathOf("mbr-dynamic.vhd")).Reader.GetDataBufferFromDiskOffset(24 * 1024 * 1024 - 4096, out byte[] data, 8192));
            Assert.Equal(TestImages.Content("boundary.bin").Concat(new byte[4096]), data);
        }

        [Fact]
        public void GivesNoPartitionsForWhatIsNotAVhd()
        {
            // A VHDX file handed to the VHD opener does not throw here; the reader's GetPartitions
            // returns null instead.
            Assert.Null(Host.OpenVhd(TestImages.PathOf("mbr-dynamic.vhdx")).Reader.GetPartitions());
        }

        [Theory]
        [InlineData("mbr-dynamic.vhd")]
        [InlineData("mbr-fixed.vhd")]
        public void ScansBrowsesAndReadsEveryVolume(string image)
        {
            Host host = Host.OpenVhd(TestImages.PathOf(image));
            host.Scan(ScanType.NormalScan);
            VhdxReaderTests.AssertEveryVolumeListed(host, image);

            foreach (string fileSystem in VhdxReaderTests.FileSystems)
            {
                string root = VhdxReaderTests.Root(image, fileSystem);
                foreach ((string path, string name) in VhdxReaderTests.FilesOnEveryVolume)
                {
                    SysFile file = host.File(root + @"\" + path);
                    // Both values of Read's flag must return the same bytes for every file on
                    // every volume.
                    Assert.Equal(TestImages.Content(name), host.Read(file, true));
                    Assert.Equal(TestImages.Content(name), host.Read(file, false));
                }
            }

            foreach (string fileSystem in VhdxReaderTests.FileSystems)
            {
                string root = VhdxReaderTests.Root(image, fileSystem);
                SysFolder docs = host.Folder(root + @"\Docs");
                // GetFolderFiles reports its results into host.Files, so the list is emptied first
                // to hold only what this call adds.
                host.Files.Clear();
                host.Reader.GetFolderFiles(docs.FolderID, docs.FolderPath);
                // An ordinal sort makes the check independent of report order. Only the two direct
                // children of Docs are expected, not Sub\Big.bin.
                Assert.Equal(new[] { root + @"\Docs\Long File Name.txt", root + @"\Docs\Notes.txt" }, host.Files.Select(f => f.FolderPath).OrderBy(p => p, StringComparer.Ordinal));
                Assert.Equal(2, host.Reader.GetFiles(host.Files.Select(f => f.FileID).ToArray()).Length);
            }
        }

        [Fact]
        public void DeepScanReportsDeletedEntriesAndCarvedFiles()
        {
            Host host = Host.OpenVhd(TestImages.PathOf("mbr-dynamic.vhd"));
            host.Scan(ScanType.DeepScan);
            // A deep scan also lists the NTFS entry Gone.txt, marked as deleted.
            Assert.True(host.File(VhdxReaderTests.Root("mbr-dynamic.vhd", "NTFS") + @"\Gone.txt").Deleted);

            Host raw = Host.OpenVhd(TestImages.PathOf("raw.vhd"));
            raw.Scan(ScanType.DeepScan);
            // Files carved from an image with no partitions go under the default label, then
            // Partition(RAW)\Raw Files\ and a folder per file type.
            string rawFiles = @"\" + Common.DefaultPartitionLabel + @"\Partition(RAW)\Raw Files\";
            // The carved SQLite file must be found exactly once, and its size must equal the
            // source file's length.
            Assert.Equal(TestImages.Content("carved.sqlite").Length, raw.Files.Single(f => f.FolderPath.StartsWith(rawFiles + @"SQLITE\")).ActualSize);
            SysFile bmp = raw.Files.Single(f => f.FolderPath.StartsWith(rawFiles + @"BMP\"));
            Assert.Equal(TestImages.Content("carved.bmp"), raw.Read(bmp, true));
            Assert.Equal(TestImages.Content("carved.bmp"), raw.Read(bmp, false));
        }


        [Fact]
        public void SearchFindsFilesByNameAndByCreatedDate()
        {
            Host host = Host.OpenVhd(TestImages.PathOf("mbr-dynamic.vhd"));
            host.Scan(ScanType.NormalScan);
            // Search is called on the concrete VHDReader, over every folder the scan produced.
            VHDReader reader = (VHDReader)host.Reader;
            object[] folders = host.Folders.Cast<object>().ToArray();

            host.Files.Clear();
            // The substring "otes" matches only Notes.txt, once on each of the four volumes,
            // giving 4.
            reader.Search(new SearchReaderParams(folders.ToList(), "otes", SearchFilterType.SEARCH_FILTER_NONE, DateTime.Today, DateTime.Today));
            Assert.Equal(4, host.Files.Count);
            Assert.All(host.Files, f => Assert.Equal("Notes.txt", f.Name));

            host.Files.Clear();
            // A window from yesterday to tomorrow must still take in Long File Name.txt, and every
            // hit must end in .txt.
            reader.Search(new SearchReaderParams(folders.ToList(), ".txt", SearchFilterType.SEARCH_FILTER_CREATED_DATE, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1)));
            Assert.Contains(host.Files, f => f.Name == "Long File Name.txt");
            Assert.All(host.Files, f => Assert.EndsWith(".txt", f.Name));

            host.Files.Clear();
            // A window in 2001 matches no file, so the result is empty.
            reader.Search(new SearchReaderParams(folders.ToList(), ".txt", SearchFilterType.SEARCH_FILTER_CREATED_DATE, new DateTime(2001, 1, 1), new DateTime(2002, 1, 1)));
            Assert.Empty(host.Files);
        }
    }
}
