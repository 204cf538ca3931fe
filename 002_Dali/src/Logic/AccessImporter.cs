/*
 * Copies DALI controller configurations between legacy Access (.mdb) files and the application's
 * own data store, in both directions. Import opens one .mdb through the Jet OLE DB provider and
 * checks the Groups table schema. It then reads the Project row into a ControllerInfo and replaces
 * the controller's stored details table by table inside a TransactionScope. Export fills each
 * Access table with a fixed number of slot rows under one OleDb transaction, creating the file
 * from an embedded template when needed. The three batch methods share a lock flag so only one
 * batch runs at a time, and each throws one DaliException that gathers every per-item failure. The
 * per-table helpers open no connections of their own; they use the _oleDbConnection,
 * _oleDbTransaction and _db fields that Import or Export set just before calling them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Lorsalix.App.Common;
using Lorsalix.App.Common.Loggers;
using Dali.Common;
using Dali.Data;
using AutoMapper;
using Profile = Dali.Data.Profile;

namespace Dali.Logic
{
    public class AccessImporter
    {
        /// <summary>
        /// Jet 4.0 OLE DB connection template; {0} receives the full .mdb path built with
        /// Path.Combine. The Jet 4.0 provider is available only to 32-bit processes, so the host
        /// must run as 32-bit for any of these connections to open.
        /// </summary>
        private const string OLEDB_CONNECTION_STRING = "Provider=Microsoft.JET.OLEDB.4.0;Data Source={0};User Id=admin;Password=;";

        /// <summary>
        /// Data context used by every Import* helper to queue inserts and call SubmitChanges. It is
        /// assigned inside Import's using block and disposed when that block ends, so the import
        /// helpers only work while Import is running.
        /// </summary>
        private DALIBuildings _db;
        /// <summary>
        /// Access connection shared by the import and export helpers. Import and Export each assign
        /// it in a using statement, so after either returns, the field still refers to a disposed
        /// connection until the next call replaces it.
        /// </summary>
        private OleDbConnection _oleDbConnection;
        /// <summary>
        /// Transaction begun by Export and passed to every export command. ADO.NET rejects a
        /// command on a connection with a pending local transaction unless the command carries that
        /// transaction. Import does not set this field.
        /// </summary>
        private OleDbTransaction _oleDbTransaction;
        private bool _IsProcessing; // Single ImportAll processing at any given time
        /// <summary>
        /// Set by TryStop, possibly from another thread, and polled between files by ImportAll's
        /// loop. Each batch method clears it at the start, so a TryStop issued before a batch
        /// begins has no effect on that batch.
        /// </summary>
        private bool _ShouldStop;
        /// <summary>
        /// Decided per controller by DetectDeviceInfoOffset before the export helpers run. When
        /// true, ExportDevices and ExportPoints write device ids one higher than stored, so a
        /// stored device 0 becomes Access ID 1.
        /// </summary>
        private bool _ShouldOffsetDeviceInfoIndex;
        /// <summary>
        /// Guards only the check-and-set of _IsProcessing in TryLock and the reset in Unlock; the
        /// import and export work itself runs outside this lock.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Number of .mdb files or controllers the current batch will attempt. It is set once
        /// before the loop, so a progress display can compare it with TotalDatabaseProcessed.
        /// </summary>
        public int TotalDatabaseFound { get; protected set; }
        /// <summary>
        /// Incremented at the start of each item, before its outcome is known. It therefore
        /// includes failures and, in ImportAll, files skipped as already imported.
        /// </summary>
        public int TotalDatabaseProcessed { get; protected set; }
        /// <summary>
        /// Incremented only when Import or Export returns true; each batch returns true only when
        /// this equals TotalDatabaseProcessed.
        /// </summary>
        public int TotalDatabaseProcessedSuccessfuly { get; protected set; }


        /// <summary>
        /// Claims the single processing slot in one locked step: it sets _IsProcessing and returns
        /// true when no batch is running, and returns false otherwise. Every caller that gets true
        /// must reach Unlock, which is why each batch method calls Unlock from a finally block.
        /// </summary>
        private bool TryLock()
        {
            lock (this.syncRoot)
            {
                if (!this._IsProcessing)
                {
                    this._IsProcessing = true;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Releases the slot taken by TryLock. Calling it without holding the slot just leaves the
        /// flag false.
        /// </summary>
        private void Unlock()
        {
            lock (this.syncRoot)
            {
                this._IsProcessing = false;
            }
        }

        /// <summary>
        /// Requests a cooperative stop. Only ImportAll's while condition reads the flag, and only
        /// between files, so the file being imported at that moment still finishes.
        /// </summary>
        public void TryStop()
        {
            _ShouldStop = true;
        }

        /// <summary>
        /// Imports every .mdb in directoryPath as a new controller and returns the ones that
        /// succeeded. It returns false without an error when the folder does not exist, and true
        /// when every processed file succeeded. Otherwise it throws one DaliException listing
        /// numbered failures, whose severity flag is true only when nothing succeeded. The out list
        /// is assigned after the lock is taken, so a caller that gets the "simultaneously"
        /// exception has no list.
        /// </summary>
        public bool ImportAll(string directoryPath, bool forceImport, out IList<ControllerInfo> controllersImported)
        {
            // Stays true unless some but not all files succeed. It also stays true on the
            // catch-all paths below, so directory and unknown errors are reported as severe.
            bool isSeverity = true;
            int errorCount = 0;
            StringBuilder errorMessages = new StringBuilder();

            _ShouldStop = false;
            // The lock is taken before the try, so a refused lock does not run the finally's
            // Unlock and release the slot held by another batch.
            if (!TryLock())
            {
                throw new DaliException("Can not start process simultaneously.", true);
            }

            controllersImported = new List<ControllerInfo>();

            try
            {
                // Returning from inside the try still runs the finally, so the lock is released.
                // No message is added, so the method returns false instead of throwing.
                if (!Directory.Exists(directoryPath)) return false;
                var directoryInfo = new DirectoryInfo(directoryPath);
                // Only the top level of the folder is searched; GetFiles with a pattern and no
                // SearchOption does not descend into subfolders.
                FileInfo[] systemFolders = directoryInfo.GetFiles("*.mdb");
                // The blank template is dropped only when other .mdb files exist, so a folder
                // whose only file is dali_blank.mdb still has it imported.
                if (systemFolders.Count() > 1)
                {
                    systemFolders = systemFolders.Where(fi => fi.Name != "dali_blank.mdb").ToArray();
                }

                // The counters restart on every call. With five files after filtering, the loop
                // runs until TotalDatabaseProcessed reaches 5 or a stop is requested.
                TotalDatabaseFound = systemFolders.Count();
                TotalDatabaseProcessedSuccessfuly = 0;
                TotalDatabaseProcessed = 0;
                // The processed counter doubles as the array index, so after a stop request
                // TotalDatabaseProcessed equals the number of files actually visited.
                while (TotalDatabaseProcessed < TotalDatabaseFound && !_ShouldStop)
                {
                    // extract siteId from filename > siteId.mdb
                    var file = systemFolders[TotalDatabaseProcessed];
                    string dbName = file.Name;
                    // Counted before the already-imported check, so a skipped file raises
                    // TotalDatabaseProcessed without raising the success count.
                    TotalDatabaseProcessed++;

                    // A file whose name is already recorded against a controller is skipped unless
                    // forceImport is set. A forced file still goes through Import as a new
                    // controller, so ImportControllerInfo rejects it if its AltSiteID is already
                    // stored.
                    if (forceImport || ControllerInfo.FindByDatabaseName(dbName) == null)
                    {
                        try
                        {
                            // Only the file name is set here; ImportControllerInfo fills the
                            // identity, network and location fields from the file's Project row.
                            var controller = new ControllerInfo { Controllerdb = file.Name };
                            // isNewController and overrideControllerInfo are both true. The
                            // controller must not exist yet, and every Project field, including
                            // ControllerId and SiteId, is copied onto this fresh object.
                            var isSuccessful = Import(controller, directoryPath, true, true);
                            if (isSuccessful)
                            {
                                TotalDatabaseProcessedSuccessfuly++;
                                controllersImported.Add(controller);
                            }
                            else
                            {
                                // Import returned false without throwing, which happens when the
                                // Project table has no row or a table copy failed. The
                                // pre-incremented errorCount numbers messages from 1, for example
                                // "2. Fail to import 'a.mdb'.".
                                errorMessages.AppendLine(string.Format("{0}. Fail to import '{1}'.", ++errorCount, dbName));
                            }
                        }
                        catch (DaliException ex)
                        {
                            // Import wraps unexpected errors in DaliException(true). A message of
                            // exactly "Unknown Error" is treated as carrying no useful reason, so
                            // the Reason suffix is left off.
                            string message = (ex.Message == "Unknown Error")
                                                 ? string.Format("{0}. Fail to import '{1}'.", ++errorCount, dbName)
                                                 : string.Format("{0}. Fail to import '{1}'. Reason: {2}.", ++errorCount, dbName, ex.Message);

                            errorMessages.AppendLine(message);
                        }
                    }
                }

                // The header goes in after the loop. Both NewLine inserts go to position 0 first
                // and the header is then inserted in front of them, giving header, blank line,
                // then the numbered lines. Example: with 3 processed and 1 succeeded, the warning
                // header is used and severity is false; with 0 succeeded, it is "Import failed."
                // and severity is true.
                if (TotalDatabaseProcessed != TotalDatabaseProcessedSuccessfuly)
                {
                    isSeverity = (TotalDatabaseProcessedSuccessfuly == 0);
                    errorMessages.Insert(0, Environment.NewLine);
                    errorMessages.Insert(0, Environment.NewLine);
                    errorMessages.Insert(0, isSeverity ? "Import failed." : "Import completed with the following warning(s):");
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                // The folder can disappear between the Exists check and GetFiles, and that case
                // gets its own message. Any other unexpected failure is logged and reduced to
                // "Unknown Error".
                DaliLogger.Error("Error in ImportAll()", ex);
                errorMessages.AppendLine("Directory path can not be found.");
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error in ImportAll()", ex);
                errorMessages.AppendLine("Unknown Error");
            }
            finally
            {
                Unlock();
            }

            // Thrown only after the finally has released the lock, so this exception never leaves
            // the slot held.
            if (errorMessages.Length > 0)
            {
                throw new DaliException(errorMessages.ToString(), isSeverity);
            }

            // Reached only when no message was collected. That means every processed file
            // succeeded, or no file was processed at all, as in an empty folder.
            return TotalDatabaseProcessed == TotalDatabaseProcessedSuccessfuly;
        }

        /// <summary>
        /// Re-imports details for existing controllers from their .mdb files in folderPath.
        /// Controllers without a database name are first matched to unused files by AltSiteID, and
        /// any still without a name are left out of the batch and of all counts. Each remaining
        /// controller is imported with isNewController false, so its file's AltSiteID must already
        /// be stored. Error reporting and the return value follow the same rules as ImportAll.
        /// </summary>
        public bool ImportControllers(IList<ControllerInfo> controllers, string folderPath, bool overrideControllerInfo, out IList<ControllerInfo> controllersImported)
        {
            bool isSeverity = true;
            int errorCount = 0;
            StringBuilder errorMessages = new StringBuilder();

            _ShouldStop = false;
            controllersImported = new List<ControllerInfo>();

            // Checked before taking the lock, so an invalid path throws without touching
            // _IsProcessing.
            if (!Directory.Exists(folderPath))
            {
                throw new DaliException(string.Format("Data Folder is not a valid path: '{0}'", folderPath), true);
            }

            if (!TryLock())
            {
                throw new DaliException("Can not start process simultaneously.", true);
            }

            try
            {
                // Changes the caller's controller objects by filling in Controllerdb. That change
                // stays in memory even if the import later fails.
                this.TryPrimeFileInfo(controllers, folderPath);

                // Controllers still without a file after priming are dropped here and appear
                // neither in the counts nor in the error list.
                var filteredControllers = controllers
                                        .Where(c => !string.IsNullOrEmpty(c.Controllerdb))
                                        .ToList();

                // Set after filtering, so the progress total counts only controllers that will
                // actually be attempted.
                TotalDatabaseFound = filteredControllers.Count();
                TotalDatabaseProcessed = 0;
                TotalDatabaseProcessedSuccessfuly = 0;

                foreach (var controller in filteredControllers)
                {
                    try
                    {
                        TotalDatabaseProcessed++;

                        // A false result adds no message here, unlike in ImportAll. The
                        // processed/successful mismatch still adds the header below, so the caller
                        // can receive an exception whose text is only the header.
                        var isSuccessful = Import(controller, folderPath, false, overrideControllerInfo);
                        if (isSuccessful)
                        {
                            TotalDatabaseProcessedSuccessfuly++;
                            controllersImported.Add(controller);
                        }
                    }
                    catch (DaliException ex)
                    {
                        // Messages identify the controller by ControllerId, for example "1. Fail
                        // to import 'CTRL:12'. Reason: ...".
                        string message = (ex.Message == "Unknown Error")
                                                ? string.Format("{0}. Fail to import 'CTRL:{1}'.", ++errorCount, controller.ControllerId)
                                                : string.Format("{0}. Fail to import 'CTRL:{1}'. Reason: {2}.", ++errorCount, controller.ControllerId, ex.Message);

                        errorMessages.AppendLine(message);
                    }
                }

                if (TotalDatabaseProcessed != TotalDatabaseProcessedSuccessfuly)
                {
                    isSeverity = (TotalDatabaseProcessedSuccessfuly == 0);
                    errorMessages.Insert(0, Environment.NewLine);
                    errorMessages.Insert(0, Environment.NewLine);
                    errorMessages.Insert(0, isSeverity ? "Import failed." : "Import completed with the following warning(s):");
                }
            }
            catch (Exception ex)
            {
                // Any exception outside the per-controller try, such as one from file priming, is
                // logged under the ImportAll label and reported as "Unknown Error" with severity
                // true.
                DaliLogger.Error("Error in ImportAll()", ex);
                errorMessages.AppendLine("Unknown Error");
            }
            finally
            {
                Unlock();
            }

            if (errorMessages.Length > 0)
            {
                throw new DaliException(errorMessages.ToString(), isSeverity);
            }

            return TotalDatabaseProcessed == TotalDatabaseProcessedSuccessfuly;
        }

        /// <summary>
        /// Fills Controllerdb for controllers that lack it by matching each ControllerId against
        /// the AltSiteID stored in unused .mdb files; controllers with no match stay unnamed. The
        /// folder scan runs only when at least one controller needs a name, because it opens every
        /// candidate file.
        /// </summary>
        protected void TryPrimeFileInfo(IList<ControllerInfo> controllers, string folderPath)
        {
            // Find controllers without 'Controllerdb'
            var defaultDbControllers = controllers.Where(c => string.IsNullOrEmpty(c.Controllerdb))
                                                  .ToList();

            if (defaultDbControllers.Any())
            {
                // Keyed by AltSiteID. When two unused files carry the same id, the one GetFiles
                // listed first is kept.
                var dblistSummary  = this.GetUnusedFilesInfo(folderPath);
                foreach (var controller in defaultDbControllers)
                {
                    // Controllers whose id matches no file keep an empty Controllerdb and are then
                    // filtered out by ImportControllers.
                    if (dblistSummary.ContainsKey(controller.ControllerId))
                    {
                        controller.Controllerdb = dblistSummary[controller.ControllerId];
                    }
                }
            }
        }

        /// <summary>
        /// Builds an AltSiteID-to-filename map of the .mdb files in folderPath whose names are not
        /// yet recorded against any controller. It returns an empty map when the folder does not
        /// exist. Each candidate file is opened through ExtractControllerId, so a file that cannot
        /// be opened or has no Project table makes this method throw.
        /// </summary>
        protected IDictionary<int, string> GetUnusedFilesInfo(string folderPath)
        {
            // Names already assigned to controllers. Excluding them keeps one file from being
            // primed onto two controllers.
            var filesUsed = ControllerInfo.GetDBFilesUsed();
            
            var summary = new Dictionary<int, string>();
            if (Directory.Exists(folderPath))
            {
                var directoryInfo = new DirectoryInfo(folderPath);
                var files = directoryInfo.GetFiles("*.mdb");
                // Names are compared exactly as stored, so a recorded name differing only in
                // letter case does not exclude the file.
                var filenames = files.Where(f => !filesUsed.Contains(f.Name))
                                     .Select(f => f.Name)
                                     .ToList();
                
                // sweep Blank file in purpose of speeding up
                if (files.Count() > 1)
                {
                    // The template is excluded only when the folder holds more than one .mdb,
                    // counted before the used-file filter. In a folder containing only
                    // dali_blank.mdb, the template stays a candidate.
                    filenames = filenames.Where(name => name != "dali_blank.mdb").ToList();
                }

                foreach(string filename in filenames)
                {
                    // A file whose Project table is empty yields -1, so the map can hold a -1 key
                    // for the first such file.
                    int controllerId = this.ExtractControllerId(Path.Combine(folderPath, filename));
                    if(!summary.ContainsKey(controllerId))
                    {
                        summary.Add(controllerId, filename);
                    }
                }
            }

            return summary;
        }

        /// <summary>
        /// Loads one Access database into the store for the given controller. The file must exist
        /// and pass CheckDatabaseCompatibility. ImportControllerInfo and ImportControllerDetails
        /// then run inside a TransactionScope that is completed only when both return true;
        /// otherwise disposing it rolls back the enlisted work. DaliExceptions pass through
        /// unchanged, and anything else is logged and rethrown as DaliException(true).
        /// </summary>
        public bool Import(ControllerInfo controller, string folderPath, bool isNewController, bool overrideControllerInfo)
        {
            bool isSuccessful;
            try
            {
                // Controllerdb must be set. A null name makes Path.Combine throw, and the catch
                // below turns that into a generic DaliException.
                string filePath = Path.Combine(folderPath, controller.Controllerdb);
                string connString = string.Format(OLEDB_CONNECTION_STRING, filePath);

                if (!File.Exists(filePath))
                {
                    throw new DaliException(string.Format("Database file '{0}' can not be found", filePath), true);
                }

                // The three usings share one lifetime. The connection and data context are
                // published through the _oleDbConnection and _db fields so the per-table helpers
                // can reach them, and both are disposed when this block exits.
                using (_oleDbConnection = new OleDbConnection(connString))
                using (var connectionManager = ConnectionManager.GetManager())
                using (_db = connectionManager.GetDataContext())
                {
                    // Opened before the TransactionScope is created, so the Access connection is
                    // not enlisted in it; reads from the file are not part of the store
                    // transaction.
                    _oleDbConnection.Open();
                    // Runs before the TransactionScope opens, so an incompatible file is rejected
                    // before any store change is made.
                    this.CheckDatabaseCompatibility(controller.Controllerdb, _oleDbConnection);
                    // A System.Transactions ambient transaction: without Complete, disposing it
                    // rolls back whatever enlisted, which can include ControllerInfo.Save,
                    // DeleteInfo and the helpers' SubmitChanges.
                    using (var transaction = new System.Transactions.TransactionScope())
                    {
                        // Must run first. When overriding, it sets ControllerId and SiteId, which
                        // every detail helper stamps onto its rows, and it saves the controller
                        // the details belong to.
                        isSuccessful = ImportControllerInfo(controller, isNewController, overrideControllerInfo);
                        if (isSuccessful)
                        {
                            isSuccessful = ImportControllerDetails(controller);
                        }

                        if (isSuccessful)
                        {
                            transaction.Complete();
                        }
                    }

                    // Explicit close before the using disposes it. Only the success or false path
                    // reaches it; an exception skips straight to disposal.
                    _oleDbConnection.Close();
                }
            }
            catch (DaliException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on Import()", ex);
                // The original exception is only logged. Callers see a DaliException and compare
                // its message with "Unknown Error".
                throw new DaliException(true);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Rejects an Access file whose Groups table has neither an NVs nor an Inputs column of
        /// size 8, by reading the column schema of a SELECT over Groups. The test runs only when
        /// Groups has at least one row, so an empty Groups table passes with no column check. Every
        /// failure, including a missing Groups table, is logged and rethrown as the same "not
        /// supported" DaliException.
        /// </summary>
        protected void CheckDatabaseCompatibility(string databaseName, OleDbConnection connection)
        {
            try
            {
                bool isCompatible = false;
                bool isLegacyCompatible = false;
                // check if incoming database is a legacy version, by checking the schema of Groups table - whether Inputs and NVs columns are available
                using (OleDbCommand cmd = new OleDbCommand("SELECT * FROM [Groups]", connection))
                using (var reader = cmd.ExecuteReader())
                {
                    // Read advances to the first row; with no rows the schema is never examined
                    // and the method returns normally.
                    if (reader != null && reader.Read())
                    {
                        // GetSchemaTable returns one row per result column, with the column's name
                        // and declared size in the ColumnName and ColumnSize cells.
                        DataTable schema = reader.GetSchemaTable();

                        DataColumn colName = schema.Columns["ColumnName"];
                        DataColumn colSize = schema.Columns["ColumnSize"];
                        foreach(DataRow row in schema.Rows)
                        {
                            // Equals compares the boxed cell with the int 8, so a match needs both
                            // the exact name and a size of exactly 8.
                            if (row[colName].Equals("NVs") && row[colSize].Equals(8))
                            {
                                isCompatible = true;
                            }

                            if (row[colName].Equals("Inputs") && row[colSize].Equals(8))
                            {
                                isLegacyCompatible = true;
                            }
                        }

                        // Either column is enough. A file with neither is refused; this
                        // DaliException is caught by the outer handler and rethrown with the same
                        // text.
                        if (!isCompatible && !isLegacyCompatible)
                        {
                            throw new DaliException(string.Format("Database file '{0}' is not supported", databaseName), true);
                        }
                    } // end checking of database version
                }
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to check access database compatibility.", ex);
                throw new DaliException(string.Format("Database file '{0}' is not supported", databaseName), true);
            }
        }

        /// <summary>
        /// Opens the file on its own connection and returns the AltSiteID of the first Project row,
        /// or -1 when Project is empty. It does not use the shared _oleDbConnection, so it can run
        /// outside Import, as GetUnusedFilesInfo does.
        /// </summary>
        protected int ExtractControllerId(string dbPath)
        {
            #region legacy
            // determine the name of database based on filename > SiteId.mdb
            // we need to check if the DB is actually available
            string connString = string.Format(OLEDB_CONNECTION_STRING, dbPath);
            using (OleDbConnection conn = new OleDbConnection(connString))
            {
                conn.Open();

                string sTableName = "Project";
                // Jet accepts "SELECT*" without a space. The query reads every column, but only
                // AltSiteID is used.
                string sTableSql = "SELECT* FROM " + sTableName;

                OleDbCommand tableCmd = new OleDbCommand(sTableSql, conn);
                OleDbDataReader tableReader = tableCmd.ExecuteReader();

                // there is only one record in project table.
                if (tableReader.Read())
                {
                    // Returning here leaves the using block, which disposes the connection, so the
                    // Close below runs only when the table has no row.
                    return Convert.ToInt32(tableReader["AltSiteID"]);
                }

                conn.Close();
            }

            return -1;
            #endregion
        }

        /// <summary>
        /// Copies the single Project row onto controller and saves it, after checking the file's
        /// AltSiteID against stored controllers. A new controller must not collide with a stored
        /// one, and an existing one must already be stored. Location, coordinates, time bias and
        /// daylight texts are always copied; identity, network and line fields are copied only when
        /// overrideControllerInfo is true. Returns false when Project has no row or a non-Dali
        /// error occurs.
        /// </summary>
        protected bool ImportControllerInfo(ControllerInfo controller, bool isNewController, bool overrideControllerInfo)
        {
            #region legacy
            // Requires Import to have opened the shared connection; calling this on its own throws
            // before any query.
            if (_oleDbConnection == null || _oleDbConnection.State != ConnectionState.Open)
            {
                throw new DaliException("No Connection to Access database", true);
            }

            bool isSuccessful = false;
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT* FROM Project";
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();

                // there is only one record in project table.
                if (tableReader != null && tableReader.Read())
                {
                    // AltSiteID is the controller key used for the existence check. SiteID is a
                    // separate column, copied only under override.
                    int controllerId = Convert.ToInt32(tableReader["AltSiteID"]);

                    ControllerInfo existController = ControllerInfo.FindById(controllerId);
                    bool isExistingController = existController != null;

                    // check if Site different from Controller
                    if (isNewController)
                    {
                        // Example: importing a new file whose AltSiteID is 12 while controller 12
                        // is stored throws an error naming the file already linked to 12.
                        if (isExistingController)
                        {
                            throw new DaliException(string.Format("Conflicting ControllerId with '{0}'", existController.Controllerdb), true);
                        }
                    }
                    
                    // Updating requires the id read from the file to be known to the store. It is
                    // that id that is checked, not the incoming controller.ControllerId.
                    if (!isNewController && !isExistingController)
                    {
                        throw new DaliException(string.Format("Controller with Id '{0}' can not be found in the database", controllerId), true);
                    }

                    // Convert.ToString turns a null cell into an empty string, so Trim is safe for
                    // DBNull here; a null in the numeric columns below, however, makes Convert
                    // throw and the method return false.
                    controller.Location = Convert.ToString(tableReader["Location"]).Trim();
                    controller.Longitude = Convert.ToDouble(tableReader["Longitude"]);
                    controller.Latitude = Convert.ToDouble(tableReader["Latitude"]);
                    controller.TimeBias = Convert.ToInt32(tableReader["TimeBias"]);
                    controller.StandardText = Convert.ToString(tableReader["StandardText"]).Trim();
                    controller.SummerText = Convert.ToString(tableReader["SummerText"]).Trim();
                    // Port is not read from the file; every imported controller gets 1001.
                    controller.Port = Convert.ToString(1001);

                    // With override false, as in ImportControllers' callers that pass false, the
                    // controller keeps its stored identity and network settings and only the
                    // location data above is refreshed.
                    if (overrideControllerInfo)
                    {
                        controller.SiteId = Convert.ToInt32(tableReader["SiteID"]);
                        controller.ControllerId = controllerId;
                        controller.Description = Convert.ToString(tableReader["Description"]).Trim();
                        controller.Address = Convert.ToString(tableReader["Address"]).Trim();
                        controller.IPAddress = Convert.ToString(tableReader["IPAddress"]).Trim();
                        controller.SubnetMask = Convert.ToString(tableReader["Subnetmask"]).Trim();
                        // The gateway is not read from the file; a fixed value is stored.
                        controller.Gateway = "255.255.255.255";
                        controller.LineA = Convert.ToString(tableReader["LoopA"]).Trim();
                        controller.LineB = Convert.ToString(tableReader["LoopB"]).Trim();
                        // Level is optional. Older files without the column, or a null value, give
                        // building level 20.
                        controller.BuildingLevel = tableReader.HasColumn("Level") ? (tableReader["Level"] != DBNull.Value ? Convert.ToInt32(tableReader["Level"]) : 20) : 20;
                    } // end override

                    // Saved before the details are imported, inside Import's TransactionScope. The
                    // detail rows are stamped with this controller's ids.
                    controller.Save();

                    isSuccessful = true;

                    // Closed only on this path. ADO.NET allows one open data reader per OleDb
                    // connection, so the later helpers need it closed.
                    tableReader.Close();
                } // end tableRead.Read

                return isSuccessful;
            }
            catch (DaliException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying ControllerInfo.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Clears the controller's stored details through DeleteInfo, then runs the table helpers
        /// as one chain joined by &amp;&amp;, so the first helper that returns false stops the
        /// rest. The order follows dependencies. Inputs precede InputProfiles, which look inputs up
        /// by number, and Devices precede Points, which look up device types. Groups come last
        /// because they link to inputs, outputs, network values, points and timers already written.
        /// Exceptions are logged and rethrown to Import.
        /// </summary>
        protected bool ImportControllerDetails(ControllerInfo controller)
        {
            #region legacy
            if (_oleDbConnection == null || _oleDbConnection.State != ConnectionState.Open)
            {
                throw new DaliException("No Connection to Access database", true);
            }

            bool isSuccessful = false;
            try
            {
                // Runs before any insert, so the copy replaces the controller's existing details
                // instead of adding to them.
                controller.DeleteInfo();

                isSuccessful = this.ImportTimers(controller)
                                && this.ImportSequences(controller)
                                && this.ImportHolidays(controller)
                                && this.ImportActionLists(controller)
                                && this.ImportActionInfo(controller)
                                && this.ImportCategories(controller)
                                && this.ImportDevices(controller)
                                && this.ImportDeviceType(controller)
                                && this.ImportInputs(controller)
                                && this.ImportInputProfiles(controller)
                                && this.ImportInputType(controller)
                                && this.ImportLocations(controller)
                                && this.ImportNetworkValues(controller)
                                && this.ImportOutputs(controller)
                                && this.ImportPoints(controller)
                                && this.ImportProfiles(controller)
                                && this.ImportGroups(controller);
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on Import().", ex);
                throw;
            }

            return isSuccessful;
            #endregion
        }

        /// <summary>
        /// Writes each controller to its Access file in folderPath through Export, counting
        /// successes and collecting numbered messages for failures. The folder is checked before
        /// the lock is taken, and the lock is released in finally. Unlike the import batches, an
        /// unexpected exception outside the per-controller try is rethrown at once as
        /// DaliException(true), discarding the messages gathered so far.
        /// </summary>
        public bool ExportControllers(IList<ControllerInfo> controllers, string folderPath)
        {
            bool isSeverity = true;
            int errorCount = 0;
            StringBuilder errorMessages = new StringBuilder();

            _ShouldStop = false;
            if (!Directory.Exists(folderPath))
            {
                throw new DaliException(string.Format("Data Folder is not a valid path: '{0}'", folderPath), true);
            }

            if (!TryLock())
            {
                throw new DaliException("Can not start process simultaneously.", true);
            }

            try
            {
                // Every controller counts, including ones with no file name, because Export
                // creates a file for those.
                TotalDatabaseFound = controllers.Count();
                TotalDatabaseProcessed = 0;
                TotalDatabaseProcessedSuccessfuly = 0;

                foreach (var controller in controllers)
                {
                    try
                    {
                        TotalDatabaseProcessed++;
                        if (Export(controller, folderPath))
                        {
                            TotalDatabaseProcessedSuccessfuly++;
                        }
                        else
                        {
                            // Export returned false, which covers both a failed table write and an
                            // exception it logged and did not rethrow.
                            errorMessages.AppendLine(string.Format("{0}. Failed to export Controller '{1}'.", ++errorCount, controller.ControllerId));
                        }
                    }
                    catch (DaliException ex)
                    {
                        // Same message rules as the import batches, with "export" in the text and
                        // the controller identified by ControllerId.
                        string message = (ex.Message == "Unknown Error")
                                             ? string.Format("{0}. Fail to export 'CTRL:{1}'.", ++errorCount, controller.ControllerId)
                                             : string.Format("{0}. Fail to export 'CTRL:{1}'. Reason: {2}.", ++errorCount, controller.ControllerId, ex.Message);
                        errorMessages.AppendLine(message);
                    }
                }

                if (TotalDatabaseProcessed != TotalDatabaseProcessedSuccessfuly)
                {
                    isSeverity = (TotalDatabaseProcessedSuccessfuly == 0);
                    errorMessages.Insert(0, Environment.NewLine);
                    errorMessages.Insert(0, Environment.NewLine);
                    errorMessages.Insert(0, isSeverity ? "Export failed." : "Export completed with the following warning(s):");
                }
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error in ExportControllers()", ex);
                // The finally below still runs before this exception leaves the method, so the
                // lock is released.
                throw new DaliException(true);
            }
            finally
            {
                Unlock();
            }

            if (errorMessages.Length > 0)
            {
                throw new DaliException(errorMessages.ToString(), isSeverity);
            }

            return TotalDatabaseProcessed == TotalDatabaseProcessedSuccessfuly;
        }

        /// <summary>
        /// Writes one controller into its Access file under a single OleDb transaction.
        /// ValidateAccessFile first makes sure the file exists, creating it from the embedded
        /// template and saving the new name on the controller if needed. The Project row is
        /// written, the device id offset is decided, and the table exporters run in an &amp;&amp;
        /// chain. The transaction commits only if all succeed and rolls back otherwise;
        /// DaliExceptions propagate, and other exceptions are logged and the current success flag
        /// is returned.
        /// </summary>
        public bool Export(ControllerInfo controller, string folderPath)
        {
            bool isSuccessful = false;
            try
            {
                // May create the file and change and save controller.Controllerdb before anything
                // else, so the name it sets is the one used on the next line.
                this.ValidateAccessFile(controller, folderPath);

                string filePath = Path.Combine(folderPath, controller.Controllerdb);
                string connString = string.Format(OLEDB_CONNECTION_STRING, filePath);

                using (_oleDbConnection = new OleDbConnection(connString))
                {
                    _oleDbConnection.Open();
                    // Kept in a field because every export helper builds its commands with this
                    // transaction.
                    _oleDbTransaction = _oleDbConnection.BeginTransaction();

                    // Clears and rewrites the Project table first; if it fails, none of the table
                    // exporters run and the rollback below restores the old row.
                    isSuccessful = ExportControllerInfo(controller);
                    // Must run before ExportDevices and ExportPoints, which read
                    // _ShouldOffsetDeviceInfoIndex. It runs even when the Project write failed,
                    // though the helpers are then skipped.
                    this.DetectDeviceInfoOffset(controller);

                    if (isSuccessful)
                    {
                        // ExportGroups runs before ExportCategories, so its lookup of the root
                        // category id sees the categories still in the file, not the ones written
                        // later. Otherwise the order matters for short-circuiting: the first false
                        // stops the chain and leads to the rollback.
                        isSuccessful = ExportGroups(controller)
                                    && ExportTimers(controller)
                                    && ExportSequences(controller)
                                    && ExportHolidays(controller)
                                    && ExportActionLists(controller)
                                    && ExportCategories(controller)
                                    && ExportDevices(controller)
                                    && ExportInputProfiles(controller)
                                    && ExportInputs(controller)
                                    && ExportNetworkValues(controller)
                                    && ExportOutputs(controller)
                                    && ExportPoints(controller)
                                    && ExportProfiles(controller);
                    }

                    if (!isSuccessful)
                    {
                        // Rolling back also undoes the DELETE each helper issued first, so a
                        // failed export leaves the file's previous rows in place.
                        _oleDbTransaction.Rollback();
                    }
                    else
                    {
                        _oleDbTransaction.Commit();
                    }

                    _oleDbConnection.Close();
                }
            }
            catch (DaliException)
            {
                throw;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error on Export().", ex);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Decides whether device ids are shifted by one on export. It is true only when the
        /// controller has devices and the first one in PointDevices order has DeviceId 0. Example:
        /// stored ids 0, 1, 2 are written as Access ids 1, 2, 3, while stored ids 1, 2, 3 are
        /// written unchanged.
        /// </summary>
        protected void DetectDeviceInfoOffset(ControllerInfo controller)
        {
            var devices = controller.PointDevices;
            if (devices != null && devices.Any())
            {
                _ShouldOffsetDeviceInfoIndex = (devices.First().DeviceId == 0);
            }
            else
            {
                _ShouldOffsetDeviceInfoIndex = false;
            }
        }

        /// <summary>
        /// Makes sure the controller has an Access file in folderPath before export. When
        /// Controllerdb is empty, a new file named Controller_&lt;id&gt;.mdb is created; when the
        /// named file is missing, it is recreated under the same name. In both cases the name is
        /// written back and the controller saved. A null controller is ignored, and Export then
        /// fails on its next use of it.
        /// </summary>
        protected void ValidateAccessFile(ControllerInfo controller, string folderPath)
        {
            if (controller != null)
            {
                if (string.IsNullOrEmpty(controller.Controllerdb))
                {
                    string filename;
                    this.CreateAccessFile(controller, folderPath, out filename);

                    controller.Controllerdb = filename;
                    controller.Save();
                }
                else
                {
                    string filePath = Path.Combine(folderPath, controller.Controllerdb);
                    var fileInfo = new FileInfo(filePath);
                    if (!fileInfo.Exists)
                    {
                        string filename;
                        this.CreateAccessFile(controller, folderPath, out filename);
                    
                        controller.Controllerdb = filename;
                        controller.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Chooses the file name, either the existing Controllerdb or
        /// Controller_&lt;ControllerId&gt;.mdb (for example Controller_12.mdb for id 12), and
        /// writes the template there. fileName is set to empty first so the out value is defined
        /// when controller is null. Failures are logged and rethrown as DaliException.
        /// </summary>
        protected void CreateAccessFile(ControllerInfo controller, string folderPath, out string fileName)
        {
            fileName = string.Empty;

            if (controller != null)
            {
                try
                {
                    if (!string.IsNullOrEmpty(controller.Controllerdb))
                    {
                        fileName = controller.Controllerdb;
                    }
                    else
                    {
                        fileName = string.Format("Controller_{0}.mdb", controller.ControllerId);
                    }
                    string filePath = Path.Combine(folderPath, fileName);

                    this.CreatePhysicalAccessFile(filePath);
                }
                catch (DaliException)
                {
                    throw;
                }
                catch(Exception ex)
                {
                    DaliLogger.Error("Error creating access database", ex);
                    throw new DaliException("Error creating access database. Message: " + ex.Message, ex, true);
                }
            }
        }

        /// <summary>
        /// Copies the embedded dali_blank.mdb resource to filePath, replacing any file already
        /// there because of FileMode.Create. A resource name not found in the assembly gives a null
        /// stream. Every failure, including that null case, surfaces as the same folder-permission
        /// DaliException.
        /// </summary>
        protected void CreatePhysicalAccessFile(string filePath)
        {
            try
            {
                using (var templateStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Dali.Resources.data.dali_blank.mdb"))
                using (var fileStream = new FileStream(filePath, FileMode.Create))
                {
                    if (templateStream == null)
                    {
                        throw new DaliException("Error creating access database. Please check folder permission", true);
                    }
                    
                    templateStream.CopyTo(fileStream);
                }
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error creating access database.", ex);
                throw new DaliException("Error creating access database. Please check folder permission", true);
            }
        }

        /// <summary>
        /// Queues deletion of this controller's rows from each detail table on _db and applies them
        /// all with one SubmitChanges, so it needs Import's data context to be open. InputProfile
        /// rows have no ControllerId and are found through the controller's inputs instead.
        /// </summary>
        protected void DeleteOldInfo(int controllerId)
        {
            #region legcacy
            var groups = _db.Group.Where(grp => grp.ControllerId == controllerId);
            _db.Group.DeleteAllOnSubmit(groups);

            var holidays = _db.Holiday.Where(hol => hol.ControllerId == controllerId);
            _db.Holiday.DeleteAllOnSubmit(holidays);

            var timers = _db.Timer.Where(tim => tim.ControllerId == controllerId);
            _db.Timer.DeleteAllOnSubmit(timers);

            var sequences = _db.Sequence.Where(seq => seq.ControllerId == controllerId);
            _db.Sequence.DeleteAllOnSubmit(sequences);

            var actionLists = _db.ActionList.Where(list => list.ControllerId == controllerId);
            _db.ActionList.DeleteAllOnSubmit(actionLists);

            var categories = _db.Category.Where(cat => cat.ControllerId == controllerId);
            _db.Category.DeleteAllOnSubmit(categories);

            var devices = _db.PointDevice.Where(dev => dev.ControllerId == controllerId);
            _db.PointDevice.DeleteAllOnSubmit(devices);
            
            var inputs = _db.Input.Where(input => input.ControllerId == controllerId);
            _db.Input.DeleteAllOnSubmit(inputs);

            var inputProfiles = _db.InputProfile.Where(inputProfile => inputs.Any(inp => inp.InputId == inputProfile.InputId));
            _db.InputProfile.DeleteAllOnSubmit(inputProfiles);

            var networkValues = _db.NetworkValue.Where(nv => nv.ControllerId == controllerId);
            _db.NetworkValue.DeleteAllOnSubmit(networkValues);

            var outputs = _db.Output.Where(output => output.ControllerId == controllerId);
            _db.Output.DeleteAllOnSubmit(outputs);

            var points = _db.Point.Where(point => point.ControllerId == controllerId);
            _db.Point.DeleteAllOnSubmit(points);

            var profiles = _db.Profile.Where(profile => profile.ControllerId == controllerId);
            _db.Profile.DeleteAllOnSubmit(profiles);

            _db.SubmitChanges();
            #endregion
        }

        /// <summary>
        /// Copies enabled Timers rows into the store, stamped with the controller's SiteId and
        /// ControllerId. The Access ID becomes the timer Id that ImportGroupSchedule later looks
        /// up. The direct casts require exact Access column types: Long for ID and the times,
        /// Integer for Duration, Mask and Style, Byte for Frequency. Any mismatch throws
        /// InvalidCastException, which is logged and turned into false.
        /// </summary>
        protected bool ImportTimers(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Timers WHERE Enabled = true ORDER BY ID";
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                while (tableReader.Read())
                {
                    var timer = new Timer();

                    timer.SiteId = parent.SiteId;
                    timer.ControllerId = parent.ControllerId;
                    // The explicit int cast also throws on a null ID, so every enabled row must
                    // have one.
                    timer.Id = (int)tableReader["ID"];
                    timer.Code = Convert.ToString(tableReader["Code"]).Trim();
                    timer.Description = Convert.ToString(tableReader["Description"]).Trim();
                    timer.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                    // Suspended is not read from the file; every imported timer starts
                    // unsuspended.
                    timer.Suspended = false;
                    timer.StartDate = (DateTime)tableReader["StartDate"];
                    timer.Duration = (short)tableReader["Duration"];
                    timer.Frequency = (byte)tableReader["Frequency"];
                    timer.Mask = (short)tableReader["Mask"];
                    timer.Style = (short)tableReader["Style"];
                    timer.StartTime = (int)tableReader["StartTime"];
                    timer.EndTime = (int)tableReader["EndTime"];
                    timer.Interval = (int)tableReader["Interval"];

                    _db.Timer.InsertOnSubmit(timer);
                }
                // One SubmitChanges per table, so a failure rejects the whole table's batch, and
                // the catch returns false so ImportControllerDetails stops.
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error when copying Timers.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Copies enabled Sequences rows, keeping Steps as the raw trimmed text. Returns false
        /// after logging on any read or cast error, including a null Enabled hitting the bool cast.
        /// </summary>
        protected bool ImportSequences(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Sequences WHERE Enabled = true ORDER BY ID";

            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                while (tableReader.Read())
                {
                    var seq = new Sequence();
                    seq.SiteId = parent.SiteId;
                    seq.ControllerId = parent.ControllerId;
                    seq.Id = (int)tableReader["ID"];
                    seq.Code = Convert.ToString(tableReader["Code"]).Trim();
                    seq.Description = Convert.ToString(tableReader["Description"]).Trim();
                    seq.Enabled = (bool) tableReader["Enabled"];
                    seq.Steps = Convert.ToString(tableReader["Steps"]).Trim();

                    _db.Sequence.InsertOnSubmit(seq);
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error when copying Sequences.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Copies enabled Groups rows, then links each saved group to its inputs, outputs, network
        /// values, points and timers by decoding the mask strings it stores. The links need the
        /// group rows written, so SubmitChanges runs before the link loop; the link helpers save
        /// through the entities' own Save methods. Optional columns missing from older files get
        /// defaults.
        /// </summary>
        protected bool ImportGroups(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Groups WHERE Enabled = true ORDER BY ID";
            IList<Group> groups = new List<Group>();
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                while (tableReader.Read())
                {
                    var grp = new Group();
                    
                    grp.SiteId = parent.SiteId;
                    grp.ControllerId = parent.ControllerId;
                    grp.Id = (int)tableReader["ID"];
                    grp.Code = Convert.ToString(tableReader["Code"]).Trim();
                    grp.Description = Convert.ToString(tableReader["Description"]).Trim();
                    grp.CategoryId = Convert.ToInt32(tableReader["CategoryID"]);
                    grp.Inputs = Convert.ToString(tableReader["Inputs"]).Trim();
                    grp.Outputs = Convert.ToString(tableReader["Outputs"]).Trim();
                    grp.Points = Convert.ToString(tableReader["Points"]).Trim();
                    grp.Schedule = Convert.ToString(tableReader["Schedule"]).Trim();
                    grp.ScheduleFlags = Convert.ToString(tableReader["ScheduleFlags"]).Trim();
                    grp.NVs = Convert.ToString(tableReader["NVs"]).Trim();
                    grp.Enabled = true;

                    // SelectorID is stored one lower than in the file, so file value 3 becomes 2,
                    // and ExportGroups adds the 1 back. A null or missing column gives 0.
                    if (tableReader.HasColumn("SelectorID"))
                    {
                        var value = tableReader["SelectorID"];
                        grp.SelectorId = value != DBNull.Value ? Convert.ToInt32(value) - 1 : 0;
                    }
                    else
                    {
                        grp.SelectorId = 0;
                    }

                    if (tableReader.HasColumn("Notes"))
                    {
                        var value = tableReader["Notes"];
                        grp.Notes = value != DBNull.Value ? Convert.ToString(value) : string.Empty;
                    }
                    else
                    {
                        grp.Notes = string.Empty;
                    }

                    // The file's Suspended column is kept in ShouldReadSelector, and ExportGroups
                    // writes it back to Suspended.
                    if (tableReader.HasColumn("Suspended"))
                    {
                        var value = tableReader["Suspended"];
                        grp.ShouldReadSelector = (value != DBNull.Value) ? Convert.ToBoolean(value) : false;
                    }
                    else
                    {
                        grp.ShouldReadSelector = false;
                    }

                    // Padded to eight characters before saving and before ImportGroupInput decodes
                    // it.
                    grp.Inputs = this.FormatInputMask(grp.Inputs);

                    groups.Add(grp);
                    _db.Group.InsertOnSubmit(grp);
                }
                _db.SubmitChanges();

                tableReader.Close();

                // Runs after the reader is closed and the groups submitted, so each group has been
                // written and carries its GroupId for the link rows. An exception in any link
                // helper lands in the catch below and makes the whole table return false.
                foreach (var group in groups)
                {
                    this.ImportGroupInput(parent, group, group.Inputs);
                    this.ImportGroupOutput(parent, group, group.Outputs);
                    this.ImportGroupNetworkValue(parent, group, group.NVs);
                    this.ImportGroupDevices(parent, group, group.Points);
                    this.ImportGroupSchedule(parent, group, group.Schedule, group.ScheduleFlags);
                }

                return true;
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error when copying Groups.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Left-pads a non-empty mask with '0' to eight characters, so "3F" becomes "0000003F".
        /// Null, empty and masks of eight or more characters are returned unchanged.
        /// </summary>
        protected string FormatInputMask(string inputMask)
        {
            if (!string.IsNullOrEmpty(inputMask) && inputMask.Length < 8)
            {
                for(; inputMask.Length < 8;)
                {
                    inputMask = "0" + inputMask;
                }
            }

            return inputMask;
        }

        /// <summary>
        /// Decodes the group's input mask into input numbers with
        /// DaliFormatHelper.ParseHexSelectionMask and saves a GroupInput link for each number that
        /// matches a stored input of this controller. Numbers with no stored input are skipped.
        /// Returns the links created.
        /// </summary>
        protected IList<GroupInput> ImportGroupInput(ControllerInfo controller, Group group, string inputs)
        {
            var indices = DaliFormatHelper.ParseHexSelectionMask(inputs, true);
            var groupInputs = new List<GroupInput>();
            foreach (var index in indices)
            {
                var input = Input.FindByInputNo(controller.SiteId, controller.ControllerId, index);
                if (input != null)
                {
                    var groupInput = new GroupInput { GroupId = group.GroupId, InputId = input.InputId };
                    groupInput.Save();
                    groupInputs.Add(groupInput);
                }
            }

            return groupInputs;
        }

        /// <summary>
        /// Same as ImportGroupInput for outputs: each decoded number is looked up with
        /// Output.FindByOutputNo and linked only when found.
        /// </summary>
        protected IList<GroupOutput> ImportGroupOutput(ControllerInfo controller, Group group, string outputs)
        {
            var indices = DaliFormatHelper.ParseHexSelectionMask(outputs, true);
            var groupOutputs = new List<GroupOutput>();
            foreach (var index in indices)
            {
                var output = Output.FindByOutputNo(controller.SiteId, controller.ControllerId, index);
                if (output != null)
                {
                    var groupOutput = new GroupOutput { GroupId = group.GroupId, OutputId = output.OutputId };
                    groupOutput.Save();
                    groupOutputs.Add(groupOutput);
                }
            }

            return groupOutputs;
        }

        /// <summary>
        /// Point indices from the mask are split across two lines of 64. Indices 0-63 are line A at
        /// the same address, and 64 and above are line B at index minus 64, so index 70 becomes
        /// line B address 6. Each point found gets a GroupDevice link.
        /// </summary>
        protected IList<GroupDevice> ImportGroupDevices(ControllerInfo controller, Group group, string devices)
        {
            var indices = DaliFormatHelper.ParseHexSelectionMask(devices, true);
            var groupDevices = new List<GroupDevice>();
            foreach (var index in indices)
            {
                var line = index < 64 ? DaliLine.A : DaliLine.B;
                int address  = (line == DaliLine.A) ? index : index - 64;

                var point = Point.FindByAddress(controller.SiteId, controller.ControllerId, line, address, false);
                if (point != null)
                {
                    var groupDevice = new GroupDevice { GroupId = group.GroupId, DeviceId = point.PointId };
                    groupDevice.Save();
                    groupDevices.Add(groupDevice);
                }
            }

            return groupDevices;
        }

        /// <summary>
        /// Pairs the schedule and flag strings into one value per timer slot and links the group to
        /// timer number n for the n-th value, starting at 1. The value is stored as the link's Mask
        /// in four uppercase hex digits, so 266 becomes "010A". Entries whose ActionValue is 255,
        /// and timer numbers with no stored timer, are skipped, but the timer number still
        /// advances.
        /// </summary>
        protected IList<GroupTimer> ImportGroupSchedule(ControllerInfo controller, Group group, string schedules, string scheduleFlags)
        {
            var paramValues = this.ParseScheduleFlags(schedules, scheduleFlags);
            var groupTimers = new List<GroupTimer>();
            int timerCode = 1;
            foreach (var param in paramValues)
            {
                if (param.ActionValue != 255)
                {
                    // The position counter is cast to byte, matching the Id that ImportTimers
                    // copied from the Access ID column.
                    var timer = Timer.FindByID(controller.ControllerId, (byte)timerCode);
                    if (timer != null)
                    {
                        var groupTimer = new GroupTimer { GroupId = group.GroupId, TimerId = timer.TimerId, Mask = Convert.ToInt32(param.Param).ToString("X4") };
                        groupTimer.Save();
                        groupTimers.Add(groupTimer);
                    }
                }

                timerCode++;
            }

            return groupTimers;
        }

        /// <summary>
        /// Walks schedule two characters at a time, joins each pair with the flag pair at the same
        /// offset (flag first), and parses the four characters as hex. Example: schedule "0A" with
        /// flags "01" gives "010A", which is 266. scheduleFlag must be at least as long as
        /// schedule, and an odd schedule length makes Substring throw, which surfaces in
        /// ImportGroups' catch. Only Param is set on each action.
        /// </summary>
        protected IList<InputProfileAction> ParseScheduleFlags(string schedule, string scheduleFlag)
        {
            var scheduleValues = new List<InputProfileAction>();
            for (int i = 0; i < schedule.Length; i += 2)
            {
                var value = string.Format("{1}{0}", schedule.Substring(i, 2), scheduleFlag.Substring(i, 2));
                double param = int.Parse(value, System.Globalization.NumberStyles.HexNumber);

                var action = new InputProfileAction { Param = param };
                scheduleValues.Add(action);
            }

            return scheduleValues;
        }

        /// <summary>
        /// Same decoding as the other group links but with false as the second argument, looking
        /// numbers up with NetworkValue.FindByNetworkValueNo.
        /// </summary>
        protected IList<GroupNetworkValue> ImportGroupNetworkValue(ControllerInfo controller, Group group, string networkValues)
        {
            var indices = DaliFormatHelper.ParseHexSelectionMask(networkValues, false);
            var groupNetworkValues = new List<GroupNetworkValue>();
            foreach (var index in indices)
            {
                var networkValue = NetworkValue.FindByNetworkValueNo(controller.SiteId, controller.ControllerId, index);
                if (networkValue != null)
                {
                    var groupNetworkValue = new GroupNetworkValue { GroupId = group.GroupId, NetworkValueId = networkValue.NetworkValueId };
                    groupNetworkValue.Save();
                    groupNetworkValues.Add(groupNetworkValue);
                }
            }

            return groupNetworkValues;
        }

        /// <summary>
        /// Copies enabled Holidays rows. A Date that does not parse falls back to
        /// SqlDateTime.MinValue, so the value fits a SQL Server datetime column. A blank Code is
        /// replaced by HOL plus the two-digit Id, so Id 7 gives HOL07; that HOLnn form is what
        /// ExportHolidays matches on.
        /// </summary>
        protected bool ImportHolidays(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Holidays WHERE Enabled = true ORDER BY ID";
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                while (tableReader.Read())
                {
                    var holiday = new Holiday();

                    holiday.SiteId = parent.SiteId;
                    holiday.ControllerId = parent.ControllerId;
                    holiday.Id = (int)tableReader["ID"];
                    holiday.Code = Convert.ToString(tableReader["Code"]).Trim();
                    holiday.Description = Convert.ToString(tableReader["Description"]).Trim();
                    holiday.Enabled = (bool)tableReader["Enabled"];
                    holiday.Duration = (short)tableReader["Duration"];

                    DateTime startDate;
                    if (!DateTime.TryParse(tableReader["Date"].ToString(), out startDate))
                    {
                        startDate = (DateTime)System.Data.SqlTypes.SqlDateTime.MinValue;
                    }

                    holiday.StartDate = startDate;

                    if (holiday.Code == string.Empty)
                    {
                        // Id.Value throws if the Id is null, but the int cast above has already
                        // required a value.
                        holiday.Code = string.Format("HOL{0}", holiday.Id.Value.ToString("00"));
                    }

                    _db.Holiday.InsertOnSubmit(holiday);
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying Holidays.", ex);
            }

            return false;
            #endregion
        }
        
        /// <summary>
        /// Fills the shared ActionInfo lookup from the Actions table only when the store has none
        /// yet. These rows carry no controller id, so the first imported file seeds them and later
        /// imports return true without reading.
        /// </summary>
        protected bool ImportActionInfo(ControllerInfo parent)
        {
            #region legacy
            if (ActionInfo.FindAll().Any() == false)
            {
                OleDbDataReader tableReader = null;
                string sTableSql = "SELECT * FROM Actions";
                try
                {
                    OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                    tableReader = tableCmd.ExecuteReader();
                    while (tableReader.Read())
                    {
                        var action = new ActionInfo();
                        action.ActionId = Convert.ToInt32(tableReader["Id"]);
                        action.Description = Convert.ToString(tableReader["Description"]);

                        _db.ActionInfo.InsertOnSubmit(action);
                    }
                    _db.SubmitChanges();

                    tableReader.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error when copying ActionInfo.", ex);
                }

                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Copies enabled ActionLists rows, renumbering each from the last two characters of its
        /// code: a code ending in "05" gets Id 5 and Code "LST05", the form ExportActionLists
        /// matches. A file without an ActionLists table is logged as an older version and treated
        /// as success with nothing copied.
        /// </summary>
        protected bool ImportActionLists(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM ActionLists WHERE Enabled = true ORDER BY ID";
            try
            {
                try
                {
                    OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                    tableReader = tableCmd.ExecuteReader();
                }
                catch(Exception)
                {
                    // Only the query failure is caught here, leaving tableReader null so the copy
                    // below is skipped and the method still returns true.
                    DaliLogger.Info("Old version of legacy database detected: ActionList table is not found!");
                }

                if (tableReader != null)
                {
                    while (tableReader.Read())
                    {
                        var actionList = new ActionList();
                        string requestCode = Convert.ToString(tableReader["Code"]).Trim();
                        // A code shorter than two characters makes Substring throw, and the outer
                        // catch turns that into false. Two non-digit characters make
                        // Convert.ToInt32 throw the same way.
                        string code = requestCode.Substring(requestCode.Length - 2, 2);

                        actionList.SiteId = parent.SiteId;
                        actionList.ControllerId = parent.ControllerId;
                        actionList.Id = Convert.ToInt32(code);
                        actionList.Code = string.Format("{0}{1}", "LST", code);
                        actionList.Description = Convert.ToString(tableReader["Description"]).Trim();
                        actionList.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                        actionList.Length = Convert.ToInt16(tableReader["Len"]);
                        actionList.Flags = Convert.ToInt16(tableReader["Flags"]);
                        actionList.Actions = Convert.ToString(tableReader["Actions"]).Trim();

                        _db.ActionList.InsertOnSubmit(actionList);
                    }
                    _db.SubmitChanges();

                    tableReader.Close();
                }

                return true;
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error when copying ActionList.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Copies enabled Categories rows. The Access ID is not copied, so stored categories take
        /// whatever ids the store assigns, while Parent keeps the file's value.
        /// </summary>
        protected bool ImportCategories(ControllerInfo parent)
        {  
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Categories WHERE Enabled = true ORDER BY ID";
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                while (tableReader.Read())
                {
                    var category = new Category();

                    category.SiteId = parent.SiteId;
                    category.ControllerId = parent.ControllerId;
                    category.Name = Convert.ToString(tableReader["Category"]).Trim();
                    category.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                    category.Parent = Convert.ToInt16(tableReader["Parent"]);
                    category.IconIndex = Convert.ToInt16(tableReader["IconIndex"]);
                    category.Background = Convert.ToString(tableReader["Background"]).Trim();
                    category.Display = Convert.ToInt16(tableReader["Display"]);
                    category.Password = Convert.ToString(tableReader["Password"]).Trim();
                    category.PosX = Convert.ToInt32(tableReader["PosX"]);
                    category.PosY = Convert.ToInt32(tableReader["PosY"]);
                    category.Alignment = Convert.ToInt32(tableReader["Alignment"]);

                    _db.Category.InsertOnSubmit(category);
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error when copying Category.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Copies enabled Devices rows into PointDevice, keeping the Access ID as DeviceId because
        /// ImportPoints and the export side match devices by that number. DeviceType, ActuatorType,
        /// LampCount and Datasheet are optional columns with defaults 0, 0, 1 and empty. LampType
        /// is read without a column check, so the column must exist, though a null value gives 0.
        /// </summary>
        protected bool ImportDevices(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Devices WHERE Enabled = true ORDER BY ID";
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                while (tableReader.Read())
                {
                    var device = new PointDevice();

                    device.SiteId = parent.SiteId;
                    device.ControllerId = parent.ControllerId;
                    // Kept as stored in the file; a device numbered 0 here is what later makes
                    // DetectDeviceInfoOffset shift ids on export.
                    device.DeviceId = Convert.ToInt32(tableReader["ID"]);
                    device.Code = Convert.ToString(tableReader["Code"]).Trim();
                    device.Description = Convert.ToString(tableReader["Description"]).Trim();
                    device.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                    device.Manufacturer = Convert.ToString(tableReader["Manufacturer"]).Trim();
                    device.SavingsId = Convert.ToInt32(tableReader["SavingsId"]);

                    if (tableReader.HasColumn("DeviceType"))
                    {
                        var value = tableReader["DeviceType"];
                        device.DeviceType = (value != DBNull.Value) ? Convert.ToInt32(value) : 0;
                    }
                    else
                    {
                        device.DeviceType = 0;
                    }

                    if (tableReader.HasColumn("ActuatorType"))
                    {
                        var value = tableReader["ActuatorType"];
                        device.ActuatorType = (value != DBNull.Value) ? Convert.ToInt16(value) : (short)0;
                    }
                    else
                    {
                        device.ActuatorType = 0;
                    }

                    if (tableReader.HasColumn("LampCount"))
                    {
                        var value = tableReader["LampCount"];
                        device.LampCount = (value != DBNull.Value) ? Convert.ToInt16(value) : (short)1;
                    }
                    else
                    {
                        device.LampCount = 1;
                    }

                    var lampType = tableReader["LampType"];
                    device.LampType = (lampType != DBNull.Value) ? Convert.ToInt16(lampType) : (short)0;

                    if (tableReader.HasColumn("Datasheet"))
                    {
                        var value = tableReader["Datasheet"];
                        device.Datasheet = (value != DBNull.Value) ? Convert.ToString(value) : string.Empty;
                    }
                    else
                    {
                        device.Datasheet = string.Empty;
                    }

                    _db.PointDevice.InsertOnSubmit(device);
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying Device.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Seeds the shared DeviceType lookup from DeviceTypes only when the store has none, and
        /// otherwise returns true without touching the file. Like ActionInfo, the rows have no
        /// controller id.
        /// </summary>
        protected bool ImportDeviceType(ControllerInfo parent)
        {
            #region legacy
            if (DeviceType.FindAll().Count() == 0)
            {
                OleDbDataReader tableReader = null;
                string sTableSql = "SELECT * FROM DeviceTypes";
                try
                {
                    OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                    tableReader = tableCmd.ExecuteReader();
                    while (tableReader.Read())
                    {
                        var deviceType = new DeviceType();
                        deviceType.DeviceTypeId = Convert.ToInt32(tableReader["Id"]);
                        deviceType.Description = Convert.ToString(tableReader["Description"]);

                        _db.DeviceType.InsertOnSubmit(deviceType);
                    }
                    _db.SubmitChanges();

                    tableReader.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error when copying DeviceType.", ex);
                }
            
                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Always creates exactly 16 inputs numbered 0-15, filling those whose code appears in the
        /// file and leaving the rest blank and disabled. nextAvailableIndex holds the number of the
        /// current row, and a new row is read only once the loop index has passed it. Example with
        /// rows IN00 and IN03: index 0 reads IN00 and fills input 0; index 1 reads IN03 and leaves
        /// input 1 blank; index 2 stays blank; index 3 fills from IN03.
        /// </summary>
        protected bool ImportInputs(ControllerInfo parent)
        {
            #region legacy
            // only 16 existing inputs for controller
            var tableReader = default(OleDbDataReader);
            var tableSql = "SELECT * FROM Inputs ORDER BY ID";

            try
            {
                var tableCmd = new OleDbCommand(tableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                // Starts at -1 so the first pass, with index 0, always reads the first row.
                var nextAvailableIndex = (short)-1;

                for (var index = 0; index < 16; ++index)
                {
                    if (nextAvailableIndex < index)
                    {
                        if (tableReader.Read())
                        {
                            var code = Convert.ToString(tableReader["Code"]).Trim().Remove(0, 2); // remove "IN" prefix 
                            // byte.Parse needs the rest of the code to be a plain number from 0 to
                            // 255, so "IN07" gives 7. Rows must come in rising code order for the
                            // cursor to reach them, because ORDER BY sorts on ID, not on the code.
                            nextAvailableIndex = byte.Parse(code);
                        }
                    }
                    Input input = new Input { SiteId = parent.SiteId, ControllerId = parent.ControllerId, InputNo = Convert.ToInt16(index) };
                    // Once Read returns false, nextAvailableIndex keeps the last row's number,
                    // which is already behind the loop, so every later input is blank.
                    if (index == nextAvailableIndex)
                    {
                        input.Description = Convert.ToString(tableReader["Description"]).Trim();
                        input.Location = Convert.ToString(tableReader["Location"]).Trim();
                        input.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                        input.Inverted = Convert.ToBoolean(tableReader["Inverted"]);
                    }
                    else
                    {
                        input.Description = string.Empty;
                        input.Location = string.Empty;
                        input.Enabled = false;
                        input.Inverted = false;
                    }
                    _db.Input.InsertOnSubmit(input);
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying Input.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Creates 64 input profiles, four per input for inputs 0-15, filling from the file where
        /// InputID and ProfileID match and using fixed defaults otherwise. Rows are read in
        /// InputId, ProfileId order; the file's 1-based InputID becomes the 0-based lastInputIndex.
        /// ImportInputs must have stored the 16 inputs first, since each profile is attached
        /// through Input.FindByInputNo and a missing input would throw.
        /// </summary>
        protected bool ImportInputProfiles(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM InputProfiles ORDER BY InputId, ProfileId";
            var lastInputIndex = -1;
            var lastProfile = -1;

            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                for (byte i = 0; i < 16; i++)
                {
                    for (int j = 1; j <= 4; j++)
                    {
                        // only 64 (16 x 4) existing input profile
                        if ((lastInputIndex <= i) && (lastProfile < j))
                        {
                            // A row is read only while the held row is not ahead of the current
                            // slot, and lastProfile is reset to -1 after profile 4 so the next
                            // input reads again. Example with all four profiles of InputID 1:
                            // slots (0,1) to (0,4) each read and fill, then slot (1,1) reads the
                            // following row.
                            if(tableReader.Read())
                            {
                                lastInputIndex = Convert.ToInt32(tableReader["InputID"]) - 1;
                                lastProfile = Convert.ToInt32(tableReader["ProfileID"]);
                            }
                        }

                        // One lookup per slot, 64 in all, going to the store each time.
                        var input = Input.FindByInputNo(parent.SiteId, parent.ControllerId, i);
                        var inputProfile = new InputProfile { InputId = input.InputId, ProfileId = j};
                        if ((i == lastInputIndex) && (j == lastProfile))
                        {
                            inputProfile.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                            inputProfile.InputType = Convert.ToInt16(tableReader["InputType"]);
                            inputProfile.Param1 = Convert.ToDouble(tableReader["Param1"]);
                            inputProfile.Param2 = Convert.ToDouble(tableReader["Param2"]);
                            inputProfile.Param3 = Convert.ToDouble(tableReader["Param3"]);
                            inputProfile.Param4 = Convert.ToDouble(tableReader["Param4"]);
                            inputProfile.Param5 = Convert.ToDouble(tableReader["Param5"]);
                            inputProfile.Param6 = Convert.ToDouble(tableReader["Param6"]);
                            inputProfile.Param7 = Convert.ToDouble(tableReader["Param7"]);
                            inputProfile.Param8 = Convert.ToDouble(tableReader["Param8"]);
                        }
                        else
                        {
                            // Defaults for a profile missing from the file: disabled, input type
                            // 5, Param6 1000, Param7 200, and every other parameter 0.
                            inputProfile.Enabled = false;
                            inputProfile.InputType = 5;
                            inputProfile.Param1 = 0;
                            inputProfile.Param2 = 0;
                            inputProfile.Param3 = 0;
                            inputProfile.Param4 = 0;
                            inputProfile.Param5 = 0;
                            inputProfile.Param6 = 1000;
                            inputProfile.Param7 = 200;
                            inputProfile.Param8 = 0;
                        }

                        _db.InputProfile.InsertOnSubmit(inputProfile);
                        if (j == 4)
                        {
                            lastProfile = -1;
                        }
                    }
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying InputProfile.", ex);
            }
            
            return false;
            #endregion
        }

        /// <summary>
        /// Seeds the shared InputType lookup from InputTypes once, when the store has none;
        /// otherwise it returns true without reading.
        /// </summary>
        protected bool ImportInputType(ControllerInfo parent)
        {
            #region legacy
            if (InputType.FindAll().Any() == false)
            {
                OleDbDataReader tableReader = null;
                string sTableSql = "SELECT * FROM InputTypes";
                try
                {
                    OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                    tableReader = tableCmd.ExecuteReader();
                    while (tableReader.Read())
                    {
                        var inputType = new InputType();
                        inputType.InputTypeId = Convert.ToInt32(tableReader["Id"]);
                        inputType.Description = Convert.ToString(tableReader["Description"]);
                        inputType.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                        inputType.Notes = Convert.ToString(tableReader["Notes"]);
                        inputType.ParamCount = Convert.ToInt16(tableReader["ParamCount"]);
                        inputType.ParamText = Convert.ToString(tableReader["ParamText"]);

                        _db.InputType.InsertOnSubmit(inputType);
                    }
                    _db.SubmitChanges();

                    tableReader.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error when copying InputTypes.", ex);
                }

                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Seeds the shared Location lookup, including country, coordinates and time bias, only
        /// when the store has no locations yet.
        /// </summary>
        protected bool ImportLocations(ControllerInfo parent)
        {
            #region legacy
            if (Location.FindAll().Any() == false)
            {
                OleDbDataReader tableReader = null;
                string sTableSql = "SELECT * FROM Locations";
                try
                {
                    OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                    tableReader = tableCmd.ExecuteReader();
                    while (tableReader.Read())
                    {
                        var location = new Location();
                        location.LocationId = Convert.ToInt32(tableReader["Id"]);
                        location.Description = Convert.ToString(tableReader["Description"]);
                        location.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                        location.Country = Convert.ToString(tableReader["Country"]);
                        location.Latitude = Convert.ToDouble(tableReader["Latitude"]);
                        location.Longitude = Convert.ToDouble(tableReader["Longitude"]);
                        location.TimeBias = Convert.ToInt32(tableReader["TimeBias"]);

                        _db.Location.InsertOnSubmit(location);
                    }
                    _db.SubmitChanges();

                    tableReader.Close();

                    return true;
                }
                catch (Exception ex)
                {
                    DaliLogger.Error("Error when copying Locations.", ex);
                }
                
                return false;
            }

            return true;
            #endregion
        }

        /// <summary>
        /// Copies every NVs row, taking each number from the code after its first two characters,
        /// so "NV05" gives 5. It then queues default entries until 32 have been queued in total. A
        /// null or missing Mask becomes 255.255.255.255.
        /// </summary>
        protected bool ImportNetworkValues(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM NVs ORDER BY ID";
            
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();

                byte index = 0;
                while (tableReader.Read())
                {
                    // Disabled rows are included here, unlike in the enabled-only tables, so every
                    // row in the file takes a place in the count of 32.
                    var code = Convert.ToString(tableReader["Code"]).Trim().Remove(0, 2);
                    var nv = new NetworkValue();
                    nv.SiteId = parent.SiteId;
                    nv.ControllerId = parent.ControllerId;
                    nv.NetworkValueNo = Convert.ToInt32(code);
                    nv.Description = Convert.ToString(tableReader["Description"]).Trim();
                    nv.Location = Convert.ToString(tableReader["Location"]).Trim();
                    nv.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                    nv.Number = Convert.ToInt32(tableReader["Number"]);
                    nv.Type = Convert.ToInt16(tableReader["Type"]);
                    nv.SourceId = Convert.ToInt32(tableReader["SourceId"]);
                    nv.Param1 = Convert.ToInt32(tableReader["Param1"]);
                    nv.Param2 = Convert.ToInt32(tableReader["Param2"]);
                    nv.Flags = Convert.ToInt32(tableReader["Flags"]);

                    if (tableReader.HasColumn("Mask"))
                    {
                        var value = tableReader["Mask"];
                        nv.Mask = (value != DBNull.Value) ? Convert.ToString(value) : "255.255.255.255";
                    }
                    else
                    {
                        nv.Mask = "255.255.255.255";
                    }

                    _db.NetworkValue.InsertOnSubmit(nv);
                    index++;
                }

                // filling empty entries
                if (index < 32)
                {
                    // Padding numbers continue from the count of rows read, not from the codes.
                    // Example: after 30 rows, index is 30 and two defaults numbered 31 and 32 are
                    // added; after three rows, the defaults are numbered 4 to 32.
                    for (; index < 32; index++ )
                    {
                        var dummyNV = NetworkValue.CreateDefault();
                        dummyNV.SiteId = parent.SiteId;
                        dummyNV.ControllerId = parent.ControllerId;
                        dummyNV.NetworkValueNo = index + 1;
                        _db.NetworkValue.InsertOnSubmit(dummyNV);
                    }
                }

                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying NetworkValue.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Always creates eight outputs numbered 0-7, using the same read-ahead cursor as
        /// ImportInputs. Codes are expected as "OUT" followed by the number, which is how
        /// ExportOutputs writes them (OUT0 to OUT7). Flags and Restore are optional columns that
        /// default to 0.
        /// </summary>
        protected bool ImportOutputs(ControllerInfo parent)
        {
            #region legacy
            // only 8 outputs for each controller
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Outputs ORDER BY ID";

            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();
                short nextAvailableIndex = -1;
                for (var index = 0; index < 8; ++index)
                {
                    if (nextAvailableIndex < index)
                    {
                        if (tableReader.Read())
                        {
                            var code = Convert.ToString(tableReader["Code"]).Trim().Remove(0, 3); // remove "OUT" prefix
                            nextAvailableIndex = byte.Parse(code);
                        }
                    }
                    var output = new Output { SiteId = parent.SiteId, ControllerId = parent.ControllerId, OutputNo = Convert.ToInt16(index) };
                    if (index == nextAvailableIndex)
                    {
                        output.Description = Convert.ToString(tableReader["Description"]).Trim();
                        output.Location = Convert.ToString(tableReader["Location"]).Trim();
                        output.Enabled = Convert.ToBoolean(tableReader["Enabled"]);

                        if (tableReader.HasColumn("Flags"))
                        {
                            var value = tableReader["Flags"];
                            output.Flags = (value != DBNull.Value) ? Convert.ToInt16(value) : (short)0;
                        }
                        else
                        {
                            output.Flags = 0;
                        }

                        if (tableReader.HasColumn("Restore"))
                        {
                            var value = tableReader["Restore"];
                            output.RestoreOption = (value != DBNull.Value) ? Convert.ToInt16(value) : (short)0;
                        }
                        else
                        {
                            output.RestoreOption = 0;
                        }
                    }
                    else
                    {
                        output.Description = string.Empty;
                        output.Location = string.Empty;
                        output.Enabled = false;
                        output.Flags = 0;
                        output.RestoreOption = 0;
                    }
                    _db.Output.InsertOnSubmit(output);
                }
                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying Output.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Copies enabled Points rows, taking the line and address from the code: "PA" means line
        /// A, anything else line B, and the digits after the first two characters are the address,
        /// so "PB12" is line B address 12. A point already stored at that address is reused,
        /// otherwise a new one is created. DeviceType comes from the PointDevice with the row's
        /// DeviceId, which ImportDevices must already have stored, else 0. ECG settings are
        /// generated after submitting.
        /// </summary>
        protected bool ImportPoints(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Points WHERE Enabled = true ORDER BY ID";
            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();

                var savedDevices = new List<Point>();

                while (tableReader.Read())
                {
                    var code = Convert.ToString(tableReader["Code"]).Trim().Substring(0, 2); // PA or PB
                    var address = Convert.ToString(tableReader["Code"]).Trim().Remove(0, 2); // remove "PA" or "PB" prefix
                    // The address must parse as a byte; a code such as "PA" with no digits makes
                    // byte.Parse throw and the method return false.
                    short id = byte.Parse(address);
                    var line = (DaliLine)((code == "PA") ? 0 : 1);

                    var point = Point.FindByAddress(parent.SiteId, parent.ControllerId, line, id, false);
                    if (point == null)
                    {
                        point = new Point();
                    }
                    var deviceInfoId = Convert.ToInt32(tableReader["DeviceId"]);
                
                    // The cast to byte limits lookups to device ids 0-255, matching the byte
                    // parameter of FindByID.
                    var deviceType = PointDevice.FindByID(parent.ControllerId, (byte)deviceInfoId);
                
                    point.SiteId = parent.SiteId;
                    point.ControllerId = parent.ControllerId;
                    point.DeviceType = deviceType != null ? deviceType.DeviceType : 0;
                    point.DeviceTypeId = deviceInfoId;
                    point.Address = id;
                    point.Line = (short)line;
                    point.Location = Convert.ToString(tableReader["Location"]).Trim();
                    point.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                    point.PollStatus = Convert.ToBoolean(tableReader["PollStatus"]);
                    point.PollLevel = Convert.ToBoolean(tableReader["PollLevel"]);
                    // Imported points are never marked extended, and ExportPoints writes only
                    // non-extended points.
                    point.IsExtended = false;
                
                    if (tableReader.HasColumn("Priority"))
                    {
                        var value = tableReader["Priority"];
                        point.Priority = (value != DBNull.Value) && Convert.ToBoolean(value);
                    }
                    else
                    {
                        point.Priority = false;
                    }
                
                    if (tableReader.HasColumn("Settings"))
                    {
                        var value = tableReader["Settings"];
                        point.Settings = (value != DBNull.Value) ? Convert.ToString(value) : string.Empty;
                    }
                    else
                    {
                        point.Settings = string.Empty;
                    }
                
                    if (tableReader.HasColumn("Scenes"))
                    {
                        var value = tableReader["Scenes"];
                        point.Scene = (value != DBNull.Value) ? Convert.ToString(value) : string.Empty;
                    }
                    else
                    {
                        point.Scene = string.Empty;
                    }

                    if (tableReader.HasColumn("Extended"))
                    {
                        var value = tableReader["Extended"];
                        point.Extended = (value != DBNull.Value) ? Convert.ToString(value) : string.Empty;
                    }
                    else
                    {
                        point.Extended = string.Empty;
                    }

                    _db.Point.InsertOnSubmit(point);
                    savedDevices.Add(point);
                }
                _db.SubmitChanges();

                // Runs after SubmitChanges so each point has its PointId for its ECGSettings row.
                this.GenerateECGSettings(savedDevices);

                tableReader.Close();

                return true;
            }
            catch(Exception ex)
            {
                DaliLogger.Error("Error when copying Points.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Applies DoGenerateECGSettings to each point just imported; points whose model is not
        /// configurable are passed over inside it.
        /// </summary>
        protected void GenerateECGSettings(IList<Point> devices)
        {
            foreach(var device in devices)
            {
                this.DoGenerateECGSettings(device);
            }
        }

        /// <summary>
        /// Builds an ECGSettings record for a point whose Model is in Point.ConfigurableECGModels,
        /// decoding its hex Settings and Scene strings on top of CreateDefaultSettings. A string of
        /// the wrong length is ignored and its fields keep the defaults. The record is saved only
        /// when at least one string was decoded.
        /// </summary>
        protected void DoGenerateECGSettings(Point point)
        {
            if (point != null && Point.ConfigurableECGModels.Contains(point.Model))
            {
                var settings = point.Settings;
                bool hasSettings = false;

                var scenes = point.Scene;
                bool hasScene = false;

                var ecgSettings = ECGSettings.CreateDefaultSettings();
                ecgSettings.PointId = point.PointId;

                // read ECG settings 18 chars
                if (!string.IsNullOrEmpty(settings) && settings.Length == 18)
                {
                    hasSettings = true;
                    int intValue;

                    // Layout of the 18 characters: six two-digit bytes at offsets 0-11, single hex
                    // digits for fade time and fade rate at 12 and 13, then two group bytes at 14
                    // and 16. Example: characters 4-5 "FE" give MaxLevel 254. A pair that is not
                    // valid hex makes TryParse return false and set intValue to 0, so that field
                    // becomes 0 instead of keeping its default.
                    int.TryParse(settings.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.VersionNo = (byte) intValue;

                    int.TryParse(settings.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.DeviceType = (byte) intValue;

                    int.TryParse(settings.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.MaxLevel = (byte) intValue;

                    int.TryParse(settings.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.MinLevel = (byte) intValue;

                    int.TryParse(settings.Substring(8, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.SystemFailure = (byte) intValue;

                    int.TryParse(settings.Substring(10, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.PowerOnLevel = (byte) intValue;

                    int.TryParse(settings.Substring(12, 1), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.FadeTime = (byte) intValue;

                    int.TryParse(settings.Substring(13, 1), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.FadeRate = (byte) intValue;

                    int.TryParse(settings.Substring(14, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Group1To7 = (byte) intValue;

                    int.TryParse(settings.Substring(16, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Group8To15 = (byte) intValue;
                }

                // ECG scenes 32 chars
                if (!string.IsNullOrEmpty(scenes) && scenes.Length == 32)
                {
                    hasScene = true;
                    int intValue;

                    // Sixteen consecutive two-digit hex bytes, from Scene1 at offset 0 to Scene16
                    // at offset 30; invalid pairs become 0, as with the settings fields.
                    int.TryParse(scenes.Substring(0, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene1 = (byte) intValue;

                    int.TryParse(scenes.Substring(2, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene2 = (byte) intValue;

                    int.TryParse(scenes.Substring(4, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene3 = (byte) intValue;

                    int.TryParse(scenes.Substring(6, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene4 = (byte) intValue;

                    int.TryParse(scenes.Substring(8, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene5 = (byte) intValue;

                    int.TryParse(scenes.Substring(10, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene6 = (byte) intValue;

                    int.TryParse(scenes.Substring(12, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene7 = (byte) intValue;

                    int.TryParse(scenes.Substring(14, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene8 = (byte) intValue;

                    int.TryParse(scenes.Substring(16, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene9 = (byte) intValue;

                    int.TryParse(scenes.Substring(18, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene10 = (byte) intValue;

                    int.TryParse(scenes.Substring(20, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene11 = (byte) intValue;

                    int.TryParse(scenes.Substring(22, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene12 = (byte) intValue;

                    int.TryParse(scenes.Substring(24, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene13 = (byte) intValue;

                    int.TryParse(scenes.Substring(26, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene14 = (byte) intValue;

                    int.TryParse(scenes.Substring(28, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene15 = (byte) intValue;

                    int.TryParse(scenes.Substring(30, 2), System.Globalization.NumberStyles.HexNumber, null, out intValue);
                    ecgSettings.Scene16 = (byte) intValue;
                }

                // Without this check, a configurable point with neither string would get a row of
                // pure defaults.
                if (hasSettings || hasScene)
                {
                    ecgSettings.Save();
                }
            }
        }

        /// <summary>
        /// Copies every Profiles row and pads with disabled blank profiles so that at least four
        /// are queued. The index is incremented once before the padding loop so the loop counts
        /// profile numbers: after two rows, index becomes 3 and the loop adds profiles 3 and 4;
        /// with no rows, it adds 1 to 4. More than four rows are all kept.
        /// </summary>
        protected bool ImportProfiles(ControllerInfo parent)
        {
            #region legacy
            OleDbDataReader tableReader = null;
            string sTableSql = "SELECT * FROM Profiles ORDER BY ID";

            try
            {
                OleDbCommand tableCmd = new OleDbCommand(sTableSql, _oleDbConnection);
                tableReader = tableCmd.ExecuteReader();

                byte index = 0;
                while (tableReader.Read())
                {
                    var profile = new Profile();
                    profile.SiteId = parent.SiteId;
                    profile.ControllerId = parent.ControllerId;
                    profile.Description = Convert.ToString(tableReader["Description"]).Trim();
                    profile.Enabled = Convert.ToBoolean(tableReader["Enabled"]);
                    profile.TimerId = Convert.ToInt32(tableReader["TimerId"]);

                    _db.Profile.InsertOnSubmit(profile);
                    index++;
                }

                if (index < 4)
                {
                    index++;
                    for (; index <= 4; index++)
                    {
                        var profile = new Profile();
                        profile.SiteId = parent.SiteId;
                        profile.ControllerId = parent.ControllerId;
                        profile.Description = string.Empty;
                        profile.Enabled = false;
                        profile.TimerId = 0;

                        _db.Profile.InsertOnSubmit(profile);
                    }
                }

                _db.SubmitChanges();

                tableReader.Close();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when copying Profiles.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Replaces the Project table's content with a single row built from controller, writing
        /// empty strings for null text and 0 for null numbers. ControllerId goes into AltSiteID,
        /// which is what ImportControllerInfo reads back as the controller key. Returns false after
        /// logging on any error.
        /// </summary>
        protected bool ExportControllerInfo(ControllerInfo controller)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM Project";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                // OleDb binds parameters by position, not by name, so the AddWithValue calls must
                // stay in the same order as the VALUES list.
                sql = @"INSERT INTO Project (SiteID, AltSiteID, Description, [Address], IPAddress, Subnetmask, LoopA, LoopB, [Level], [Location], Longitude, Latitude, TimeBias, StandardText, SummerText) 
                        VALUES (@siteId, @altSiteId, @description, @address, @ipAddress, @subnetmask, @loopA, @loopB, @level, @location, @longitude, @latitude, @timeBias, @standardText, @summerText)";
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.AddWithValue("@siteId", controller.SiteId);
                cmd.Parameters.AddWithValue("@altSiteId", controller.ControllerId);
                cmd.Parameters.AddWithValue("@description", controller.Description ?? string.Empty);
                cmd.Parameters.AddWithValue("@address", controller.Address ?? string.Empty);
                cmd.Parameters.AddWithValue("@ipAddress", controller.IPAddress ?? string.Empty);
                cmd.Parameters.AddWithValue("@subnetmask", controller.SubnetMask ?? string.Empty);
                cmd.Parameters.AddWithValue("@loopA", controller.LineA ?? string.Empty);
                cmd.Parameters.AddWithValue("@loopB", controller.LineB ?? string.Empty);
                cmd.Parameters.AddWithValue("@level", controller.BuildingLevel ?? 0);
                cmd.Parameters.AddWithValue("@location", controller.Location ?? string.Empty);
                cmd.Parameters.AddWithValue("@longitude", controller.Longitude ?? 0d);
                cmd.Parameters.AddWithValue("@latitude", controller.Latitude ?? 0d);
                cmd.Parameters.AddWithValue("@timeBias", controller.TimeBias ?? 0);
                cmd.Parameters.AddWithValue("@standardText", controller.StandardText ?? string.Empty);
                cmd.Parameters.AddWithValue("@summerText", controller.SummerText ?? string.Empty);
                cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting ControllerInfo.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Groups as 128 rows, GA01-GA64 then GB01-GB64, with IDs 1 to 128. A cursor walks
        /// parent.Groups and writes a stored group into a slot only when its Code equals that
        /// slot's code, so the list must be ordered by slot. Every other slot gets a disabled row
        /// with null text, and all rows take the root category id found before the loop.
        /// </summary>
        protected bool ExportGroups(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM Groups";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                var categoryId = 0;
                // Lowest id among categories with Parent 0, read from the file before
                // ExportCategories rewrites it. Any failure, including the NULL result from a
                // table with no root, leaves 0, because Convert.ToInt32 throws on DBNull.
                sql = "SELECT MIN(ID) FROM [Categories] WHERE Parent = 0";
                try
                {
                    cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                    categoryId = Convert.ToInt32(cmd.ExecuteScalar());
                }
                catch (Exception)
                {
                    // default category is 0
                }

                try
                {
                    // Adds the Suspended column to older files. The ALTER fails when the column
                    // already exists, and that error is ignored.
                    sql = "ALTER TABLE [Groups] ADD COLUMN Suspended Boolean";
                    cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                    cmd.ExecuteNonQuery();
                }
                catch(Exception)
                {
                }

                sql = @"INSERT INTO Groups (ID, Code, Description, [Enabled], CategoryID, Inputs, Outputs, Points, Schedule, ScheduleFlags, NVs, Notes, SelectorID, Suspended) 
                        VALUES (@id, @code, @description, @enabled, @categoryId, @inputs, @outputs, @points, @schedule, @scheduleFlags, @nvs, @notes, @selectorId, @suspended)";

                // The command is built once and only the parameter values change per slot, so all
                // 128 inserts reuse the same statement.
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@categoryId", OleDbType.Integer);
                cmd.Parameters.Add("@inputs", OleDbType.VarChar);
                cmd.Parameters.Add("@outputs", OleDbType.VarChar);
                cmd.Parameters.Add("@points", OleDbType.VarChar);
                cmd.Parameters.Add("@schedule", OleDbType.VarChar);
                cmd.Parameters.Add("@scheduleFlags", OleDbType.VarChar);
                cmd.Parameters.Add("@nvs", OleDbType.VarChar);
                cmd.Parameters.Add("@notes", OleDbType.VarChar);
                cmd.Parameters.Add("@selectorId", OleDbType.Integer);
                cmd.Parameters.Add("@suspended", OleDbType.Boolean);

                var groups = parent.Groups;

                var index = 0;
                for (var i = 0; i < 128; i++)
                {
                    // group A : 01 - 64
                    // group B : 01 - 64
                    var groupCode = string.Format("{0}{1}", (i < 64) ? "GA" : "GB", ((i % 64) + 1).ToString("00"));

                    // Example: i = 70 gives (70 % 64) + 1 = 7 on side B, so the slot code is GB07
                    // with ID 71. A stored group fills it only if the next group in the list has
                    // that code; a group out of order blocks every later match.
                    if (index < groups.Count() && groups[index].Code == groupCode)
                    {
                        var @group = groups[index];
                        // The mask is padded to eight characters on the entity itself as well as
                        // in the row written.
                        @group.Inputs = this.FormatInputMask(@group.Inputs);

                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = @group.Code;
                        cmd.Parameters["@description"].Value = @group.Description;
                        cmd.Parameters["@enabled"].Value = true;
                        cmd.Parameters["@categoryId"].Value = categoryId;
                        cmd.Parameters["@inputs"].Value = @group.Inputs ?? string.Empty;
                        cmd.Parameters["@outputs"].Value = @group.Outputs ?? string.Empty;
                        cmd.Parameters["@points"].Value = @group.Points ?? string.Empty;
                        cmd.Parameters["@schedule"].Value = @group.Schedule ?? string.Empty;
                        cmd.Parameters["@scheduleFlags"].Value = @group.ScheduleFlags ?? string.Empty;
                        cmd.Parameters["@nvs"].Value = @group.NVs ?? string.Empty;
                        cmd.Parameters["@notes"].Value = @group.Notes ?? string.Empty;
                        // Reverses the minus one from ImportGroups, so a stored 2 is written as 3;
                        // null stays null.
                        cmd.Parameters["@selectorId"].Value = (@group.SelectorId != null) ? @group.SelectorId + 1 : null;
                        cmd.Parameters["@suspended"].Value = @group.ShouldReadSelector;

                        index++;
                    }
                    else
                    {
                        // default group (de-initialize)
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = DBNull.Value;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@categoryId"].Value = categoryId;
                        cmd.Parameters["@inputs"].Value = DBNull.Value;
                        cmd.Parameters["@outputs"].Value = DBNull.Value;
                        cmd.Parameters["@points"].Value = DBNull.Value;
                        cmd.Parameters["@schedule"].Value = DBNull.Value;
                        cmd.Parameters["@scheduleFlags"].Value = DBNull.Value;
                        cmd.Parameters["@nvs"].Value = DBNull.Value;
                        cmd.Parameters["@notes"].Value = DBNull.Value;
                        // Unused slots get SelectorID 1, which ImportGroups would read back as 0.
                        cmd.Parameters["@selectorId"].Value = 1;
                        cmd.Parameters["@suspended"].Value = false;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Groups.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Timers as 128 rows with IDs 1-128, matching stored timers by Id instead of by
        /// code. Timers must be listed in ascending Id for the cursor to reach them. Unused slots
        /// get a disabled row with a null code and fixed default values.
        /// </summary>
        protected bool ExportTimers(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM Timers";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Timers (ID, Code, Description, [Enabled], StartDate, Duration, Frequency, Mask, Style, StartTime, EndTime, [Interval]) 
                        VALUES (@id, @code, @description, @enabled, @startDate, @duration, @frequency, @mask, @style, @startTime, @endTime, @interval)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@startDate", OleDbType.Date);
                cmd.Parameters.Add("@duration", OleDbType.Integer);
                cmd.Parameters.Add("@frequency", OleDbType.Integer);
                cmd.Parameters.Add("@mask", OleDbType.Integer);
                cmd.Parameters.Add("@style", OleDbType.Integer);
                cmd.Parameters.Add("@startTime", OleDbType.Integer);
                cmd.Parameters.Add("@endTime", OleDbType.Integer);
                cmd.Parameters.Add("@interval", OleDbType.Integer);

                var timers = parent.Timers;

                var index = 0;
                for (var i = 1; i <= 128; i++)
                {
                    if (index < timers.Count() && timers[index].Id == i)
                    {
                        var timer = timers[index];
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = timer.Code;
                        cmd.Parameters["@description"].Value = timer.Description ?? string.Empty;
                        cmd.Parameters["@enabled"].Value = timer.Enabled;
                        // A null start date falls back to Timer.DefaultStartDate and a null
                        // frequency to 0.
                        cmd.Parameters["@startDate"].Value = timer.StartDate ?? Timer.DefaultStartDate;
                        cmd.Parameters["@duration"].Value = timer.Duration;
                        cmd.Parameters["@frequency"].Value = timer.Frequency ?? 0;
                        cmd.Parameters["@mask"].Value = timer.Mask;
                        cmd.Parameters["@style"].Value = timer.Style;
                        cmd.Parameters["@startTime"].Value = timer.StartTime;
                        cmd.Parameters["@endTime"].Value = timer.EndTime;
                        cmd.Parameters["@interval"].Value = timer.Interval;

                        index++;
                    }
                    else
                    {
                        // default timer (de-initialize)
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = DBNull.Value;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@startDate"].Value = Timer.DefaultStartDate;
                        cmd.Parameters["@duration"].Value = 0;
                        cmd.Parameters["@frequency"].Value = 0;
                        cmd.Parameters["@mask"].Value = 64;
                        cmd.Parameters["@style"].Value = 0;
                        cmd.Parameters["@startTime"].Value = 60;
                        cmd.Parameters["@endTime"].Value = 0;
                        cmd.Parameters["@interval"].Value = 0;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Timers.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Sequences as 32 slots SEQ01-SEQ32 matched by code. Unused slots keep their code
        /// but are disabled, with null description and steps.
        /// </summary>
        protected bool ExportSequences(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM Sequences";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Sequences (ID, Code, Description, [Enabled], Steps) 
                        VALUES (@id, @code, @description, @enabled, @steps)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@steps", OleDbType.VarChar);

                var sequences = parent.Sequences;

                var index = 0;
                for (var i = 0; i < 32; i++)
                {
                    var seqCode = string.Format("SEQ{0}", (i + 1).ToString("00"));

                    if (index < sequences.Count() && sequences[index].Code == seqCode)
                    {
                        var sequence = sequences[index];
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = sequence.Code;
                        cmd.Parameters["@description"].Value = sequence.Description ?? string.Empty;
                        cmd.Parameters["@enabled"].Value = sequence.Enabled;
                        cmd.Parameters["@steps"].Value = sequence.Steps ?? string.Empty;

                        index++;
                    }
                    else
                    {
                        // default sequence (de-initialize)
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = seqCode;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@steps"].Value = DBNull.Value;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Sequences.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Holidays as 20 slots HOL01-HOL20 matched by code, which is why ImportHolidays
        /// gives uncoded holidays a HOLnn code. Matched holidays are always written as enabled;
        /// unused slots get a null date and duration 1.
        /// </summary>
        protected bool ExportHolidays(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM Holidays";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Holidays (ID, Code, Description, [Enabled], [Date], Duration) 
                        VALUES (@id, @code, @description, @enabled, @startDate, @duration)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@startDate", OleDbType.Date);
                cmd.Parameters.Add("@duration", OleDbType.Integer);

                var holidays = parent.Holidays;

                var index = 0;
                for (var i = 1; i <= 20; i++)
                {
                    var holCode = string.Format("HOL{0}", i.ToString("00"));

                    if (index < holidays.Count() && holidays[index].Code == holCode)
                    {
                        var holiday = holidays[index];
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = holiday.Code;
                        cmd.Parameters["@description"].Value = holiday.Description ?? string.Empty;
                        cmd.Parameters["@enabled"].Value = true;
                        cmd.Parameters["@startDate"].Value = holiday.StartDate;
                        cmd.Parameters["@duration"].Value = holiday.Duration;

                        index++;
                    }
                    else
                    {
                        // default holiday (de-initialize)
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = holCode;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@startDate"].Value = DBNull.Value;
                        cmd.Parameters["@duration"].Value = 1;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Holidays.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites ActionLists as 20 slots LST01-LST20 matched by code, the form ImportActionLists
        /// produces. Unused slots are disabled with a null code.
        /// </summary>
        protected bool ExportActionLists(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM ActionLists";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO ActionLists (ID, Code, Description, [Enabled], Len, Flags, Actions) 
                        VALUES (@id, @code, @description, @enabled, @len, @flags, @action)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@len", OleDbType.SmallInt);
                cmd.Parameters.Add("@flags", OleDbType.SmallInt);
                cmd.Parameters.Add("@action", OleDbType.VarChar);

                var actionLists = parent.ActionLists;
                var index = 0;
                for (var i = 1; i <= 20; i++)
                {
                    string actLstCode = string.Format("LST{0}", i.ToString("00"));
                    if (index < actionLists.Count && actionLists[index].Code == actLstCode)
                    {
                        var actionList = actionLists[index];
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = actionList.Code;
                        cmd.Parameters["@description"].Value = actionList.Description ?? string.Empty;
                        cmd.Parameters["@enabled"].Value = actionList.Enabled;
                        cmd.Parameters["@len"].Value = actionList.Length;
                        cmd.Parameters["@flags"].Value = actionList.Flags;
                        cmd.Parameters["@action"].Value = actionList.Actions ?? string.Empty;

                        index++;
                    }
                    else
                    {
                        // default action list (de-initialize)
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = DBNull.Value;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@len"].Value = 0;
                        cmd.Parameters["@flags"].Value = 0;
                        cmd.Parameters["@action"].Value = DBNull.Value;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting ActionList.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Categories from parent.Categories, numbering them 1, 2, 3 in list order, with
        /// Parent values written unchanged. When the controller has none, a single enabled "Root"
        /// row with ID 1 and Parent 0 is written, so the file always has a top-level category.
        /// </summary>
        protected bool ExportCategories(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM Categories";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Categories (ID, Category, [Enabled], Parent, IconIndex, Background, Display, [Password], PosX, PosY, Alignment) 
                        VALUES (@id, @category, @enabled, @parent, @iconIndex, @background, @display, @password, @posX, @posY, @alignment)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@category", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@parent", OleDbType.SmallInt);
                cmd.Parameters.Add("@iconIndex", OleDbType.SmallInt);
                cmd.Parameters.Add("@background", OleDbType.VarChar);
                cmd.Parameters.Add("@display", OleDbType.SmallInt);
                cmd.Parameters.Add("@password", OleDbType.VarChar);
                cmd.Parameters.Add("@posX", OleDbType.Integer);
                cmd.Parameters.Add("@posY", OleDbType.Integer);
                cmd.Parameters.Add("@alignment", OleDbType.Integer);

                var index = 0;
                var categories = parent.Categories;
                if (categories.Any())
                {
                    foreach (var category in categories)
                    {
                        cmd.Parameters["@id"].Value = ++index;
                        cmd.Parameters["@category"].Value = category.Name ?? string.Empty;
                        cmd.Parameters["@enabled"].Value = category.Enabled;
                        cmd.Parameters["@parent"].Value = category.Parent;
                        cmd.Parameters["@iconIndex"].Value = category.IconIndex;
                        cmd.Parameters["@background"].Value = category.Background;
                        cmd.Parameters["@display"].Value = category.Display;
                        cmd.Parameters["@password"].Value = category.Password ?? string.Empty;
                        cmd.Parameters["@posX"].Value = category.PosX;
                        cmd.Parameters["@posY"].Value = category.PosY;
                        cmd.Parameters["@alignment"].Value = category.Alignment;

                        cmd.ExecuteNonQuery();
                    }
                }
                else
                {
                    // create a root category if no category is available
                    cmd.Parameters["@id"].Value = 1;
                    cmd.Parameters["@category"].Value = "Root";
                    cmd.Parameters["@enabled"].Value = true;
                    cmd.Parameters["@parent"].Value = 0;
                    cmd.Parameters["@iconIndex"].Value = 1;
                    cmd.Parameters["@background"].Value = string.Empty;
                    cmd.Parameters["@display"].Value = 0;
                    cmd.Parameters["@password"].Value = string.Empty;
                    cmd.Parameters["@posX"].Value = 0;
                    cmd.Parameters["@posY"].Value = 0;
                    cmd.Parameters["@alignment"].Value = 0;

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Categories.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Devices as 41 rows, slots 0 to 40, after widening Description to 200 characters
        /// and adding the Datasheet column to older files. When _ShouldOffsetDeviceInfoIndex is
        /// set, slot i looks for stored DeviceId i - 1 and writes it as i; otherwise slot i looks
        /// for DeviceId i. Devices must be ordered by DeviceId, and unmatched slots get a disabled
        /// row with ID i.
        /// </summary>
        protected bool ExportDevices(ControllerInfo parent)
        {
            #region legacy
            try
            {
                this.EnsureTextColumnLength("Devices", "Description", 200);

                // delete existing items
                string sql = "DELETE * FROM Devices";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                try
                {
                    sql = "ALTER TABLE [Devices] ADD COLUMN Datasheet TEXT";
                    cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                    cmd.ExecuteNonQuery();
                }
                catch(Exception)
                {
                }

                // Parameters bind by position under OleDb, so the names in the VALUES list are not
                // matched against the Add calls. What counts is that the Add order below follows
                // the column list.
                sql = @"INSERT INTO Devices (ID, Code, Description, [Enabled], DeviceType, Manufacturer, ActuatorType, LampType, LampCount, SavingsID, Datasheet) 
                        VALUES (@category, @enabled, @parent, @iconIndex, @background, @display, @password, @posX, @posY, @alignment, @datasheet)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@deviceType", OleDbType.Integer);
                cmd.Parameters.Add("@manufacturer", OleDbType.VarChar);
                cmd.Parameters.Add("@actuatorType", OleDbType.SmallInt);
                cmd.Parameters.Add("@lampType", OleDbType.SmallInt);
                cmd.Parameters.Add("@lampCount", OleDbType.SmallInt);
                cmd.Parameters.Add("@savingsId", OleDbType.Integer);
                cmd.Parameters.Add("@datasheet", OleDbType.VarChar);

                var index = 0;
                var devices = parent.PointDevices;
                for (var i = 0; i <= 40; i++)
                {
                    // Example with the offset: slot 0 looks for DeviceId -1 and is written as a
                    // default row with ID 0, then slot 1 finds DeviceId 0 and writes it with ID 1.
                    var deviceId = _ShouldOffsetDeviceInfoIndex ? i - 1 : i;
                    
                    if (index < devices.Count() && devices[index].DeviceId == deviceId)
                    {
                        var device = devices[index];
                        var description = device.Description ?? string.Empty;

                        cmd.Parameters["@id"].Value = _ShouldOffsetDeviceInfoIndex ? device.DeviceId + 1 : device.DeviceId;
                        cmd.Parameters["@code"].Value = device.Code;
                        // Cut to 200 characters to fit the column width set up above.
                        cmd.Parameters["@description"].Value = FormatHelper.LimitTextLength(description, 200);
                        cmd.Parameters["@enabled"].Value = device.Enabled;
                        cmd.Parameters["@deviceType"].Value = device.DeviceType;
                        cmd.Parameters["@manufacturer"].Value = device.Manufacturer ?? string.Empty;
                        cmd.Parameters["@actuatorType"].Value = device.ActuatorType;
                        cmd.Parameters["@lampType"].Value = device.LampType;
                        cmd.Parameters["@lampCount"].Value = device.LampCount;
                        cmd.Parameters["@savingsId"].Value = device.SavingsId;
                        cmd.Parameters["@datasheet"].Value = device.Datasheet ?? string.Empty;

                        index++;
                    }
                    else // if the device doesn't exist then export the default
                    {
                        string empty = string.Empty;
                        cmd.Parameters["@id"].Value = i;
                        cmd.Parameters["@code"].Value = DBNull.Value;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@deviceType"].Value = 0;
                        cmd.Parameters["@manufacturer"].Value = DBNull.Value;
                        cmd.Parameters["@actuatorType"].Value = 0;
                        cmd.Parameters["@lampType"].Value = 0;
                        cmd.Parameters["@lampCount"].Value = 1;
                        cmd.Parameters["@savingsId"].Value = 0;
                        cmd.Parameters["@datasheet"].Value = empty;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Devices.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites InputProfiles as 32 inputs by 4 profiles, 128 rows with InputId 1-32. A stored
        /// profile fills a slot when its parent input's InputNo plus one equals the slot's input
        /// and its ProfileId equals the slot's profile, so profiles must be ordered by input
        /// number, then profile. A profile with no ParentInput blocks the cursor for the rest of
        /// the table.
        /// </summary>
        protected bool ExportInputProfiles(ControllerInfo parent)
        {
            #region legacy
            try
            {
                // delete existing items
                string sql = "DELETE * FROM InputProfiles";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO InputProfiles (InputId, ProfileId, [Enabled], InputType, Param1, Param2, Param3, Param4, Param5, Param6, Param7, Param8)
                        VALUES (@inputId, @profileId, @enabled, @inputType, @param1, @param2, @param3, @param4, @param5, @param6, @param7, @param8)";

                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.Parameters.Add("@inputId", OleDbType.Integer);
                cmd.Parameters.Add("@profileId", OleDbType.Integer);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@inputType", OleDbType.SmallInt);
                cmd.Parameters.Add("@param1", OleDbType.Double);
                cmd.Parameters.Add("@param2", OleDbType.Double);
                cmd.Parameters.Add("@param3", OleDbType.Double);
                cmd.Parameters.Add("@param4", OleDbType.Double);
                cmd.Parameters.Add("@param5", OleDbType.Double);
                cmd.Parameters.Add("@param6", OleDbType.Double);
                cmd.Parameters.Add("@param7", OleDbType.Double);
                cmd.Parameters.Add("@param8", OleDbType.Double);

                var index = 0;
                var paramDefaultValues = new[,]
                                         {
                                             {-32763,    -32768,     4095,       4095},
                                             {-32763,    -32768,     4095,       -32256},
                                             {4095,      4095,       4095,       4095},
                                             {4095,      4095,       4095,       4095}
                                         };

                var inputProfiles = parent.InputProfiles;

                // Inputs 17 to 32 have no stored profiles after an import of 16 inputs, so they
                // are always written from the defaults.
                for (var i = 1; i <= 32; i++)
                    for (var j = 1; j <= 4; j++)
                    {
                        if (index < inputProfiles.Count 
                            && inputProfiles[index].ParentInput != null
                            && inputProfiles[index].ParentInput.InputNo + 1 == i // plus 1 to match with the code
                            && inputProfiles[index].ProfileId == j)
                        {
                            var inputProfile = inputProfiles[index];
                            cmd.Parameters["@inputId"].Value = i;
                            cmd.Parameters["@profileId"].Value = inputProfile.ProfileId;
                            cmd.Parameters["@enabled"].Value = inputProfile.Enabled;
                            cmd.Parameters["@inputType"].Value = inputProfile.InputType;
                            cmd.Parameters["@param1"].Value = inputProfile.Param1;
                            cmd.Parameters["@param2"].Value = inputProfile.Param2;
                            cmd.Parameters["@param3"].Value = inputProfile.Param3;
                            cmd.Parameters["@param4"].Value = inputProfile.Param4;
                            cmd.Parameters["@param5"].Value = inputProfile.Param5;
                            cmd.Parameters["@param6"].Value = inputProfile.Param6;
                            cmd.Parameters["@param7"].Value = inputProfile.Param7;
                            cmd.Parameters["@param8"].Value = inputProfile.Param8;

                            index++;
                        }
                        else
                        {
                            // default input profile (de-initialize)
                            cmd.Parameters["@inputId"].Value = i;
                            cmd.Parameters["@profileId"].Value = j;
                            cmd.Parameters["@enabled"].Value = false;
                            cmd.Parameters["@inputType"].Value = 5;
                            // Unused slots take Param1-Param4 from row j - 1 of
                            // paramDefaultValues, so each profile number has its own defaults,
                            // plus input type 5, Param6 1000 and Param7 100.
                            cmd.Parameters["@param1"].Value = paramDefaultValues[j - 1, 0];
                            cmd.Parameters["@param2"].Value = paramDefaultValues[j - 1, 1];
                            cmd.Parameters["@param3"].Value = paramDefaultValues[j - 1, 2];
                            cmd.Parameters["@param4"].Value = paramDefaultValues[j - 1, 3];
                            cmd.Parameters["@param5"].Value = 0;
                            cmd.Parameters["@param6"].Value = 1000;
                            cmd.Parameters["@param7"].Value = 100;
                            cmd.Parameters["@param8"].Value = 0;
                        }

                        cmd.ExecuteNonQuery();
                    }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting InputProfile.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Inputs as 32 slots IN00-IN31 with IDs 1-32, matched by code, after widening
        /// Description and Location to 200 characters. Matched rows are written with a code rebuilt
        /// from InputNo. Unused slots keep their slot code but are disabled with null text.
        /// </summary>
        protected bool ExportInputs(ControllerInfo parent)
        {
            #region legacy
            try
            {
                this.EnsureTextColumnLength("Inputs", "Description", 200);
                this.EnsureTextColumnLength("Inputs", "Location", 200);

                // delete existing items
                string sql = "DELETE * FROM Inputs";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Inputs (ID, Code, Description, Location, [Enabled], Inverted)
                        VALUES (@id, @code, @description, @location, @enabled, @inverted)";
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);

                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@location", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@inverted", OleDbType.Boolean);

                var index = 0;
                var inputs = parent.Inputs;
                for(var i = 0; i < 32; i++)
                {
                    // Example: slot 5 has code IN05 and ID 6; ImportInputs parses IN05 back to
                    // input number 5.
                    var controlCode = string.Format("IN{0}", i.ToString("00"));
                    if (index < inputs.Count() && inputs[index].Code == controlCode)
                    {
                        var input = inputs[index];
                        var description = input.Description ?? string.Empty;
                        var location = input.Location ?? string.Empty;

                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = string.Format("IN{0:00}", input.InputNo);
                        cmd.Parameters["@description"].Value = FormatHelper.LimitTextLength(description, 200);
                        cmd.Parameters["@location"].Value = FormatHelper.LimitTextLength(location, 200);
                        cmd.Parameters["@enabled"].Value = input.Enabled;
                        cmd.Parameters["@inverted"].Value = input.Inverted;

                        index++;
                    }
                    else
                    {
                        // default input (de-initialize)
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = controlCode;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@location"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@inverted"].Value = false;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Input.", ex);
            }

            return false;
            #endregion
        }

        protected bool ExportNetworkValues(ControllerInfo parent)
        {
            #region legacy
            try
            {
                this.EnsureTextColumnLength("NVs", "Description", 200);
                this.EnsureTextColumnLength("NVs", "Location", 100);

                // delete existing items
                string sql = "DELETE * FROM NVs";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                try
                {
                    sql = "ALTER TABLE [NVs] ADD COLUMN Mask TEXT";
                    cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                    cmd.ExecuteNonQuery();
                }
                catch(Exception)
                {
                }
                
                sql = @"INSERT INTO NVs (ID, Code, Description, Location, [Enabled], [Number], [Type], SourceId, Param1, Param2, Flags, Mask)
                        VALUES (@id, @code, @description, @location, @enabled, @number, @type, @sourceId, @param1, @param2, @flags, @mask)";
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);

                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@location", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@number", OleDbType.Integer);
                cmd.Parameters.Add("@type", OleDbType.SmallInt);
                cmd.Parameters.Add("@sourceId", OleDbType.Integer);
                cmd.Parameters.Add("@param1", OleDbType.Integer);
                cmd.Parameters.Add("@param2", OleDbType.Integer);
                cmd.Parameters.Add("@flags", OleDbType.Integer);
                cmd.Parameters.Add("@mask", OleDbType.VarChar);

                var index = 0;
                var networkValues = parent.NetworkValues;
                for (var i = 0; i < 32; i++)
                {
                    if (index < networkValues.Count() && networkValues[index].NetworkValueNo == i + 1)
                    {
                        var networkValue = networkValues[index];
                        var description = networkValue.Description ?? string.Empty;
                        var location = networkValue.Location ?? string.Empty;
                        
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = networkValue.Code;
                        cmd.Parameters["@description"].Value = FormatHelper.LimitTextLength(description, 200);
                        cmd.Parameters["@location"].Value = FormatHelper.LimitTextLength(location, 100);

                        cmd.Parameters["@enabled"].Value = networkValue.Enabled;
                        cmd.Parameters["@number"].Value = networkValue.Number;
                        cmd.Parameters["@type"].Value = networkValue.Type;
                        cmd.Parameters["@sourceId"].Value = networkValue.SourceId;
                        cmd.Parameters["@param1"].Value = networkValue.Param1;
                        cmd.Parameters["@param2"].Value = networkValue.Param2;
                        cmd.Parameters["@flags"].Value = networkValue.Flags;
                        cmd.Parameters["@mask"].Value = !string.IsNullOrEmpty(networkValue.Mask) ? networkValue.Mask : "255.255.255.255";

                        index++;
                    }
                    else
                    {
                        // default network value (de-initialize)
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = string.Format("NV{0:00}", i + 1);
                        cmd.Parameters["@description"].Value = string.Empty;
                        cmd.Parameters["@location"].Value = string.Empty;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@number"].Value = 0;
                        cmd.Parameters["@type"].Value = 0;
                        cmd.Parameters["@sourceId"].Value = 0;
                        cmd.Parameters["@param1"].Value = 0;
                        cmd.Parameters["@param2"].Value = 2;
                        cmd.Parameters["@flags"].Value = 0;
                        cmd.Parameters["@mask"].Value = "255.255.255.255";
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting NetworkValue.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Outputs as eight slots OUT0-OUT7 matched by code, with IDs 1-8. Flags and
        /// Restore columns are added to older files first, and the failures when they already exist
        /// are ignored.
        /// </summary>
        protected bool ExportOutputs(ControllerInfo parent)
        {
            #region legacy
            try
            {
                this.EnsureTextColumnLength("Outputs", "Description", 200);
                this.EnsureTextColumnLength("Outputs", "Location", 100);

                // delete existing items
                string sql = "DELETE * FROM Outputs";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                try
                {
                    sql = "ALTER TABLE [Outputs] ADD COLUMN Flags BYTE";
                    cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }

                try
                {
                    sql = "ALTER TABLE [Outputs] ADD COLUMN [Restore] BYTE";
                    cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception)
                {
                }

                sql = @"INSERT INTO Outputs (ID, Code, Description, Location, [Enabled], Flags, [Restore])
                        VALUES (@id, @code, @description, @location, @enabled, @flags, @restore)";
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);

                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@location", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@flags", OleDbType.Integer);
                cmd.Parameters.Add("@restore", OleDbType.Integer);

                var index = 0;
                var outputs = parent.Outputs;
                for (var i = 0; i < 8; i++)
                {
                    // Single-digit format: slot 3 gives "OUT3", which ImportOutputs parses back by
                    // removing three characters.
                    var controlCode = string.Format("OUT{0}", i.ToString("0"));
                    if (index < outputs.Count() && outputs[index].Code == controlCode)
                    {
                        var output = outputs[index];
                        var description = output.Description ?? string.Empty;
                        var location = output.Location ?? string.Empty;

                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = output.Code;
                        cmd.Parameters["@description"].Value = FormatHelper.LimitTextLength(description, 200);
                        cmd.Parameters["@location"].Value = FormatHelper.LimitTextLength(location, 100);
                        cmd.Parameters["@enabled"].Value = output.Enabled;
                        cmd.Parameters["@flags"].Value = output.Flags;
                        cmd.Parameters["@restore"].Value = output.RestoreOption;

                        index++;
                    }
                    else
                    {
                        // default output (de-initialize)
                        cmd.Parameters["@id"].Value = i + 1;
                        cmd.Parameters["@code"].Value = controlCode;
                        cmd.Parameters["@description"].Value = DBNull.Value;
                        cmd.Parameters["@location"].Value = DBNull.Value;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@flags"].Value = 0;
                        cmd.Parameters["@restore"].Value = 0;
                    }

                    cmd.ExecuteNonQuery();
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Outputs.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Rewrites Points as 128 rows, 64 per line, after dropping extended points from the list.
        /// Slot (i, j) has ID j+1 on line A and j+65 on line B, and code PA00-PA63 or PB00-PB63;
        /// stored points are matched by code in that order. Before writing, a point without
        /// DeviceTypeId gets the first device of its DeviceType, or 0. The offset is then applied,
        /// and any stored ECGSettings are re-encoded into Settings and Scene.
        /// </summary>
        protected bool ExportPoints(ControllerInfo parent)
        {
            #region legacy
            try
            {
                this.EnsureTextColumnLength("Points", "Description", 200);
                this.EnsureTextColumnLength("Points", "Location", 200);

                // delete existing items
                string sql = "DELETE * FROM Points";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Points (ID, Code, Description, Location, [Enabled], PollStatus, PollLevel, Priority, DeviceId, Settings, Scenes, Extended)
                        VALUES (@id, @code, @description, @location, @enabled, @pollStatus, @pollLevel, @priority, @deviceId, @settings, @scenes, @extended)";
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);

                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@code", OleDbType.VarChar);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@location", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@pollStatus", OleDbType.Boolean);
                cmd.Parameters.Add("@pollLevel", OleDbType.Boolean);
                cmd.Parameters.Add("@priority", OleDbType.Boolean);
                cmd.Parameters.Add("@deviceId", OleDbType.SmallInt);
                cmd.Parameters.Add("@settings", OleDbType.VarChar);
                cmd.Parameters.Add("@scenes", OleDbType.VarChar);
                cmd.Parameters.Add("@extended", OleDbType.VarChar);

                var index = 0;
                IList<Point> points = parent.Points;
                // Extended points are left out before the cursor starts, so they take no slot and
                // cannot block matches.
                points = points.Where(pt => pt.IsExtended == false).ToList();
                
                for (int i = 0; i < 2; i++) //2 = line A and line B
                {
                    for (int j = 0; j < 64; j++)
                    {
                        // Example: line B with j = 5 gives ID 70 and code PB05.
                        int address = (i == 0) ? j + 1 : j + 65;
                        var pointCode = string.Format("P{0}{1}", (i == 0) ? "A" : "B", j.ToString("00"));

                        if (index < points.Count() && points[index].Code == pointCode)
                        {
                            var point = points[index];
                            if (!point.DeviceTypeId.HasValue)
                            {
                                // The chosen id is stored on the in-memory point, and the offset
                                // below is then added to it in the same pass.
                                var deviceInfos = PointDevice.FindByDeviceType(point.SiteId, point.ControllerId, point.DeviceType);
                                if (deviceInfos != null && deviceInfos.Any())
                                {
                                    point.DeviceTypeId = deviceInfos.First().DeviceId;
                                }
                                else
                                {
                                    point.DeviceTypeId = 0;
                                }
                            }

                            if (_ShouldOffsetDeviceInfoIndex)
                            {
                                // Applied to every matched point when device ids were shifted,
                                // keeping the point's DeviceId in step with the IDs ExportDevices
                                // wrote.
                                point.DeviceTypeId = (point.DeviceTypeId != null) ? point.DeviceTypeId + 1 : null;
                            }

                            var description = point.Description ?? string.Empty;
                            var location = point.Location ?? string.Empty;

                            // ECG settings saved in the store take precedence over the point's
                            // stored strings. GenerateSettings and GenerateScenes produce the
                            // layouts DoGenerateECGSettings reads on import.
                            var ecgSettings = ECGSettings.FindByPointId(point.PointId);
                            if (ecgSettings != null)
                            {
                                point.Settings = this.GenerateSettings(ecgSettings);
                                point.Scene = this.GenerateScenes(ecgSettings);                                
                            }

                            cmd.Parameters["@id"].Value = address;
                            cmd.Parameters["@code"].Value = point.Code;
                            cmd.Parameters["@description"].Value = FormatHelper.LimitTextLength(description, 200);
                            cmd.Parameters["@location"].Value = FormatHelper.LimitTextLength(location, 200);
                            cmd.Parameters["@enabled"].Value = point.Enabled;
                            cmd.Parameters["@pollStatus"].Value = point.PollStatus;
                            cmd.Parameters["@pollLevel"].Value = point.PollLevel;
                            cmd.Parameters["@priority"].Value = point.Priority;
                            // DeviceTypeId has a value by this point, because the branch above
                            // fills it when missing.
                            cmd.Parameters["@deviceId"].Value = point.DeviceTypeId.Value;
                            cmd.Parameters["@settings"].Value = point.Settings ?? string.Empty;
                            cmd.Parameters["@scenes"].Value = point.Scene ?? string.Empty;
                            cmd.Parameters["@extended"].Value = point.Extended ?? string.Empty;

                            index++;
                        }
                        else
                        {
                            // default list (de-initialize)
                            cmd.Parameters["@id"].Value = address;
                            cmd.Parameters["@code"].Value = pointCode;
                            cmd.Parameters["@description"].Value = DBNull.Value;
                            cmd.Parameters["@location"].Value = DBNull.Value;
                            cmd.Parameters["@enabled"].Value = false;
                            cmd.Parameters["@pollStatus"].Value = true;
                            cmd.Parameters["@pollLevel"].Value = false;
                            cmd.Parameters["@priority"].Value = false;
                            cmd.Parameters["@deviceId"].Value = 1;
                            cmd.Parameters["@settings"].Value = DBNull.Value;
                            // The default scene string is 32 characters long, the length
                            // DoGenerateECGSettings requires.
                            cmd.Parameters["@scenes"].Value = "FFFFFFFFFFFFFFFFFFFFFFFFFFFFFFFF";
                            cmd.Parameters["@extended"].Value = DBNull.Value;
                        }

                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Points.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Encodes ECG settings back into a settings string: six fields as two hex digits, fade
        /// time and fade rate as one digit each, then the two group bytes, giving the 18-character
        /// layout read on import. Returns an empty string after logging if formatting fails.
        /// </summary>
        protected string GenerateSettings(ECGSettings ecgSettings)
        {
            try
            {
                string settings = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X1}{7:X1}{8:X2}{9:X2}", 
                    ecgSettings.VersionNo,
                    ecgSettings.DeviceType,
                    ecgSettings.MaxLevel,
                    ecgSettings.MinLevel,
                    ecgSettings.SystemFailure,
                    ecgSettings.PowerOnLevel, 
                    ecgSettings.FadeTime,
                    ecgSettings.FadeRate, 
                    ecgSettings.Group1To7,
                    ecgSettings.Group8To15);

                return settings;
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to generate ECG settings.", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Encodes the sixteen scene levels as two uppercase hex digits each, 32 characters in
        /// Scene1-Scene16 order. For example, a Scene1 of 254 starts the string with "FE".
        /// </summary>
        protected string GenerateScenes(ECGSettings ecgSettings)
        {
            try
            {
                string scenes = string.Format("{0:X2}{1:X2}{2:X2}{3:X2}{4:X2}{5:X2}{6:X2}{7:X2}{8:X2}{9:X2}{10:X2}{11:X2}{12:X2}{13:X2}{14:X2}{15:X2}",
                    ecgSettings.Scene1,
                    ecgSettings.Scene2,
                    ecgSettings.Scene3,
                    ecgSettings.Scene4,
                    ecgSettings.Scene5,
                    ecgSettings.Scene6,
                    ecgSettings.Scene7,
                    ecgSettings.Scene8,
                    ecgSettings.Scene9,
                    ecgSettings.Scene10,
                    ecgSettings.Scene11,
                    ecgSettings.Scene12,
                    ecgSettings.Scene13,
                    ecgSettings.Scene14,
                    ecgSettings.Scene15,
                    ecgSettings.Scene16);

                return scenes;
            }
            catch (Exception ex)
            {
                AppLoggerService.DefaultService.Error("Fail to generate ECG settings.", ex);
            }

            return string.Empty;
        }

        /// <summary>
        /// Rewrites Profiles as four rows with IDs 1-4, taken by list position: profile i of
        /// parent.Profiles fills ID i+1. Profiles beyond four are not written, and missing ones
        /// become disabled blank rows.
        /// </summary>
        protected bool ExportProfiles(ControllerInfo parent)
        {
            #region legacy
            try
            {
                this.EnsureTextColumnLength("Profiles", "Description", 200);

                // delete existing items
                string sql = "DELETE * FROM Profiles";
                var cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();

                sql = @"INSERT INTO Profiles (ID, Description, [Enabled], TimerId)
                        VALUES (@id, @description, @enabled, @timerId)";
                cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);

                cmd.Parameters.Add("@id", OleDbType.Integer);
                cmd.Parameters.Add("@description", OleDbType.VarChar);
                cmd.Parameters.Add("@enabled", OleDbType.Boolean);
                cmd.Parameters.Add("@timerId", OleDbType.Integer);

                var profiles = parent.Profiles;
                for (byte i = 0; i < 4; i++)
                {
                    cmd.Parameters["@id"].Value = i + 1;

                    if (i < profiles.Count())
                    {
                        var profile = profiles[i];
                        cmd.Parameters["@description"].Value = profile.Description ?? string.Empty;
                        cmd.Parameters["@enabled"].Value = profile.Enabled;
                        cmd.Parameters["@timerId"].Value = profile.TimerId;
                        cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        cmd.Parameters["@description"].Value = string.Empty;
                        cmd.Parameters["@enabled"].Value = false;
                        cmd.Parameters["@timerId"].Value = 0;
                        cmd.ExecuteNonQuery();
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                DaliLogger.Error("Error when exporting Profiles.", ex);
            }

            return false;
            #endregion
        }

        /// <summary>
        /// Gives a newly created controller its full default set: 16 disabled inputs each with four
        /// default input profiles, 8 outputs, 32 network values, timers and devices from the
        /// default templates, and the default profiles. The controller is then saved. A null
        /// controller does nothing.
        /// </summary>
        public void PopulateDefaultData(ControllerInfo newController)
        {
            if (newController != null)
            {
                for (short i = 0; i < 16; i++ )
                {
                    var input = new Input
                    {
                        SiteId = newController.SiteId,
                        ControllerId = newController.ControllerId,
                        InputNo = i,
                        Location = string.Empty,
                        Description = string.Empty,
                        Enabled = false
                    };
                    input.Save();

                    // Each profile is saved after its input, so input.InputId is already set when
                    // the profile refers to it.
                    for(var iProfile = 1; iProfile <= 4; iProfile++)
                    {
                        var profile = new InputProfile
                        {
                            InputId = input.InputId,
                            ProfileId = iProfile,
                            Enabled = false,
                            InputType = 0,
                            Param1 = 0.0,
                            Param2 = 0.0,
                            Param3 = 0.0,
                            Param4 = 0.0,
                            Param5 = 0.0,
                            Param6 = 1000.0,
                            Param7 = 200.0,
                            Param8 = 0.0,

                        };
                        profile.Save();
                    }
                }

                for (int i = 0; i < 8; i++)
                {
                    var output = new Output
                    {
                        SiteId = newController.SiteId,
                        ControllerId = newController.ControllerId,
                        OutputNo = Convert.ToInt16(i),
                        Description = string.Empty,
                        Location = string.Empty,
                        Enabled = false
                    };
                    output.Save();
                }

                // Network values are numbered 1 to 32, the same numbering ExportNetworkValues
                // matches slot by slot.
                for (var i = 1; i <= 32; i++)
                {
                    var nv = new NetworkValue
                    {
                        SiteId = newController.SiteId,
                        ControllerId = newController.ControllerId,
                        NetworkValueNo = i,
                        Location = string.Empty,
                        Enabled = false,
                        Number = 0,
                        Type = 0,
                        SourceId = 0,
                        Param1 = 0,
                        Param2 = 2,
                        Flags = 0,
                        IsProfile1Active = true,
                        IsProfile2Active = true,
                        IsProfile3Active = true,
                        IsProfile4Active = true,
                        Mask = "255.255.255.255",
                    };
                    nv.Save();
                }
                
                #region Arranger
                // Timers get Ids 1, 2, 3 in template order. Mapper.Map then copies the template's
                // mapped members onto this existing timer through AutoMapper's configured map, so
                // SiteId, ControllerId and Id stay as set here only if that map does not overwrite
                // them.
                var timers = TimerTemplate.GetDefaultTemplates();
                if (timers != null)
                {
                    for (int i = 0; i < timers.Count; i++)
                    {
                        var timerTemplate = timers[i];
                        var timer = new Timer
                        {
                            SiteId = newController.SiteId,
                            ControllerId = newController.ControllerId,
                            Id = i + 1,
                        };
                        Mapper.Map(timerTemplate, timer);
                        timer.Save();
                    }
                }

                // Device ids start at 1, so DetectDeviceInfoOffset finds no device 0 first and
                // these ids are exported unchanged.
                var devices = PointDeviceTemplate.GetDefaultTemplates();
                if (devices != null)
                {
                    for (int i = 0; i < devices.Count; i++)
                    {
                        var deviceTemplate = devices[i];
                        var device = new PointDevice
                        {
                            SiteId = newController.SiteId,
                            ControllerId = newController.ControllerId,
                            DeviceId = i + 1,
                        };
                        Mapper.Map(deviceTemplate, device);
                        device.Save();
                    }
                }

                // The returned profiles are given this controller's ids and saved one by one.
                var profiles = Profile.GetDefaultProfile();
                if (profiles != null)
                {
                    foreach (var profile in profiles)
                    {
                        profile.SiteId = newController.SiteId;
                        profile.ControllerId = newController.ControllerId;
                        profile.Save();
                    }
                }

                newController.Save();
                #endregion Arranger
            }
        }

        /// <summary>
        /// Widens a text column in the open export file when its reported size is below 200; the
        /// new length is always 200 characters. Nothing happens when the size cannot be read.
        /// </summary>
        protected void EnsureTextColumnLength(string tableName, string columnName, int columnLength)
        {
            int maxLength;
            if (this.TryGetColumnLength(tableName, columnName, out maxLength))
            {
                if (maxLength < 200)
                {
                    this.AlterTextColumnLength(tableName, columnName, 200);
                }
            }
        }

        /// <summary>
        /// Reads a column's declared size with a schema-only query, so no rows are fetched; the
        /// first schema row describes the one column requested. On any failure it logs, sets
        /// columnLength to 0 and returns false. It uses the export transaction, so it only works
        /// during Export.
        /// </summary>
        protected bool TryGetColumnLength(string tableName, string columnName, out int columnLength)
        {
            try
            {
                // Names are wrapped in brackets so reserved words such as Location can be used as
                // column names.
                string sql = string.Format("SELECT [{0}] FROM [{1}]", columnName, tableName);
                OleDbCommand cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);

                var reader = cmd.ExecuteReader(CommandBehavior.SchemaOnly);
                var schema = reader.GetSchemaTable();

                columnLength = Convert.ToInt32(schema.Rows[0]["ColumnSize"]); //ColumnSize

                return true;
            }
            catch (Exception ex)
            {
                columnLength = 0;

                string message = string.Format("Fail to retrieve length for column '{0}'.", columnName);
                AppLoggerService.DefaultService.Error(message, ex);
            }

            return false;
        }
        
        /// <summary>
        /// Runs ALTER TABLE ... ALTER COLUMN inside the export transaction. Errors are discarded,
        /// and the column then keeps its old width.
        /// </summary>
        protected void AlterTextColumnLength(string tableName, string columnName, int columnLength)
        {
            try
            {
                string sql = string.Format("ALTER TABLE [{0}] ALTER COLUMN {1} Text({2})", tableName, columnName, columnLength);
                OleDbCommand cmd = new OleDbCommand(sql, _oleDbConnection, _oleDbTransaction);
                cmd.ExecuteNonQuery();
            }
            catch(Exception)
            {
            }
        }
    
    }
}
