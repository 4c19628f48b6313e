/*
 * Stores diagnostic data records for clients in one SQLite table, with the record ID as the key
 * and the client ID as the filter. The constructor works out the database path, creates the
 * database file if it is missing, and creates the table before any other call runs. Each public
 * operation builds its SQL from column-name constants, takes the instance lock, opens the
 * inherited connection, runs one parameterized command and closes the connection again, so calls
 * on one instance run one after another. Failures inside those operations are logged and turned
 * into false, null or a silent no-op instead of being thrown, while a failure during setup makes
 * the constructor throw. A record is added, then marked as pushed (which clears its failure
 * details) or given failure text, and is removed singly or together with all of its client's
 * records.
 */
using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

namespace MetadataServices.Services
{
    /// <summary>
    /// Takes its connection field, its database name and the open, close and execute helpers from
    /// DBService; Dispose does nothing beyond closing that connection.
    /// </summary>
    public class DiagnosticDataStoreDBService : DBService, IDisposable
    {
        #region Fields

        /// <summary>
        /// Runtime type name used as the class name in every log message; because it comes from
        /// GetType, a subclass logs under its own name.
        /// </summary>
        private readonly string ClassName;
        /// <summary>
        /// Instance-wide lock held around every open-execute-close sequence, including table
        /// creation, so commands from different threads on one instance do not interleave on the
        /// shared connection.
        /// </summary>
        private readonly object _lock;
        /// <summary>
        /// Combined path of the database, fixed after construction; InitializeDatabase compares it
        /// with Constants.Memory to choose the in-memory branch.
        /// </summary>
        private readonly string _dbFIlePath;

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticDataStoreDBService"/> class.
        /// Sets up the SQLite database in the working directory and creates the table if it does not exist.
        /// </summary>
        /// <param name="workingDirectoryPath">
        /// The working directory path.
        /// </param>
        /// <param name="databaseFileName">
        /// The database file name.
        /// </param>
        public DiagnosticDataStoreDBService(string workingDirectoryPath, string databaseFileName)
            : base(workingDirectoryPath, databaseFileName)
        {
            // Must be assigned before InitializeDatabase runs below, because
            // CreateTableIfNotExists locks on it and locking on a null reference throws
            // ArgumentNullException.
            _lock = new object();
            ClassName = this.GetType().Name;
            // The constructor logs under the class name, which is also used as its method name.
            string methodName = ClassName;
            // The argument list is only built when debug logging is enabled, so normal runs skip
            // that allocation.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "workingDirectoryPath", Value = workingDirectoryPath, Type = "string" },
                    new Argument { Name = "databaseFileName", Value = databaseFileName, Type = "string" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // _dbName is set by the base constructor; when it is null an empty name is combined
            // and Path.Combine returns the working directory unchanged. Example: C:\work and
            // diag.db give C:\work\diag.db.
            _dbFIlePath = Path.Combine(workingDirectoryPath, _dbName ?? "");

            // Runs synchronously, so the CREATE TABLE IF NOT EXISTS statement has run by the time
            // the constructor returns; any exception from setup leaves the constructor.
            InitializeDatabase();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodExit, ClassName, methodName), LogLevel.Debug);
        }


        #endregion

        #region Methods

        /// <summary>
        /// Adds a new record to the DiagnosticsDataRecord table.
        /// </summary>
        /// <param name="record">The record to be added.</param>
        /// <returns>True if operation was successfull, or false otherwise.</returns>
        public bool AddRecord(DiagnosticsDataRecord record)
        {
            string methodName = nameof(AddRecord);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "record", Value = record, Type = "DiagnosticsDataRecord" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // The six column constants fill both the column list and the parameter placeholders,
            // so each placeholder is named after its column; the literal names passed to
            // AddWithValue below must equal those constants for each value to reach its column.
            string insertQuery =
                string.Format(@"
                    INSERT INTO {0} 
                    (
                        {1}, 
                        {2}, 
                        {3}, 
                        {4}, 
                        {5}, 
                        {6}
                    )
                    VALUES 
                    (
                        @{1}, 
                        @{2}, 
                        @{3}, 
                        @{4}, 
                        @{5}, 
                        @{6}
                    )",
                        Constants.DiagnosticsDataTable,
                        Constants.DiagnosticsDataTableRecordId,
                        Constants.DiagnosticsDataTableColumnClientId,
                        Constants.DiagnosticsDataTableColumnLastSyncFailureDetails,
                        Constants.DiagnosticsDataTableColumnStorageType,
                        Constants.DiagnosticsDataTableColumnIsPushedToCloud,
                        Constants.DiagnosticsDataTableColumnData);

            // Starts false so that a zero-row insert or any exception reports failure.
            bool result = false;

            try
            {
                // The lock covers open, execute and close together, so another call cannot close
                // the shared connection while this command is still using it.
                lock (_lock)
                {
                    OpenConnection();
                    using (SQLiteCommand command = new SQLiteCommand(
                        insertQuery, _connection))
                    {
                        // IDs are stored as text: the Ulid and Guid go in through ToString, and
                        // the readers parse them back with Ulid.Parse and Guid.Parse, so the text
                        // forms must round-trip.
                        command.Parameters.AddWithValue("ID", record.ID.ToString());
                        command.Parameters.AddWithValue("ClientID", record.ClientID.ToString());
                        // Null failure details and data are stored as empty strings. Reading them
                        // back gives empty strings in either case, because a DBNull column also
                        // converts to an empty string through ToString.
                        command.Parameters.AddWithValue(
                            "LastSyncFailureDetails", record.LastSyncFailureDetails ?? string.Empty);
                        // StorageType and IsPushedToCloud are written as given into INTEGER
                        // columns; the readers turn them back into numbers with Convert.ToUInt32.
                        command.Parameters.AddWithValue("StorageType", record.StorageType);
                        command.Parameters.AddWithValue("IsPushedToCloud", record.IsPushedToCloud);
                        command.Parameters.AddWithValue("Data", record.Data ?? string.Empty);

                        // A duplicate ID violates the table's primary key and throws. The catch
                        // turns that into false, and the existing row is not overwritten.
                        int rowsAffected = command.ExecuteNonQuery();
                        // result starts false, so this works as plain assignment: one inserted row
                        // gives true and zero rows gives false.
                        result |= rowsAffected > 0;
                    }
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged and swallowed here, including parse, constraint and
                // connection errors; the caller sees only the false return.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Db Service Exception:{ex}", ClassName, methodName), LogLevel.Error);

                // Closes the connection when an exception was thrown between open and close, so it
                // is not left open after a failure.
                if (_connection != null)
                {
                    CloseConnection();
                }

                result = false;
            }

            // The exit log records the final result, including the false set on the failure path.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    Conversions.MethodExit,
                    ClassName,
                    methodName,
                    null,
                    new ReturnValue { Type = "bool", Value = result }),
                LogLevel.Debug);

            return result;
        }

        /// <summary>
        /// Retrieves all records for a given client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns>All records for client, or null otherwise.</returns>
        public IEnumerable<DiagnosticsDataRecord> GetRecords(Guid clientId)
        {
            string methodName = nameof(GetRecords);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "clientId", Value = clientId, Type = "Guid" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // SELECT * returns every column; the reader looks columns up by name, so their order
            // in the table does not matter.
            string selectQuery = string.Format(@"
                SELECT
                    * 
                FROM 
                    {0} 
                WHERE 
                    {1} = @ClientID;",
                    Constants.DiagnosticsDataTable, Constants.DiagnosticsDataTableColumnClientId);

            // Starts as an empty list, so a client with no rows gets an empty list back; null is
            // returned only on the failure path.
            List<DiagnosticsDataRecord> records = new List<DiagnosticsDataRecord>();

            try
            {
                lock (_lock)
                {
                    OpenConnection();
                    using (SQLiteCommand command = new SQLiteCommand(selectQuery, _connection))
                    {
                        // The client ID is compared as text, so it must use the same Guid.ToString
                        // format that AddRecord wrote.
                        command.Parameters.AddWithValue("ClientID", clientId.ToString());
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Each row is fully parsed before it is added. One malformed ID,
                                // or an integer column that does not convert to UInt32, throws;
                                // the catch then discards every row read so far.
                                DiagnosticsDataRecord record = new DiagnosticsDataRecord()
                                {
                                    ID = Ulid.Parse(reader[Constants.DiagnosticsDataTableRecordId].ToString()),
                                    ClientID = Guid.Parse(reader[Constants.DiagnosticsDataTableColumnClientId].ToString()),
                                    LastSyncFailureDetails = reader[Constants.DiagnosticsDataTableColumnLastSyncFailureDetails].ToString(),
                                    StorageType = Convert.ToUInt32(reader[Constants.DiagnosticsDataTableColumnStorageType]),
                                    IsPushedToCloud = Convert.ToUInt32(reader[Constants.DiagnosticsDataTableColumnIsPushedToCloud]),
                                    Data = reader[Constants.DiagnosticsDataTableColumnData].ToString()
                                };
                                records.Add(record);
                            }
                        }
                    }

                    // Closes only on the success path; by this point the reader and command have
                    // already been disposed by their using blocks.
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Db Service Exception:{ex}", ClassName, methodName), LogLevel.Error);
                if (_connection != null)
                {
                    CloseConnection();
                }
                // Partial results are dropped, so after a failure the caller gets null and never a
                // partly filled list.
                records = null;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    Conversions.MethodExit,
                    ClassName,
                    methodName,
                    null,
                    new ReturnValue { Type = "List<DiagnosticsDataRecord>", Value = records }),
                LogLevel.Debug);

            return records;
        }

        /// <summary>
        /// Retrieves the specific record.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="recordId">The record id.</param>
        /// <returns>The specific record, or null otherwise.</returns>
        public DiagnosticsDataRecord GetRecord(Guid clientId, Ulid recordId)
        {
            string methodName = nameof(GetRecord);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "clientId", Value = clientId, Type = "Guid" },
                    new Argument { Name = "recordId", Value = recordId, Type = "Ulid" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // Both the client ID and the record ID must match, so a record ID that belongs to
            // another client returns null, just like a missing record.
            string selectQuery = string.Format(@"
                SELECT
                    * 
                FROM 
                    {0} 
                WHERE 
                    {1} = @ClientID and {2} = @RecordID;",
                    Constants.DiagnosticsDataTable,
                    Constants.DiagnosticsDataTableColumnClientId,
                    Constants.DiagnosticsDataTableRecordId);

            // Stays null both when no row matches and when any step fails; the return value does
            // not tell these cases apart.
            DiagnosticsDataRecord record = null;

            try
            {
                lock (_lock)
                {
                    OpenConnection();
                    using (SQLiteCommand command = new SQLiteCommand(selectQuery, _connection))
                    {
                        command.Parameters.AddWithValue("ClientID", clientId.ToString());
                        command.Parameters.AddWithValue("RecordID", recordId.ToString());
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            // Only the first row is read; the record ID column is the primary key,
                            // so at most one row can match.
                            if (reader.Read())
                            {
                                // Uses the same column-to-field mapping as GetRecords, so a change
                                // to the schema or to the record's fields must be made in both
                                // places.
                                record = new DiagnosticsDataRecord()
                                {
                                    ID = Ulid.Parse(reader[Constants.DiagnosticsDataTableRecordId].ToString()),
                                    ClientID = Guid.Parse(reader[Constants.DiagnosticsDataTableColumnClientId].ToString()),
                                    LastSyncFailureDetails = reader[Constants.DiagnosticsDataTableColumnLastSyncFailureDetails].ToString(),
                                    StorageType = Convert.ToUInt32(reader[Constants.DiagnosticsDataTableColumnStorageType]),
                                    IsPushedToCloud = Convert.ToUInt32(reader[Constants.DiagnosticsDataTableColumnIsPushedToCloud]),
                                    Data = reader[Constants.DiagnosticsDataTableColumnData].ToString()
                                };
                            }
                        }
                    }
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Db Service Exception:{ex}", ClassName, methodName), LogLevel.Error);
                if (_connection != null)
                {
                    CloseConnection();
                }
                record = null;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    Conversions.MethodExit,
                    ClassName,
                    methodName,
                    null,
                    new ReturnValue { Type = "DiagnosticsDataRecord", Value = record }),
                LogLevel.Debug);

            return record;
        }

        /// <summary>
        /// Deletes a specific record of a client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="recordId">The record id.</param>
        /// <returns>True if operation was successfull, or false otherwise.</returns>
        public bool DeleteRecordForClient(Guid clientId, Ulid recordId)
        {
            string methodName = nameof(DeleteRecordForClient);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "clientId", Value = clientId, Type = "Guid" },
                    new Argument { Name = "recordId", Value = recordId, Type = "Ulid" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // As in GetRecord, the client ID is part of the filter: a matching record ID under a
            // different client is left in place and the call returns false.
            string deleteQuery = string.Format(@"
                DELETE FROM
                    {0} 
                WHERE 
                    {1} = @ClientID and {2} = @RecordID;",
                    Constants.DiagnosticsDataTable,
                    Constants.DiagnosticsDataTableColumnClientId,
                    Constants.DiagnosticsDataTableRecordId);

            bool result = false;

            try
            {
                lock (_lock)
                {
                    OpenConnection();
                    using (SQLiteCommand command = new SQLiteCommand(deleteQuery, _connection))
                    {
                        command.Parameters.AddWithValue("ClientID", clientId.ToString());
                        command.Parameters.AddWithValue("RecordID", recordId.ToString());
                        // Zero affected rows, for a record that is absent or already deleted,
                        // gives false, the same value an exception gives; only the error log tells
                        // them apart.
                        int rowsAffected = command.ExecuteNonQuery();
                        result |= rowsAffected > 0;
                    }
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                // The error log includes both IDs, so a failed delete can be traced to its record.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Db Service Exception ClientID: {clientId} RecordID: {recordId} - {ex}", ClassName, methodName), LogLevel.Error);
                if (_connection != null)
                {
                    CloseConnection();
                }
                result = false;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    Conversions.MethodExit,
                    ClassName,
                    methodName,
                    null,
                    new ReturnValue { Type = "bool", Value = result }),
                LogLevel.Debug);

            return result;
        }

        /// <summary>
        /// Updates an existing record.
        /// </summary>
        /// <param name="updatedRecord">The updated record.</param>
        /// <returns>True if operation was successfull, or false otherwise.</returns>
        public bool UpdateRecord(DiagnosticsDataRecord updatedRecord)
        {
#pragma warning disable CA1304
            string methodName = nameof(UpdateRecord);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "updatedRecord", Value = updatedRecord, Type = "DiagnosticsDataRecord" },
                };

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Debug,
                        Conversions.MethodEntry,
                        ClassName,
                        methodName,
                        args),
                    LogLevel.Debug);
            }

            // Overwrites every non-key column from the passed record, ClientID included, and finds
            // the row by record ID alone. A record whose ClientID differs from the stored one is
            // updated, not rejected.
            string updateQuery =
                string.Format(@"
                    UPDATE 
                        {0}  
                    SET 
                        {1} = @ClientID,
                        {2} = @LastSyncFailureDetails,
                        {3} = @StorageType,
                        {4} = @IsPushedToCloud,
                        {5} = @Data
                    WHERE 
                        {6} = @ID", 
                    Constants.DiagnosticsDataTable,
                    Constants.DiagnosticsDataTableColumnClientId,
                    Constants.DiagnosticsDataTableColumnLastSyncFailureDetails,
                    Constants.DiagnosticsDataTableColumnStorageType,
                    Constants.DiagnosticsDataTableColumnIsPushedToCloud,
                    Constants.DiagnosticsDataTableColumnData,
                    Constants.DiagnosticsDataTableRecordId);

            bool result = false;
            try
            {
                lock (_lock)
                {
                    OpenConnection();

                    using (SQLiteCommand command = new SQLiteCommand(
                        updateQuery, _connection))
                    {
                        // ID fills the WHERE clause and the remaining parameters replace the
                        // stored values, with null text again stored as an empty string.
                        command.Parameters.AddWithValue("ID", updatedRecord.ID.ToString());
                        command.Parameters.AddWithValue("ClientID", updatedRecord.ClientID.ToString());
                        command.Parameters.AddWithValue(
                            "LastSyncFailureDetails", updatedRecord.LastSyncFailureDetails ?? string.Empty);
                        command.Parameters.AddWithValue("StorageType", updatedRecord.StorageType);
                        command.Parameters.AddWithValue("IsPushedToCloud", updatedRecord.IsPushedToCloud);
                        command.Parameters.AddWithValue("Data", updatedRecord.Data ?? string.Empty);

                        // No row with this ID means zero affected rows and a false result; the
                        // record is not created.
                        int rowsAffected = command.ExecuteNonQuery();
                        result |= rowsAffected > 0;
                    }
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Error,
                        $"DiagnosticsDataStoreDBService Exception:{ex}",
                        ClassName,
                        methodName), LogLevel.Error);

                if (_connection != null)
                {
                    CloseConnection();
                }

                result = false;
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    Conversions.MethodExit,
                    ClassName,
                    methodName,
                    null,
                    new ReturnValue { Type = "bool", Value = result }),
                LogLevel.Debug);

            return result;
#pragma warning restore CA1304
        }

        /// <summary>
        /// Deletes all records for a client.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <returns>True if operation was successfull, or false otherwise.</returns>
        public bool DeleteAllRecordsForClient(Guid clientId)
        {
            string methodName = nameof(DeleteAllRecordsForClient);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "clientId", Value = clientId, Type = "Guid" },
                };

                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(
                        LogLevel.Debug,
                        Conversions.MethodEntry,
                        ClassName,
                        methodName,
                        args),
                    LogLevel.Debug);
            }

            // Removes every row whose client ID matches; rows of other clients are untouched.
            string deleteQuery = string.Format(@"
                DELETE FROM
                    {0} 
                WHERE 
                    {1} = @ClientID",
                    Constants.DiagnosticsDataTable,
                    Constants.DiagnosticsDataTableColumnClientId);

            bool result = false;
            try
            {
                lock (_lock)
                {
                    OpenConnection();
                    using (SQLiteCommand command = new SQLiteCommand(deleteQuery, _connection))
                    {
                        command.Parameters.AddWithValue("ClientID", clientId.ToString());
                        MsgLogger.Instance.WriteLine(
                            Conversions.BuildLogMsg(
                                LogLevel.Debug,
                                Conversions.MethodExit,
                                ClassName,
                                methodName,
                                null,
                                new ReturnValue { Type = "bool", Value = true }),
                            LogLevel.Debug);

                        // At least one removed row gives true. A client with no stored rows gives
                        // false even though nothing failed. Example: three rows for the client
                        // make rowsAffected 3 and the result true.
                        int rowsAffected = command.ExecuteNonQuery();
                        result |= rowsAffected > 0;
                    }
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                // The error is logged with the client ID and swallowed, and false is returned.
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error,
                    $"Db Service Exception ClientID: {clientId} - {ex}", ClassName, methodName), LogLevel.Error);
                if (_connection != null)
                {
                    CloseConnection();
                }
                result = false;
            }
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(
                    LogLevel.Debug,
                    Conversions.MethodExit,
                    ClassName,
                    methodName,
                    null,
                    new ReturnValue { Type = "bool", Value = result }),
                LogLevel.Debug);

            return result;
        }

        /// <summary>
        /// Marks the record as pushed to cloud successfully.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="recordId">The record id.</param>
        public void MarkRecordAsPushed(Guid clientId, Ulid recordId)
        {
            string methodName = nameof(MarkRecordAsPushed);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "clientId", Value = clientId, Type = "Guid" },
                    new Argument { Name = "recordId", Value = recordId, Type = "Ulid" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // Sets the pushed flag to the literal 1 and empties the failure details in one
            // statement, so a record that failed earlier loses its failure text once it is pushed.
            string updateQuery = string.Format(@"
                UPDATE
                    {0} 
                SET
                    {1} = 1,
                    {2} = ''
                WHERE 
                    {3} = @ClientID and {4} = @RecordID;",
                    Constants.DiagnosticsDataTable,
                    Constants.DiagnosticsDataTableColumnIsPushedToCloud,
                    Constants.DiagnosticsDataTableColumnLastSyncFailureDetails,
                    Constants.DiagnosticsDataTableColumnClientId,
                    Constants.DiagnosticsDataTableRecordId);

            // Returns nothing: a record that does not exist updates zero rows without notice, and
            // exceptions are only logged, so the caller cannot detect either case.
            try
            {
                lock (_lock)
                {
                    OpenConnection();

                    using (SQLiteCommand command = new SQLiteCommand(updateQuery, _connection))
                    {
                        command.Parameters.AddWithValue("ClientID", clientId.ToString());
                        command.Parameters.AddWithValue("RecordID", recordId.ToString());
                        // The affected-row count is ignored.
                        command.ExecuteNonQuery();
                    }

                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                if (_connection != null)
                {
                    CloseConnection();
                }
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Db Service Exception ClientID: {clientId} RecordID: {recordId} - {ex}", ClassName, methodName), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodExit, ClassName, methodName), LogLevel.Debug);
        }

        /// <summary>
        /// Records that the record has failed to be pushed to cloud.
        /// </summary>
        /// <param name="clientId">The client id.</param>
        /// <param name="recordId">The record id.</param>
        /// <param name="failureMessage">The failure details.</param>
        public void MarkRecordAsFailed(Guid clientId, Ulid recordId, string failureMessage)
        {
            // Only the two IDs go into the debug argument list; the failure message is not logged
            // on entry.
            string methodName = nameof(MarkRecordAsFailed);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "clientId", Value = clientId, Type = "Guid" },
                    new Argument { Name = "recordId", Value = recordId, Type = "Ulid" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(
                    LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // Changes only the failure text. The pushed flag keeps its current value, so a record
            // already flagged as pushed stays flagged while it stores new failure text.
            string updateQuery = string.Format(@"
                UPDATE
                    {0} 
                SET
                    {1} = @LastSyncFailureDetails
                WHERE 
                    {2} = @ClientID and {3} = @RecordID;",
                    Constants.DiagnosticsDataTable,
                    Constants.DiagnosticsDataTableColumnLastSyncFailureDetails,
                    Constants.DiagnosticsDataTableColumnClientId,
                    Constants.DiagnosticsDataTableRecordId);

            try
            {
                lock (_lock)
                {
                    OpenConnection();

                    using (SQLiteCommand command = new SQLiteCommand(updateQuery, _connection))
                    {
                        // Parameters are bound by name, so adding them in a different order from
                        // the placeholders in the SQL does not matter.
                        command.Parameters.AddWithValue("LastSyncFailureDetails", failureMessage);
                        command.Parameters.AddWithValue("ClientID", clientId.ToString());
                        command.Parameters.AddWithValue("RecordID", recordId.ToString());
                        // As in MarkRecordAsPushed, the affected-row count is ignored, so a record
                        // that is not found goes unreported.
                        command.ExecuteNonQuery();
                    }

                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                if (_connection != null)
                {
                    CloseConnection();
                }
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Db Service Exception ClientID: {clientId} RecordID: {recordId} - {ex}", ClassName, methodName), LogLevel.Error);
            }
            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodExit, ClassName, methodName), LogLevel.Debug);
        }


        #endregion

        #region IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Delegates to Dispose(true), then suppresses finalization of this object.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose all managed resources.
        /// </summary>
        /// <param name="disposing">Indicate to dispose pointer for managed resources.</param>
        public virtual void Dispose(bool disposing)
        {
            // Closes the connection whatever the disposing flag is; nothing else is released.
            CloseConnection();
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Initializes the database and creates the required table.
        /// </summary>
        private void InitializeDatabase()
        {
            string methodName = nameof(InitializeDatabase);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName), LogLevel.Debug);

            // Compares the combined path with Constants.Memory, so this branch applies only when
            // the working directory and database name combine to exactly that string; the file
            // system is not checked in that case.
            if (_dbFIlePath == Constants.Memory)
            {
                // Database is in-memory, so create the table if it does not exist
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, Constants.SQLite_In_Memory_Warning, ClassName, methodName), LogLevel.Warning);
                CreateTableIfNotExists();
            }
            else if (!DatabaseExists(_dbFIlePath))
            {
                // Database file does not exist, create it and then create the table
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, $"Database {_dbFIlePath} does not exist. Creating database file and setting up schema", ClassName, methodName), LogLevel.Info);
                // CreateFile writes an empty database file at the path; the table still has to be
                // created by the next call.
                CreateDatabase(_dbFIlePath);
                CreateTableIfNotExists();
            }
            else
            {
                // Database file exists but may not contain this table yet
                CreateTableIfNotExists();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodExit, ClassName, methodName), LogLevel.Debug);
        }

        /// <summary>
        /// Creates the required table if it does not already exist.
        /// </summary>
        private void CreateTableIfNotExists()
        {
            string methodName = nameof(CreateTableIfNotExists);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName), LogLevel.Debug);

            // Schema: the record ID is the TEXT primary key; client ID, failure details and data
            // are TEXT; storage type and the pushed flag are INTEGER. IF NOT EXISTS leaves an
            // existing table and its rows unchanged, so changing this column list has no effect on
            // databases that already have the table.
            string createTableQuery = string.Format(@"
                    CREATE TABLE IF NOT EXISTS {0} 
                    (
                        {1} TEXT PRIMARY KEY,
                        {2} TEXT,
                        {3} TEXT,
                        {4} INTEGER,
                        {5} INTEGER,
                        {6} TEXT
                    )",
                        Constants.DiagnosticsDataTable,
                        Constants.DiagnosticsDataTableRecordId,
                        Constants.DiagnosticsDataTableColumnClientId,
                        Constants.DiagnosticsDataTableColumnLastSyncFailureDetails,
                        Constants.DiagnosticsDataTableColumnStorageType,
                        Constants.DiagnosticsDataTableColumnIsPushedToCloud,
                        Constants.DiagnosticsDataTableColumnData);
            try
            {
                lock (_lock)
                {
                    OpenConnection();
                    // Runs the statement through the base class's ExecuteNonQuery helper instead
                    // of building an SQLiteCommand here.
                    ExecuteNonQuery(createTableQuery);
                    CloseConnection();
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Error, $"Error creating table or index: {ex}", ClassName, methodName), LogLevel.Error);
                // Rethrows after logging, unlike the public operations, so a failed schema setup
                // makes the constructor throw.
                throw;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodExit, ClassName, methodName), LogLevel.Debug);
        }

        /// <summary>
        /// Checks if the database file exists at the specified file path.
        /// </summary>
        /// <param name="dbFilePath">File path to the database.</param>
        /// <returns>True if the database file exists.</returns>
        private bool DatabaseExists(string dbFilePath)
        {
            string methodName = nameof(DatabaseExists);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "dbFilePath", Value = dbFilePath, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Debug);
            }

            // File.Exists returns false instead of throwing for a null, empty or inaccessible
            // path, so such a path sends InitializeDatabase down the file-creation branch.
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.Debug, Conversions.MethodExit, ClassName, methodName, null, new ReturnValue { Type = "bool", Value = File.Exists(dbFilePath) }), LogLevel.Debug);

            return File.Exists(dbFilePath);
        }

        /// <summary>
        /// Creates a new database file at the specified file path.
        /// </summary>
        /// <param name="dbFilePath">File path to the database.</param>
        private void CreateDatabase(string dbFilePath)
        {
            string methodName = nameof(CreateDatabase);

            // Entry and exit are logged at Info level with no debug check, so database creation
            // shows up in the log even when debug logging is off.
            List<Argument> args = new List<Argument>
            {
                new Argument { Name = "dbFilePath", Value = dbFilePath, Type = "string" }
            };
            MsgLogger.Instance.WriteLine(
            Conversions.BuildLogMsg(LogLevel.Info, Conversions.MethodEntry, ClassName, methodName, args), LogLevel.Info);
            // No exception from file creation is caught here, so it passes through
            // InitializeDatabase and out of the constructor.
            SQLiteConnection.CreateFile(dbFilePath);
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.Info, Conversions.MethodExit, ClassName, methodName), LogLevel.Info);
        }
        #endregion

    }
}
