/*
 * Keeps scan results (partitions, files, folders and NTFS data runs) in one SQLite file per reader
 * and scan type in the current directory, and reads them back as DataSets. The shared instance
 * comes from Instance(), and CreateDataBase must run first because it sets the connection every
 * write and query uses. Writes join one transaction that opens lazily and stays open until
 * commitTransaction, which CreateDataBase and InsertIntoFolderItem(-100) call. A file's runs form
 * a linked list in DataRunAttribute through PreviousIndex and NextIndex; the file row keeps the
 * first run's index, and reads and deletes walk the list recursively.
 */
using TORTEZA.FileSystemItems;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;

namespace StorageDAL
{
    public class DataAccessLayerClass
    {
        /// <summary>
        /// The single shared instance; Instance() creates it on the first call and returns the same
        /// object on every later call.
        /// </summary>
        private static DataAccessLayerClass DALInstance;

        /// <summary>
        /// Replaced by each CreateDataBase call and null until the first one, so inserts and
        /// queries made before then fail.
        /// </summary>
        private SQLiteConnection _sqliteConnectionInstance;

        /// <summary>
        /// The transaction every write joins; null when none is open, which tells beginTransaction
        /// to open one and commitTransaction that there is nothing to commit.
        /// </summary>
        private SQLiteTransaction _sqliteTransaction;

        /// <summary>
        /// True when the database named in the last CreateDataBase was already there.
        /// </summary>
        public bool m_isDataBaseExists;

        /// <summary>
        /// Suffix shared by all database files; CreateDataBase puts the reader id and the scan type
        /// name in front of it.
        /// </summary>
        public const string DatabaseFileName = "SysData.sqlite";

        /// <summary>
        /// Private so that instances come only from Instance(); the null written to DALInstance
        /// here is replaced by the assignment in Instance right after construction.
        /// </summary>
        private DataAccessLayerClass()
        {
            _sqliteConnectionInstance = null;
            DALInstance = null;
            _sqliteConnectionInstance = null;
        }

        /// <summary>
        /// Closes the connection made by the last CreateDataBase, if any, when the instance is
        /// finalized.
        /// </summary>
        ~DataAccessLayerClass()
        {
            if (_sqliteConnectionInstance != null)
                _sqliteConnectionInstance.Close();
        }

        /// <summary>
        /// Lazily creates the shared instance; later calls return the same object, whatever
        /// database it currently has open.
        /// </summary>
        public static DataAccessLayerClass Instance()
        {
            if (DALInstance == null)
                DALInstance = new DataAccessLayerClass();
            return DALInstance;
        }

        /// <summary>
        /// Creates the database of one reader's scan of one type, or opens it if it is already there
        /// </summary>
        /// <returns></returns>
        public bool CreateDataBase(ScanType scanType, string readerId)
        {
            // Returns true only when the file was missing and this call created it along with its
            // schema; opening an existing database returns false.
            bool status = false;

            //what the last database still holds in its transaction is kept
            commitTransaction();

            // Example: reader id "R1" gives "R1_" + scanType.ToString() + "_SysData.sqlite", so
            // each reader and scan type pair gets its own file.
            string databaseName = readerId + "_" + scanType.ToString() + "_" + DataAccessLayerClass.DatabaseFileName;

            //get the exact database file name
            string databaseFileName = GetDataBaseFileName(databaseName);

            //check for the database existance
            bool dbExistenceStatus = File.Exists(databaseFileName);
            // Lets callers tell whether the database already held an earlier scan's rows; it is
            // set on every call, before the file might be created.
            m_isDataBaseExists = dbExistenceStatus;

            //create the connection instance used for the schema and later queries
            _sqliteConnectionInstance = new SQLiteConnection(GetDatabaseConnectionString(databaseName));

            //if db does not exist create the database file and create db schema
            if (!dbExistenceStatus)
            {
                //create the database file
                SQLiteConnection.CreateFile(databaseFileName);

                //create the files
                CreateDatabaseSchema();

                // CreateDatabaseSchema has already opened the connection on this path, so the
                // state check below skips a second Open, which would throw.
                status = true;
            }

            //open the instance if not opened
            if (_sqliteConnectionInstance.State != System.Data.ConnectionState.Open)
                _sqliteConnectionInstance.Open();

            return status;
        }



        /// <summary>
        /// Inserts to the database by checking the type of the instance
        /// </summary>
        /// <param name="instance"></param>
        /// <returns></returns>
        /// <param name="unused">The VHDX reader passes null.</param>
        public bool Insert(object instance, object unused = null)
        {
            // Dispatches on the runtime type of instance and returns true when the statement
            // changed at least one row. The write joins the shared transaction and stays
            // uncommitted until commitTransaction.
            bool status = false;

            string transactionQuery = null;
            SQLiteCommand cmdDefinition = null;

            // Opens the shared transaction only if none is open, so a whole batch of inserts
            // commits together.
            beginTransaction();

            if (instance is PartitionInfo)
            {
                cmdDefinition = new SQLiteCommand(_sqliteConnectionInstance);
                transactionQuery = GetQueryForInsertPartitionInfoTable(instance as PartitionInfo, cmdDefinition);
                cmdDefinition.CommandText = transactionQuery;
            }
            else if (instance is SysFile)
            {
                cmdDefinition = new SQLiteCommand(_sqliteConnectionInstance);
                // Building the file query first inserts the file's data runs through recursive
                // Insert calls, so the runs land in the same transaction before the file row.
                transactionQuery = GetQueryForInsertSysFileTable(instance as SysFile, cmdDefinition);
                cmdDefinition.CommandText = transactionQuery;
            }
            else if (instance is SysFolder)
            {
                cmdDefinition = new SQLiteCommand(_sqliteConnectionInstance);
                transactionQuery = GetQueryForInsertSysFolderTable(instance as SysFolder, cmdDefinition);
                cmdDefinition.CommandText = transactionQuery;
            }
            else if (instance is DataRunAttribute)
            {
                // Run values are numbers written straight into the SQL text, so this command needs
                // no parameters.
                transactionQuery = GetQueryForInsertDataRunAttributeTable(instance as DataRunAttribute);
                cmdDefinition = new SQLiteCommand(transactionQuery, _sqliteConnectionInstance);
            }

            // True when rows were written; an instance of any other type leaves cmdDefinition null,
            // and this call then throws.
            status = cmdDefinition.ExecuteNonQuery() > 0;
            // Only the command is disposed; the transaction and the connection stay open for the
            // next write.
            cmdDefinition.Dispose();

            return status;
        }

        /// <summary>
        /// Inserts run inside a transaction until this commits it; the next insert starts another
        /// </summary>
        public void commitTransaction()
        {
            // With no transaction open this only keeps the field null; after Commit the field is
            // cleared so the next write opens a new transaction.
            if (_sqliteTransaction != null)
                _sqliteTransaction.Commit();
            _sqliteTransaction = null;
        }

        /// <summary>
        /// Successive writes reuse the open transaction, so none of them is committed until
        /// commitTransaction runs.
        /// </summary>
        private void beginTransaction()
        {
            if (_sqliteTransaction == null)
                _sqliteTransaction = _sqliteConnectionInstance.BeginTransaction();
        }

        /// <summary>
        /// Removes the file's rows (its node number in its reader) and their data runs
        /// </summary>
        /// <param name="unused">The VHDX reader passes null.</param>
        public bool Delete(SysFile file, object unused = null)
        {
            // Joins the shared transaction, so the delete also stays uncommitted until
            // commitTransaction.
            beginTransaction();

            // Walks the run chains that start at the file's stored start index, deletes those
            // runs, then deletes the file rows. Resident files are left out of the chain walk
            // because their start index holds an MFT record offset, not a run index.
            SQLiteCommand command = new SQLiteCommand(GetQueryForDataRunChain("SELECT DataRunAttributeStartIndex FROM SysFile WHERE " + FileCondition + " AND IsDataResident = 0") +
                "DELETE FROM DataRunAttribute WHERE StartIndex IN (SELECT RunIndex FROM Chain);" +
                "DELETE FROM SysFile WHERE " + FileCondition, _sqliteConnectionInstance);
            // Path and partition are passed as null, so FileCondition's IS NULL branches match the
            // node number in that reader on any path and in any partition.
            AddFileParameters(command, file.FileID, null, null);

            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Marks the folder as holding items; -100 ends the marking and commits it
        /// </summary>
        public bool InsertIntoFolderItem(long folderNodeNumber)
        {
            // -100 is the value that commits the marks made so far instead of marking a folder; no
            // row is written for it.
            if (folderNodeNumber == -100)
            {
                commitTransaction();
                return true;
            }

            beginTransaction();

            // Matches on node number alone, so every folder with that number in this database is
            // marked, whatever its reader or partition.
            SQLiteCommand command = new SQLiteCommand("UPDATE SysFolder SET ContainItems = 1 WHERE FolderNodeNumber = @FolderNodeNumber", _sqliteConnectionInstance);
            command.Parameters.AddWithValue("@FolderNodeNumber", folderNodeNumber);

            return command.ExecuteNonQuery() > 0;
        }

        #region Methods to read the scan back

        // Rows hold the columns in the order the readers cast them: 0-16 as the SysFile table (16 ReaderStream), 17 the data-run start index as text
        private const string SelectSysFileQuery = "SELECT ActualSize, Attributes, Created, IsDeleted, FileNodeNumber, ParentFolderNodeNumber, PartitionID, IFNULL(ReaderID, ''), " +
            "IFNULL(FolderPath, ''), IsDataResident, LastAccess, Modified, IFNULL(Name, ''), DataRunAttributeStartIndex, IFNULL(ShortName, ''), SizeOnDisk, ReaderStream, " +
            "IFNULL(CAST(DataRunAttributeStartIndex AS TEXT), '') FROM SysFile WHERE ";

        // One file: its node number in its reader, and its path and partition when they are given
        private const string FileCondition = "FileNodeNumber = @FileNodeNumber AND ReaderID = @ReaderID AND (@FolderPath IS NULL OR FolderPath = @FolderPath) AND (@PartitionID IS NULL OR PartitionID = @PartitionID)";

        /// <summary>
        /// Returns every folder row of the open database across readers and partitions; IFNULL
        /// turns missing text into empty strings, so those columns can be cast to string.
        /// </summary>
        public DataSet getAllFoldersFromDatabase()
        {
            return GetDataSet(new SQLiteCommand("SELECT Attributes, Created, IsDeleted, FolderNodeNumber, ParentFolderNodeNumber, PartitionID, IFNULL(ReaderID, ''), IFNULL(FolderPath, ''), " +
                "LastAccess, Modified, IFNULL(Name, ''), IFNULL(ShortName, ''), ContainItems FROM SysFolder", _sqliteConnectionInstance));
        }

        /// <summary>
        /// The files whose parent is the folder, in the partition
        /// </summary>
        public DataSet getFolderFilesFromDataBase(FolderID folderID, string folderPath, string partitionIdOrOffset)
        {
            // Returns only direct children, the rows whose ParentFolderNodeNumber is the folder's
            // node number. The partition id arrives as text, and the BIGINT column's integer
            // affinity converts it for the comparison, so "5" matches a stored 5.
            SQLiteCommand command = new SQLiteCommand(SelectSysFileQuery + "ParentFolderNodeNumber = @ParentFolderNodeNumber AND PartitionID = @PartitionID", _sqliteConnectionInstance);
            command.Parameters.AddWithValue("@ParentFolderNodeNumber", folderID.FolderNodeNumber);
            command.Parameters.AddWithValue("@PartitionID", partitionIdOrOffset);

            return GetDataSet(command);
        }

        /// <summary>
        /// Matches the file by node number and reader, on any path and in any partition.
        /// </summary>
        public DataSet getFileFromDataBase(FileID fileID)
        {
            return getFileFromDataBase(fileID, null, null);
        }

        /// <summary>
        /// Narrows the match to one folder path, in any partition.
        /// </summary>
        public DataSet getFileFromDataBase(FileID fileID, string filePath)
        {
            return getFileFromDataBase(fileID, filePath, null);
        }

        /// <summary>
        /// A null path or partition drops that filter through FileCondition's IS NULL checks;
        /// several rows come back when the node number matches more than one row.
        /// </summary>
        public DataSet getFileFromDataBase(FileID fileID, string filePath, string partitionIdOrOffset)
        {
            SQLiteCommand command = new SQLiteCommand(SelectSysFileQuery + FileCondition, _sqliteConnectionInstance);
            AddFileParameters(command, fileID, filePath, partitionIdOrOffset);

            return GetDataSet(command);
        }

        /// <summary>
        /// The runs of the file whose first run has that index, in order
        /// </summary>
        public DataSet getDataRunAttributesFromDataBase(string startIndex)
        {
            // Joins the chain to the run rows and orders by Position, which gives the runs from
            // first to last. Example: runs 10, 11 and 12 with NextIndex 11, 12 and -1 give Chain
            // rows (10,0), (11,1) and (12,2). GROUP BY Position keeps one row per position when a
            // StartIndex has more than one row.
            SQLiteCommand command = new SQLiteCommand(GetQueryForDataRunChain("@StartIndex") + "SELECT StartIndex, LogicalVCNOffsetInCluster, VCNOffset, LogicalClusterLength, ClusterLength, " +
                "PreviousIndex, NextIndex, CAST(OffsetRealtiveToPreviousOperation AS BIGINT) FROM Chain JOIN DataRunAttribute ON StartIndex = RunIndex GROUP BY Position ORDER BY Position", _sqliteConnectionInstance);
            command.Parameters.AddWithValue("@StartIndex", startIndex);

            return GetDataSet(command);
        }

        /// <summary>
        /// Chain(RunIndex, Position): the runs from each given first run on, each run's NextIndex naming the next (-1 after the last)
        /// </summary>
        private string GetQueryForDataRunChain(string firstRunIndexes)
        {
            // firstRunIndexes is pasted into the SQL as written, so it can be a parameter name or
            // a subquery. The seed takes each first run at position 0; each recursive step follows
            // a run's NextIndex one position further and stops at a run whose NextIndex is -1.
            return "WITH RECURSIVE Chain(RunIndex, Position) AS (SELECT StartIndex, 0 FROM DataRunAttribute WHERE StartIndex IN (" + firstRunIndexes + ") " +
                "UNION SELECT DataRunAttribute.NextIndex, Chain.Position + 1 FROM DataRunAttribute JOIN Chain ON DataRunAttribute.StartIndex = Chain.RunIndex " +
                "WHERE DataRunAttribute.NextIndex <> -1) ";
        }

        private void AddFileParameters(SQLiteCommand command, FileID fileID, string filePath, string partitionIdOrOffset)
        {
            // ReaderID comes from the partition of the file's parent folder, the same place the
            // SysFile insert takes it from.
            command.Parameters.AddWithValue("@FileNodeNumber", fileID.FileNodeNumber);
            command.Parameters.AddWithValue("@ReaderID", fileID.ParentFolderID.PartitionID.ReaderId);
            // A null path or partition here makes FileCondition ignore that column.
            command.Parameters.AddWithValue("@FolderPath", filePath);
            command.Parameters.AddWithValue("@PartitionID", partitionIdOrOffset);
        }

        private DataSet GetDataSet(SQLiteCommand command)
        {
            // The adapter runs the query and puts the rows into the set's first table.
            DataSet dataSet = new DataSet();
            new SQLiteDataAdapter(command).Fill(dataSet);
            return dataSet;
        }

        #endregion


        #region Methods to create Tables

        /// <summary>
        /// Gets the complete path of the database file
        /// </summary>
        /// <returns></returns>
        private string GetDataBaseFileName(string databaseName)
        {
            // Resolves against the process's current directory, so a different working directory
            // points at a different set of database files.
            return Path.Combine(Directory.GetCurrentDirectory(), databaseName);
        }

        /// <summary>
        /// Connection string of the database
        /// </summary>
        /// <returns></returns>
        private string GetDatabaseConnectionString(string databaseName)
        {
            // DateTimeFormat=CurrentCulture matches how the inserts store dates, as
            // DateTime.ToString() text in the current culture.
            return "Data Source=" + databaseName + ";Version=3;DateTimeFormat=CurrentCulture;";
        }


        /// <summary>
        /// Creates the database schema
        /// </summary>
        private bool CreateDatabaseSchema()
        {
            // Creates the four tables, then adds ReaderStream and ContainItems with ALTER TABLE,
            // because the reads, the SysFile insert and the folder marking need those columns.
            bool status = false;

            string partitionInfo = GetQueryForCreatePartitionInfoTable();
            string sysFile = GetQueryForCreateSysFileTable();
            string sysFolder = GetQueryForCreateSysFolderTable();
            string dra = GetQueryForCreateDataRunAttributeTable();

            if (_sqliteConnectionInstance != null)
            {
                //create the tables by executing the queries
                _sqliteConnectionInstance.Open();

                SQLiteCommand cmd = new SQLiteCommand(partitionInfo, _sqliteConnectionInstance);

                int result = cmd.ExecuteNonQuery();

                cmd = new SQLiteCommand(sysFile, _sqliteConnectionInstance);

                result = cmd.ExecuteNonQuery();

                cmd = new SQLiteCommand(sysFolder, _sqliteConnectionInstance);

                result = cmd.ExecuteNonQuery();

                cmd = new SQLiteCommand(dra, _sqliteConnectionInstance);

                result = cmd.ExecuteNonQuery();

                //columns the readers read back that the tables above lack
                cmd = new SQLiteCommand("ALTER TABLE SysFile ADD COLUMN ReaderStream BIGINT;" +
                    "ALTER TABLE SysFolder ADD COLUMN ContainItems BOOLEAN DEFAULT 0", _sqliteConnectionInstance);

                // Both ALTER statements run from this one command; ContainItems starts at 0 for
                // every folder until InsertIntoFolderItem sets it.
                result = cmd.ExecuteNonQuery();
            }

            return status;
        }
        #endregion

        #region CreatePartitionTable

        /// <summary>
        /// Column list for partitions; PartitionID is BIGINT, so the text id the insert binds is
        /// stored as an integer when it reads as one.
        /// </summary>
        private string GetQueryForCreatePartitionInfoTable()
        {
            // BootSector,
            //BytesPerCluster,
            //BytesPerSectors,
            //DeviceID,
            //DeviceMediaType,
            //DeviceModel,
            //DeviceSize,
            //FileSystemType,
            //FreeSpace,
            //Offset,
            //OffsetInSectors,
            //PartitionID,
            //ReaderId,
            //PartitionLabel,
            //PartitionLabelWMI,
            //PartitionLetter,
            //SectorsPerCluster,
            //TotalSpace

            return "CREATE TABLE PartitionInfo(" +
                "BootSector BLOB," +
                "BytesPerCluster BIGINT," +
                "BytesPerSectors BIGINT," +
                "DeviceID TEXT," +
                "DeviceMediaType TEXT," +
                "DeviceModel TEXT," +
                "DeviceSize BIGINT," +
                "FileSystemType INT," +
                "FreeSpace BIGINT," +
                "Offset BIGINT," +
                "OffsetInSectors BIGINT," +
                "PartitionID BIGINT," +
                "ReaderId TEXT," +
                "PartitionLabel TEXT," +
                "PartitionLabelWMI TEXT," +
                "PartitionLetter TEXT," +
                "SectorsPerCluster BIGINT," +
                "TotalSpace BIGINT)";
        }

        /// <summary>
        /// Binds each property to a parameter and returns the matching INSERT. Numbers go in as
        /// strings, and the integer columns store them as integers. BootSector has no parameter, so
        /// that column stays NULL.
        /// </summary>
        private string GetQueryForInsertPartitionInfoTable(PartitionInfo partitionInfo, SQLiteCommand command)
        {
            command.Parameters.AddWithValue("@BytesPerCluster", partitionInfo.BytesPerCluster.ToString());
            command.Parameters.AddWithValue("@BytesPerSectors", partitionInfo.BytesPerSectors.ToString());
            command.Parameters.AddWithValue("@DeviceID", partitionInfo.DeviceID);
            command.Parameters.AddWithValue("@DeviceMediaType", partitionInfo.DeviceMediaType);
            command.Parameters.AddWithValue("@DeviceModel", partitionInfo.DeviceModel);
            command.Parameters.AddWithValue("@DeviceSize", partitionInfo.DeviceSize.ToString());
            command.Parameters.AddWithValue("@FileSystemType", ((int)partitionInfo.FileSystemType).ToString());
            command.Parameters.AddWithValue("@FreeSpace", partitionInfo.FreeSpace.ToString());
            command.Parameters.AddWithValue("@Offset", partitionInfo.Offset.ToString());
            command.Parameters.AddWithValue("@OffsetInSectors", partitionInfo.OffsetInSectors.ToString());
            // PartitionID takes PartitionIdOrOffset, the same value getFolderFilesFromDataBase
            // later compares against.
            command.Parameters.AddWithValue("@PartitionID", partitionInfo.PartitionID.PartitionIdOrOffset.ToString());
            command.Parameters.AddWithValue("@ReaderId", partitionInfo.PartitionID.ReaderId);
            command.Parameters.AddWithValue("@PartitionLabel", partitionInfo.PartitionLabel);
            command.Parameters.AddWithValue("@PartitionLabelWMI", partitionInfo.PartitionLabelWMI);
            command.Parameters.AddWithValue("@PartitionLetter", partitionInfo.PartitionLetter);
            command.Parameters.AddWithValue("@SectorsPerCluster", partitionInfo.SectorsPerCluster.ToString());
            command.Parameters.AddWithValue("@TotalSpace", partitionInfo.TotalSpace.ToString());

            return "INSERT INTO PartitionInfo(" +
                "BytesPerCluster," +
                "BytesPerSectors," +
                "DeviceID," +
                "DeviceMediaType," +
                "DeviceModel," +
                "DeviceSize," +
                "FileSystemType," +
                "FreeSpace," +
                "Offset," +
                "OffsetInSectors," +
                "PartitionID," +
                "ReaderId," +
                "PartitionLabel," +
                "PartitionLabelWMI," +
                "PartitionLetter," +
                "SectorsPerCluster," +
                "TotalSpace)" +
                "VALUES(" +
                "@BytesPerCluster," +
                "@BytesPerSectors," +
                "@DeviceID," +
                "@DeviceMediaType," +
                "@DeviceModel," +
                "@DeviceSize," +
                "@FileSystemType," +
                "@FreeSpace," +
                "@Offset," +
                "@OffsetInSectors," +
                "@PartitionID," +
                "@ReaderId," +
                "@PartitionLabel," +
                "@PartitionLabelWMI," +
                "@PartitionLetter," +
                "@SectorsPerCluster," +
                "@TotalSpace)";

        }

        #endregion

        #region CreateFileTable

        /// <summary>
        /// ReaderStream is added later by CreateDatabaseSchema's ALTER TABLE.
        /// DataRunAttributeStartIndex holds either the first run's index or the stream value of a
        /// file without a run list.
        /// </summary>
        private string GetQueryForCreateSysFileTable()
        {
            // ActualSize
            //Attributes
            //Created
            //Deleted
            //FileID.FileNodeNumber
            // FileID.ParentFolderID.FolderNodeNumber
            //FileID.ParentFolderID.PartitionID.PartitionIdOrOffset
            //FileID.ParentFolderID.PartitionID.ReaderId
            //FolderPath
            //IsDataResident
            // LastAccess
            //  Modified
            //  Name
            // DataRunAttribute(s) Start Index
            // ShortName
            //  SizeOnDisk

            return "CREATE TABLE SysFile(" +
                "ActualSize BIGINT," +
                "Attributes INT," +
                "Created DATETIME," +
                "IsDeleted BOOLEAN," +
                "FileNodeNumber BIGINT," +
                "ParentFolderNodeNumber BIGINT," +
                "PartitionID BIGINT," +
                "ReaderID TEXT," +
                "FolderPath TEXT," +
                "IsDataResident BOOLEAN," +
                "LastAccess DATETIME," +
                "Modified DATETIME," +
                "Name TEXT," +
                "DataRunAttributeStartIndex BIGINT," +
                "ShortName TEXT," +
                "SizeOnDisk BIGINT)";

        }

        /// <summary>
        /// Inserts the file's data runs first; a file whose stream is not a list of data runs (a resident
        /// NTFS file) keeps that stream, the offset of its data in its MFT record, as its start index.
        /// </summary>
        private string GetQueryForInsertSysFileTable(SysFile currentFile, SQLiteCommand command)
        {
            // Default start index is the stream object itself, used when it is not a run list;
            // AddWithValue binds it as it is, so null becomes NULL.
            object dataRunAttributeStartIndex = currentFile.VMReaderStream;

            if (currentFile.VMReaderStream != null && currentFile.VMReaderStream is List<DataRunAttribute>)
            {
                List<DataRunAttribute> dataRunList = currentFile.VMReaderStream as List<DataRunAttribute>;

                //read the next and the previous indexes 
                long prevIndex = -1;
                long nextIndex = -1;
                long tempPrevIndex = -1;
                long tempNextIndex = -1;

                int dataRunCount = dataRunList.Count;

                // Links each run to its neighbours by their Index values, with -1 at either end.
                // Example: runs with Index 10, 11 and 12 get (PreviousIndex, NextIndex) of (-1,
                // 11), (10, 12) and (11, -1).
                for (int i = 0; i < dataRunCount; i++)
                {
                    if (i == 0)
                        prevIndex = dataRunList[i].Index;
                    else
                        prevIndex = -1;
                    nextIndex = dataRunList[i].Index;

                    if (i - 1 >= 0)
                        tempPrevIndex = dataRunList[i - 1].Index;
                    else
                        tempPrevIndex = -1;

                    if (i + 1 < dataRunCount)
                        tempNextIndex = dataRunList[i + 1].Index;
                    else
                        tempNextIndex = -1;

                    // The links are written onto the run objects themselves, so the caller's list
                    // keeps them after the insert.
                    dataRunList[i].PreviousIndex = tempPrevIndex;
                    dataRunList[i].NextIndex = tempNextIndex;

                    // Recursive Insert: each run joins the same open transaction and is written
                    // before the file row.
                    Insert(dataRunList[i]);
                }

                // The file row points at the head of the chain, and reads follow NextIndex from
                // it; an empty run list throws here because there is no first run.
                dataRunAttributeStartIndex = dataRunList[0].Index;
            }

            command.Parameters.AddWithValue("@ActualSize", currentFile.ActualSize.ToString());
            command.Parameters.AddWithValue("@Attributes", currentFile.Attributes.ToString());
            command.Parameters.AddWithValue("@Created", currentFile.Created.ToString());
            command.Parameters.AddWithValue("@IsDeleted", (currentFile.Deleted ? 1 : 0).ToString());
            command.Parameters.AddWithValue("@FileNodeNumber", currentFile.FileID.FileNodeNumber.ToString());
            command.Parameters.AddWithValue("@ParentFolderNodeNumber", currentFile.FileID.ParentFolderID.FolderNodeNumber.ToString());
            command.Parameters.AddWithValue("@PartitionID", currentFile.FileID.ParentFolderID.PartitionID.PartitionIdOrOffset.ToString());
            command.Parameters.AddWithValue("@ReaderID", currentFile.FileID.ParentFolderID.PartitionID.ReaderId);
            command.Parameters.AddWithValue("@FolderPath", currentFile.FolderPath);
            command.Parameters.AddWithValue("@IsDataResident", (currentFile.IsDataResident ? 1 : 0).ToString());
            command.Parameters.AddWithValue("@LastAccess", currentFile.LastAccess.ToString());
            command.Parameters.AddWithValue("@Modified", currentFile.Modified.ToString());
            command.Parameters.AddWithValue("@Name", currentFile.Name);
            command.Parameters.AddWithValue("@DataRunAttributeStartIndex", dataRunAttributeStartIndex);
            command.Parameters.AddWithValue("@ShortName", currentFile.ShortName);
            command.Parameters.AddWithValue("@SizeOnDisk", currentFile.SizeOnDisk.ToString());
            // ReaderStream is not in the INSERT column list; the UPDATE after the INSERT sets it
            // on the row just inserted, which last_insert_rowid() finds.
            command.Parameters.AddWithValue("@ReaderStream", currentFile.ReaderStream);

            return "INSERT INTO SysFile(" +
            "ActualSize," +
            "Attributes," +
            "Created," +
            "IsDeleted," +
            "FileNodeNumber," +
            "ParentFolderNodeNumber," +
            "PartitionID," +
            "ReaderID," +
            "FolderPath," +
            "IsDataResident," +
            "LastAccess," +
            "Modified," +
            "Name," +
            "DataRunAttributeStartIndex," +
            "ShortName," +
            "SizeOnDisk)" +
            "VALUES(" +
                "@ActualSize," +
                "@Attributes," +
                "@Created," +
                "@IsDeleted," +
                "@FileNodeNumber," +
                "@ParentFolderNodeNumber," +
                "@PartitionID," +
                "@ReaderID," +
                "@FolderPath," +
                "@IsDataResident," +
                "@LastAccess," +
                "@Modified," +
                "@Name," +
                "@DataRunAttributeStartIndex," +
                "@ShortName," +
                "@SizeOnDisk);" +
            "UPDATE SysFile SET ReaderStream = @ReaderStream WHERE rowid = last_insert_rowid()";
        }
        #endregion

        #region CreateFolderTable

        private string GetQueryForCreateSysFolderTable()
        {
            //Attributes
            //Created
            //Deleted
            //FolderNodeNumber
            //FolderID.ParentFolderID.PartitionID.PartitionIdOrOffset
            // FolderID.ParentFolderID.PartitionID.ReaderId
            // FolderPath
            // LastAccess
            //Modified
            //Name
            //ShortName

            return "CREATE TABLE SysFolder(" +
                "Attributes INT," +
                "Created DATETIME," +
                "IsDeleted BOOLEAN," +
                "FolderNodeNumber BIGINT," +
                "ParentFolderNodeNumber BIGINT," +
                "PartitionID BIGINT," +
                "ReaderID TEXT," +
                "FolderPath TEXT," +
                "LastAccess DATETIME," +
                "Modified DATETIME," +
                "Name TEXT," +
                "ShortName TEXT)";
        }

        private string GetQueryForInsertSysFolderTable(SysFolder currentFolder, SQLiteCommand command)
        {
            command.Parameters.AddWithValue("@Attributes", currentFolder.Attributes.ToString());
            command.Parameters.AddWithValue("@Created", currentFolder.Created.ToString());
            command.Parameters.AddWithValue("@IsDeleted", (currentFolder.Deleted ? 1 : 0).ToString());
            command.Parameters.AddWithValue("@FolderNodeNumber", currentFolder.FolderID.FolderNodeNumber.ToString());
            // ParentFolderID is the parent folder's node number, as in the file table.
            command.Parameters.AddWithValue("@ParentFolderNodeNumber", currentFolder.ParentFolderID.ToString());
            // Partition and reader come from the folder's own FolderID, whereas the file insert
            // takes them from its parent folder's id.
            command.Parameters.AddWithValue("@PartitionID", currentFolder.FolderID.PartitionID.PartitionIdOrOffset.ToString());
            command.Parameters.AddWithValue("@ReaderID", currentFolder.FolderID.PartitionID.ReaderId);
            command.Parameters.AddWithValue("@FolderPath", currentFolder.FolderPath);
            command.Parameters.AddWithValue("@LastAccess", currentFolder.LastAccess.ToString());
            command.Parameters.AddWithValue("@Modified", currentFolder.Modified.ToString());
            command.Parameters.AddWithValue("@Name", currentFolder.Name);
            command.Parameters.AddWithValue("@ShortName", currentFolder.ShortName);

            return "INSERT INTO SysFolder(" +
                "Attributes," +
                "Created," +
                "IsDeleted," +
                "FolderNodeNumber," +
                "ParentFolderNodeNumber," +
                "PartitionID," +
                "ReaderID," +
                "FolderPath," +
                "LastAccess," +
                "Modified," +
                "Name," +
                "ShortName)" +
                "VALUES(" +
                    "@Attributes," +
                    "@Created," +
                    "@IsDeleted," +
                    "@FolderNodeNumber," +
                    "@ParentFolderNodeNumber," +
                    "@PartitionID," +
                    "@ReaderID," +
                    "@FolderPath," +
                    "@LastAccess," +
                    "@Modified," +
                    "@Name," +
                    "@ShortName)";
        }


        #endregion

        #region CreateDataRunAttributeTable

        /// <summary>
        /// OffsetRealtiveToPreviousOperation is an INT column here;
        /// getDataRunAttributesFromDataBase casts it to BIGINT when it reads it back.
        /// </summary>
        private string GetQueryForCreateDataRunAttributeTable()
        {
            //Index
            //LogicalVCNOffsetInCluster
            //VCNOffset
            //LogicalClusterLength
            //ClusterLength
            //PreviousIndex
            //NextIndex
            //OffsetRealtiveToPreviousOperation

            return "CREATE TABLE DataRunAttribute(" +
                "StartIndex BIGINT," +
                "LogicalVCNOffsetInCluster BIGINT," +
                "VCNOffset BIGINT," +
                "LogicalClusterLength BIGINT," +
                "ClusterLength BIGINT," +
                "PreviousIndex BIGINT," +
                "NextIndex BIGINT," +
                "OffsetRealtiveToPreviousOperation INT)";
        }


        private string GetQueryForInsertDataRunAttributeTable(DataRunAttribute dataRunAttribute)
        {
            // Values are inlined with ToString instead of bound, so this command carries no
            // parameters; the last value is cast to int first, so its numeric value is what gets
            // stored.
            return "INSERT INTO DataRunAttribute(" +
                "StartIndex," +
                "LogicalVCNOffsetInCluster," +
                "VCNOffset," +
                "LogicalClusterLength," +
                "ClusterLength," +
                "PreviousIndex," +
                "NextIndex," +
                "OffsetRealtiveToPreviousOperation)" +
                "VALUES(" +
                    dataRunAttribute.Index.ToString() + "," +
                    dataRunAttribute.LogicalVCNOffsetInCluster.ToString() + "," +
                    dataRunAttribute.VCNOffset.ToString() + "," +
                    dataRunAttribute.LogicalClusterLength.ToString() + "," +
                    dataRunAttribute.ClusterLength.ToString() + "," +
                    dataRunAttribute.PreviousIndex.ToString() + "," +
                    dataRunAttribute.NextIndex.ToString() + "," +
                    ((int)dataRunAttribute.OffsetRealtiveToPreviousOperation).ToString() + ")";
        }

        

        #endregion

    }
}
