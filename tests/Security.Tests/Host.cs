using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using PrinoVex.VHDStorage;
using PrinoVex.VHDXStorage;
using TORTEZA.FileSystemItems;
using TORTEZA.Storage;

namespace Security.Tests
{
    /// <summary>
    /// Does what the viewer program does with a storage reader: opens it, listens to its events, scans and reads.
    /// </summary>
    public sealed class Host
    {
        public readonly List<SysFolder> Folders = new List<SysFolder>();
        public readonly List<SysFile> Files = new List<SysFile>();
        public readonly IStorageReader Reader;

        public Host(IStorageReader reader)
        {
            Reader = reader;
            Reader.eFolderFound += folder => Folders.Add(folder);
            Reader.eFileFound += file => Files.Add(file);
        }

        public static Host OpenVhdx(string image)
        {
            return new Host(new VHDXReaderFactory().CreateInstance(Parameters(image)));
        }

        public static Host OpenVhd(string image)
        {
            return new Host(new VHDReader(Parameters(image)));
        }

        public static StorageParams Parameters(string image)
        {
            StorageParams storageParams = new StorageParams();
            storageParams.FileSystemReaderParams.DriveFilePath = image;
            return storageParams;
        }

        public bool Scan(ScanType scanType, bool isDeletedPartitionScan = false)
        {
            FSReaderScanParams scanParams = new FSReaderScanParams(scanType, isDeletedPartitionScan, Path.GetFullPath("Temp"));
            scanParams.CurrentPartitionInfoToScan = Reader.GetPartitions()[0];
            return Reader.Scan(scanParams);
        }

        public SysFolder Folder(string path)
        {
            return Folders.Single(f => f.FolderPath == path);
        }

        public SysFile File(string path)
        {
            return Files.Single(f => f.FolderPath == path);
        }

        /// <summary>
        /// Reads a file's data as the viewer does: pieces until Read gives -1, or all at once for data inside an NTFS record.
        /// </summary>
        public byte[] Read(SysFile file, bool withPath)
        {
            List<byte> content = new List<byte>();
            byte[] buffer;
            while ((withPath ? Reader.Read(file.FileID, out buffer, 0, 0, file.FolderPath) : Reader.Read(file.FileID, out buffer, 0, 0)) > 0)
            {
                content.AddRange(buffer);
                if (file.IsDataResident)
                    break;
            }
            return content.ToArray();
        }

        /// <summary>
        /// Sets an appSetting of the test host's configuration file; null removes it.
        /// </summary>
        public static void Setting(string key, string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings.Remove(key);
            if (value != null)
                configuration.AppSettings.Settings.Add(key, value);
            configuration.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }
}
