// Stands in for the viewer program that loads these readers, which is not in this repository: it opens an image,
// listens to the reader's events, and prints what they give. It does the host's part and no more.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PrinoVex.VHDStorage;
using PrinoVex.VHDXStorage;
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;

namespace Viewer
{
    public static class Program
    {
        private static readonly List<SysFolder> Folders = new List<SysFolder>();
        private static readonly List<SysFile> Files = new List<SysFile>();
        private static bool _printing;

        public static int Main(string[] args)
        {
            // Words are the arguments not starting with "--": the image, the command and its
            // operands. The flags are tested later with args.Contains, so they may appear anywhere
            // on the line.
            List<string> words = args.Where(a => !a.StartsWith("--")).ToList();
            if (words.Count == 0)
            {
                Console.WriteLine("usage: Viewer IMAGE [scan | ls FOLDERPATH | get FILEPATH OUTFILE | find TEXT [FROM TO]] [--deep] [--lost]");
                return 1;
            }
            string image = Path.GetFullPath(words[0]);
            string command = words.Count > 1 ? words[1] : null;
            log4net.GlobalContext.Properties["WorkingDirectory"] = Directory.GetCurrentDirectory();
            try
            {
                if (!File.Exists(image))
                    throw new FileNotFoundException("no such file: " + image);

                StorageParams storageParams = new StorageParams();
                storageParams.FileSystemReaderParams.DriveFilePath = image;
                // Only a ".vhd" extension, in any case, selects VHDReader. Every other extension
                // goes to the VHDX factory.
                bool isVhd = Path.GetExtension(image).Equals(".vhd", StringComparison.OrdinalIgnoreCase);
                using (IStorageReader reader = isVhd ? new VHDReader(storageParams) : new VHDXReaderFactory().CreateInstance(storageParams))
                {
                    // A null partition list counts as a failed open. The using still disposes the
                    // reader when this throws.
                    if (reader.GetPartitions() == null)
                        throw new InvalidDataException(image + " open error.");
                    reader.ePartitionFound += partition => Print("partition " + Describe(partition), false);
                    // The folder and file handlers fill the lists whether or not anything is
                    // printed, because ls, find and get look items up in them by path.
                    reader.eFolderFound += folder => { Folders.Add(folder); Print("folder " + folder.FolderPath, folder.Deleted); };
                    reader.eFileFound += file => { Files.Add(file); Print("file " + file.FolderPath + " " + file.ActualSize, file.Deleted); };
                    reader.eUpdatePercent += percent => Print("progress " + percent + "%", false);

                    // With no command, the partitions are listed and nothing is scanned.
                    if (command == null)
                    {
                        foreach (PartitionInfo partition in reader.GetPartitions())
                            Console.WriteLine(Describe(partition));
                        return 0;
                    }

                    // While scanning, output appears only for "scan". For ls, find and get, the
                    // scan fills Folders and Files silently, and printing is turned on afterwards
                    // for the command's own events.
                    _printing = command == "scan";
                    // The --deep flag chooses DeepScan for a VHD and FormattedScan for any other
                    // image; without it the scan is NormalScan. The --lost flag is the second
                    // argument, and Temp is created under the current directory.
                    FSReaderScanParams scanParams = new FSReaderScanParams(args.Contains("--deep") ? (isVhd ? ScanType.DeepScan : ScanType.FormattedScan) : ScanType.NormalScan,
                                                                           args.Contains("--lost"), Path.Combine(Directory.GetCurrentDirectory(), "Temp"));
                    // Only the first partition is scanned.
                    scanParams.CurrentPartitionInfoToScan = reader.GetPartitions()[0];
                    reader.Scan(scanParams);
                    _printing = true;

                    if (command == "ls")
                    {
                        // Folders are matched on exact FolderPath. A missing operand makes
                        // words[2] throw, and that exception is reported by the catch below like
                        // any other error.
                        SysFolder folder = Folders.FirstOrDefault(f => f.FolderPath == words[2]) ?? throw new ArgumentException("no such folder: " + words[2]);
                        // The return value is not used; anything printed comes from the event
                        // handlers above.
                        reader.GetFolderFiles(folder.FolderID, folder.FolderPath);
                    }
                    else if (command == "find")
                    {
                        // Without FROM and TO no date filter applies; the reader still wants dates other than MinValue and MaxValue.
                        bool isDateFiltered = words.Count > 4;
                        ((VHDReader)reader).Search(new SearchReaderParams(Folders.Cast<object>().ToList(), words[2],
                            isDateFiltered ? SearchFilterType.SEARCH_FILTER_CREATED_DATE : SearchFilterType.SEARCH_FILTER_NONE,
                            isDateFiltered ? DateTime.Parse(words[3]) : DateTime.Today, isDateFiltered ? DateTime.Parse(words[4]) : DateTime.Today));
                    }
                    else if (command == "get")
                    {
                        // FirstOrDefault takes the first file the scan reported with that exact
                        // path, so a live and a deleted file with the same path give whichever
                        // came first.
                        SysFile file = Files.FirstOrDefault(f => f.FolderPath == words[2]) ?? throw new ArgumentException("no such file: " + words[2]);
                        // File.Create overwrites an existing output file.
                        using (FileStream output = File.Create(words[3]))
                        {
                            // A file's data comes in pieces until Read gives -1; data kept inside an NTFS record comes whole, at once.
                            byte[] buffer;
                            // A return of 0 also ends the loop, not only -1.
                            while (reader.Read(file.FileID, out buffer, 0, 0, file.FolderPath) > 0)
                            {
                                output.Write(buffer, 0, buffer.Length);
                                // This is checked after the write, so the single resident buffer
                                // is kept before the loop ends.
                                if (file.IsDataResident)
                                    break;
                            }
                        }
                    }
                }
                // This is reached only after the using block has disposed the reader.
                return 0;
            }
            catch (Exception ex)
            {
                // Every failure, including bad arguments, a missing image, or a folder or file not
                // found, ends here with only the message and exit code 1.
                Console.WriteLine("error: " + ex.Message);
                return 1;
            }
        }

        private static string Describe(PartitionInfo partition)
        {
            // The fields are joined by single spaces in a fixed order: label, file system, offset,
            // total space and the WMI label.
            return partition.PartitionLabel + " " + partition.FileSystemType + " " + partition.Offset + " " + partition.TotalSpace + " " + partition.PartitionLabelWMI;
        }

        private static void Print(string line, bool deleted)
        {
            // Deleted items get a " (deleted)" suffix. While _printing is false, events still
            // reach the lists but print nothing.
            if (_printing)
                Console.WriteLine(line + (deleted ? " (deleted)" : ""));
        }
    }
}
