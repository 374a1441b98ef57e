using TORTEZA.FileSystemItems;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace StorageDAL
{
    /// <summary>
    /// Single shared SQLite access object for partition, file, folder and data-run records.
    /// </summary>
    public class DataAccessLayerClass
    {
        private static DataAccessLayerClass DALInstance;

        private SQLiteConnection _sqliteConnectionInstance;

        public const string DatabaseFileName = "SysData.sqlite";

        private DataAccessLayerClass()
        {
            _sqliteConnectionInstance = null;
            DALInstance = null;
            _sqliteConnectionInstance = null;
        }

        /// <summary>
        /// The finalizer is the only place the connection is closed.
        /// </summary>
        ~DataAccessLayerClass()
        {
            if (_sqliteConnectionInstance != null)
                _sqliteConnectionInstance.Close();
        }

        public static DataAccessLayerClass Instance()
        {
            // The check and the assignment are not locked, so two threads calling this together
            // can each build an instance.
            if (DALInstance == null)
                DALInstance = new DataAccessLayerClass();
            return DALInstance;
        }

        /// <summary>
        /// Creates a database
        /// </summary>
        /// <returns></returns>
        public bool CreateDataBase()
        {
            bool status = false;

            //get the exact database file name
            string databaseFileName = GetDataBaseFileName();

            //check for the database existance
            bool dbExistenceStatus = File.Exists(databaseFileName);

            //create the connection instance used for the schema and later queries
            _sqliteConnectionInstance = new SQLiteConnection(GetDatabaseConnectionString());

            //if db does not exist create the database file and create db schema
            if (!dbExistenceStatus)
            {
                //create the database file
                SQLiteConnection.CreateFile(databaseFileName);

                //create the files
                CreateDatabaseSchema();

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
        public bool Insert(object instance)
        {
            bool status = false;

            string transactionQuery = null;
            SQLiteCommand cmdDefinition = null;

            if (instance is PartitionInfo)
            {
                cmdDefinition = new SQLiteCommand(_sqliteConnectionInstance);
                transactionQuery = GetQueryForInsertPartitionInfoTable(instance as PartitionInfo, cmdDefinition);
                cmdDefinition.CommandText = transactionQuery;
            }
            else if (instance is SysFile)
            {
                cmdDefinition = new SQLiteCommand(_sqliteConnectionInstance);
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
                transactionQuery = GetQueryForInsertDataRunAttributeTable(instance as DataRunAttribute);
                cmdDefinition = new SQLiteCommand(transactionQuery, _sqliteConnectionInstance);
            }

            // The row count is not used; an instance of any other type leaves cmdDefinition null,
            // and this call then throws.
            int result = cmdDefinition.ExecuteNonQuery();

            return status;
        }


        #region Methods to create Tables

        /// <summary>
        /// Gets the complete path of the database file
        /// </summary>
        /// <returns></returns>
        private string GetDataBaseFileName()
        {
            // Both this path and the connection string depend on the current working directory at
            // call time.
            return Directory.GetCurrentDirectory() + "\\" + DataAccessLayerClass.DatabaseFileName;
        }

        /// <summary>
        /// Connection string of the database
        /// </summary>
        /// <returns></returns>
        private string GetDatabaseConnectionString()
        {
            // The relative data source is resolved against the working directory, matching
            // GetDataBaseFileName.
            return "Data Source=" + DataAccessLayerClass.DatabaseFileName + ";Version=3;";
        }


        /// <summary>
        /// Creates the database schema
        /// </summary>
        private bool CreateDatabaseSchema()
        {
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
            }

            // Always returns false.
            return status;
        }
        #endregion

        #region CreatePartitionTable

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
        /// Fills the command's parameters as a side effect; each name must match a placeholder in
        /// the SQL returned below.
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
            command.Parameters.AddWithValue("@PartitionID", partitionInfo.PartitionID.PartitionIdOrOffset.ToString());
            command.Parameters.AddWithValue("@ReaderId", partitionInfo.PartitionID.ReaderId);
            command.Parameters.AddWithValue("@PartitionLabel", partitionInfo.PartitionLabel);
            command.Parameters.AddWithValue("@PartitionLabelWMI", partitionInfo.PartitionLabelWMI);
            command.Parameters.AddWithValue("@PartitionLetter", partitionInfo.PartitionLetter);
            command.Parameters.AddWithValue("@SectorsPerCluster", partitionInfo.SectorsPerCluster.ToString());
            command.Parameters.AddWithValue("@TotalSpace", partitionInfo.TotalSpace.ToString());

            // BootSector is not inserted, so that column is left NULL.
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
        /// Returns null when the file's stream is not a list of data runs, and the command then
        /// runs with no SQL text.
        /// </summary>
        private string GetQueryForInsertSysFileTable(SysFile currentFile, SQLiteCommand command)
        {
            if (currentFile.VMReaderStream != null && currentFile.VMReaderStream is List<DataRunAttribute>)
            {
                List<DataRunAttribute> dataRunList = currentFile.VMReaderStream as List<DataRunAttribute>;

                //read the next and the previous indexes 
                long prevIndex = -1;
                long nextIndex = -1;
                long tempPrevIndex = -1;
                long tempNextIndex = -1;

                int dataRunCount = dataRunList.Count;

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

                    // Links each run to its neighbours in list order, with -1 at both ends:
                    // indexes 5, 9, 12 give the middle run previous 5 and next 9 replaced by 12,
                    // so 5 and 12.
                    dataRunList[i].PreviousIndex = tempPrevIndex;
                    dataRunList[i].NextIndex = tempNextIndex;

                    // The built SQL text is thrown away here, so the data runs get their links but
                    // are not inserted.
                    GetQueryForInsertDataRunAttributeTable(dataRunList[i]);
                }

                command.Parameters.AddWithValue("@ActualSize", currentFile.ActualSize.ToString());
                command.Parameters.AddWithValue("@Attributes", currentFile.Attributes.ToString());
                // Dates are stored as text in the current culture's format.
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
                // An empty run list makes this index throw ArgumentOutOfRangeException.
                command.Parameters.AddWithValue("@DataRunAttributeStartIndex", dataRunList[0].Index.ToString());
                command.Parameters.AddWithValue("@ShortName", currentFile.ShortName);
                command.Parameters.AddWithValue("@SizeOnDisk", currentFile.SizeOnDisk.ToString());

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
                    "@SizeOnDisk)";
            }
            else
                return null;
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
            // The whole ParentFolderID object is stored as text, not a node number as in the file
            // table.
            command.Parameters.AddWithValue("@ParentFolderNodeNumber", currentFolder.ParentFolderID.ToString());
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
            // The values are joined into the SQL text instead of passed as parameters, unlike the
            // other inserts.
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
