/*
 * These tests write folders, files and data runs through the DataAccessLayerClass singleton, then
 * read them back by column index with the same casts the readers use, so they fix both the column
 * order and the column types. Each test runs in its own empty working directory with a new reader
 * id, so the constructor's CreateDataBase always makes a new database file. Dispose commits
 * whatever is pending and only then restores and deletes the directory.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using StorageDAL;
using TORTEZA.FileSystemItems;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// In this collection parallel runs are off, because the constructor changes the process-wide
    /// current directory.
    /// </summary>
    [Collection("WorkingDirectory")]
    public class DataAccessLayerTests : IDisposable
    {
        private const string FSReaderId = "fs-reader";
        /// <summary>
        /// The offset is passed as a string but read back as long 1048576.
        /// </summary>
        private const string PartitionOffset = "1048576";
        private static readonly DateTime Created = new DateTime(2023, 5, 17, 14, 3, 9);

        private readonly WorkingDirectory _workingDirectory = new WorkingDirectory();
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own id and therefore
        /// its own database file name.
        /// </summary>
        private readonly string _readerId = Guid.NewGuid().ToString();
        /// <summary>
        /// The instance is shared by every test, and flags such as m_isDataBaseExists keep whatever
        /// the last CreateDataBase call set.
        /// </summary>
        private readonly DataAccessLayerClass _dal = DataAccessLayerClass.Instance();
        /// <summary>
        /// File rows give back this id's "5" in column 5 and "1048576" in column 6; folder rows
        /// give them back in columns 3 and 5.
        /// </summary>
        private readonly FolderID _folderID = new FolderID(FSReaderId, PartitionOffset, "5");

        public DataAccessLayerTests()
        {
            _dal.CreateDataBase(ScanType.NormalScan, _readerId);
        }

        public void Dispose()
        {
            _dal.commitTransaction();
            _workingDirectory.Dispose();
        }

        [Fact]
        public void WritesFoldersFilesAndRunsAndReadsThemBackWithTheReadersCasts()
        {
            _dal.Insert(new SysFolder { Name = "Docs", FolderPath = @"\Disk\Docs", FolderID = _folderID, Attributes = 16, Created = Created, LastAccess = Created, Modified = Created });
            // Made last to first, so their Index order is the reverse of the run order.
            DataRunAttribute third = Run(30000, 100), second = Run(20000, 4096), first = Run(10000, 4096);
            // VMReaderStream holds the runs, and ReaderStream is a long that comes back unchanged
            // in column 16.
            SysFile nonResident = NewFile(40, "a.bin", new List<DataRunAttribute> { first, second, third }, 123456789L);
            SysFile resident = NewFile(41, "b.txt", 0x118L, 987654L);
            resident.IsDataResident = true;
            _dal.Insert(nonResident, null);
            _dal.Insert(resident);
            // This commit comes before the folder items and the queries, so they see the inserted
            // rows.
            _dal.commitTransaction();
            _dal.InsertIntoFolderItem(5);
            _dal.InsertIntoFolderItem(-100);

            // Only one folder is written, so it is the first row.
            DataRow folder = _dal.getAllFoldersFromDatabase().Tables[0].Rows[0];
            Assert.Equal((16, Created, false, 5L, 0L, 1048576L, FSReaderId, @"\Disk\Docs"), ((int)folder[0], (DateTime)folder[1], (bool)folder[2], (long)folder[3], (long)folder[4], (long)folder[5], (string)folder[6], (string)folder[7]));
            Assert.Equal((Created, Created, "Docs", "", true), ((DateTime)folder[8], (DateTime)folder[9], (string)folder[10], (string)folder[11], (bool)folder[12]));

            DataRowCollection files = _dal.getFolderFilesFromDataBase(_folderID, @"\Disk\Docs", PartitionOffset).Tables[0].Rows;
            Assert.Equal(2, files.Count);
            DataRow row = AssertFileRow(_dal.getFileFromDataBase(nonResident.FileID).Tables[0], nonResident);
            // Column 13 holds the Index of the run listed first, not the lowest Index: first was
            // created last.
            Assert.Equal(first.Index, (long)row[13]);
            // Column 17 is the string key under which the file's runs are stored.
            DataRowCollection runs = _dal.getDataRunAttributesFromDataBase((string)row[17]).Tables[0].Rows;
            Assert.Equal(3, runs.Count);
            DataRunAttribute[] expected = { first, second, third };
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal((expected[i].Index, 0L, expected[i].VCNOffset, 0L, expected[i].ClusterLength), ((long)runs[i][0], (long)runs[i][1], (long)runs[i][2], (long)runs[i][3], (long)runs[i][4]));
                // Runs come back in list order. Column 5 is the previous run's Index and column 6
                // the next one's, with -1 at the two ends.
                Assert.Equal((i == 0 ? -1 : expected[i - 1].Index, i == 2 ? -1 : expected[i + 1].Index, DataRunAttribute.Operation.None), ((long)runs[i][5], (long)runs[i][6], (DataRunAttribute.Operation)runs[i][7]));
            }

            row = AssertFileRow(_dal.getFileFromDataBase(resident.FileID, resident.FolderPath, PartitionOffset).Tables[0], resident);
            Assert.Equal(0x118L, (long)row[13]);
            // Looking up with path and no offset also finds exactly one row.
            Assert.Single(_dal.getFileFromDataBase(resident.FileID, resident.FolderPath).Tables[0].Rows);
        }

        [Fact]
        public void DeleteRemovesTheFileAndItsRunsOnly()
        {
            SysFile removed = NewFile(40, "a.bin", new List<DataRunAttribute> { Run(10000, 4096), Run(20000, 10) }, 1L);
            SysFile kept = NewFile(41, "b.bin", new List<DataRunAttribute> { Run(30000, 10) }, 2L);
            _dal.Insert(removed);
            _dal.Insert(kept);
            _dal.commitTransaction();
            // The runs key is read before the delete, because the file row is gone afterwards.
            string removedRuns = (string)_dal.getFileFromDataBase(removed.FileID).Tables[0].Rows[0][17];

            _dal.Delete(removed, null);
            _dal.commitTransaction();

            Assert.Empty(_dal.getFileFromDataBase(removed.FileID).Tables[0].Rows);
            Assert.Empty(_dal.getDataRunAttributesFromDataBase(removedRuns).Tables[0].Rows);
            // The other file keeps its single run.
            Assert.Single(_dal.getDataRunAttributesFromDataBase((string)_dal.getFileFromDataBase(kept.FileID).Tables[0].Rows[0][17]).Tables[0].Rows);
        }

        [Fact]
        public void ASecondScanOfTheSameReaderAndTypeFindsItsDatabaseInTheWorkingDirectory()
        {
            // The constructor's CreateDataBase made a new file named from the reader id and scan
            // type, so no database existed yet.
            Assert.False(_dal.m_isDataBaseExists);
            Assert.True(File.Exists(Path.Combine(_workingDirectory.Path, _readerId + "_NormalScan_SysData.sqlite")));

            _dal.CreateDataBase(ScanType.NormalScan, _readerId);
            Assert.True(_dal.m_isDataBaseExists);

            // A different scan type gives a different file name, so no existing database is found.
            _dal.CreateDataBase(ScanType.DeepScan, _readerId);
            Assert.False(_dal.m_isDataBaseExists);
        }

        private static DataRunAttribute Run(long diskOffset, long length)
        {
            // Index is not set here, and the tests read it back from these same objects.
            return new DataRunAttribute { VCNOffset = diskOffset, ClusterLength = length };
        }

        private SysFile NewFile(long nodeNumber, string name, object vmReaderStream, object readerStream)
        {
            // Distinct dates, one day apart, let the row checks tell Created, LastAccess and
            // Modified apart.
            return new SysFile
            {
                Name = name, FolderPath = @"\Disk\Docs\" + name, ActualSize = 8292, SizeOnDisk = 12288, Attributes = 32, Deleted = true,
                Created = Created, LastAccess = Created.AddDays(1), Modified = Created.AddDays(2),
                FileID = new FileID { FileNodeNumber = nodeNumber, ParentFolderID = _folderID },
                VMReaderStream = vmReaderStream, ReaderStream = readerStream
            };
        }

        /// <summary>
        /// The table's only row, cast as the readers cast it, against the file written.
        /// </summary>
        private static DataRow AssertFileRow(DataTable table, SysFile file)
        {
            // Assert.Single fails unless the table has exactly one row, and then returns it.
            DataRow row = Assert.Single(table.Rows.Cast<DataRow>());
            Assert.Equal((file.ActualSize, file.Attributes, file.Created, file.Deleted, file.FileID.FileNodeNumber, 5L, 1048576L, FSReaderId, file.FolderPath),
                ((long)row[0], (int)row[1], (DateTime)row[2], (bool)row[3], (long)row[4], (long)row[5], (long)row[6], (string)row[7], (string)row[8]));
            // Column 13 is skipped here because it differs between resident and non-resident
            // files; callers check it, along with column 17.
            Assert.Equal((file.IsDataResident, file.LastAccess, file.Modified, file.Name, "", file.SizeOnDisk, file.ReaderStream),
                ((bool)row[9], (DateTime)row[10], (DateTime)row[11], (string)row[12], (string)row[14], (long)row[15], row[16]));
            return row;
        }
    }
}
