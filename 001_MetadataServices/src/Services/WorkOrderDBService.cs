/*
 * Stores work orders, their images and their templates in a SQLite database and maps rows to and
 * from WorkOrder, WorkOrderImage and WorkOrderTemplate. The constructor runs the table-creation
 * statements first, so later calls can rely on the tables being there. Most methods open the
 * connection inherited from the base class, run parameterized commands, map each row by column
 * name and close the connection again. Fetching images or work orders first adds a column to the
 * table when an older database lacks it. Status updates switch which work order or image counts as
 * active: the other rows are set inactive before the chosen one is set or inserted as active.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Reflection;
using static System.Environment;
using Applications.Core;
using System.Data.SQLite;
using Common;
using Common.Models;
using MetadataServices.Models;
using System.Runtime.CompilerServices;
using System.Data.Common;

namespace MetadataServices.Services
{
    /// <summary>
    /// Inherits _connection, OpenConnection, CloseConnection and the ExecuteNonQuery overloads from
    /// Metadata.DBService. Most public methods open and close the connection around their own work.
    /// Several of them call other methods of this class that also open and close it, so one call
    /// can close and reopen the connection more than once. Every method logs an Entering and an
    /// Exiting line, and two of them also log caught exceptions.
    /// </summary>
    public class WorkOrderDBService : Metadata.DBService, IWorkOrderDBService
    {
        /// <summary>
        /// Class name passed to every Entering, Exiting and Exception log message written by this
        /// class.
        /// </summary>
        readonly string THIS = ReflectionUtility.GetThisClassName();

        /// <summary>
        /// The base constructor receives the folder and database name. The table-creation
        /// statements then run before the instance is returned, so a failure there surfaces as an
        /// exception from the constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkOrderDBService(string workingDir, string dbName) : base(workingDir, dbName)
        {
            InitTorlalorDB();
        }

        /// <summary>
        /// Chains to the two-argument constructor with WorkOrderDBConstants.WorkOrderDatabase as
        /// the name, so the table creation runs for this form too.
        /// </summary>
        public WorkOrderDBService(string workingDir) : this(workingDir, WorkOrderDBConstants.WorkOrderDatabase) { }

        /// <summary>
        /// Runs the three creation statements in order on one opened connection: work orders first,
        /// then images, then templates. There is no try block, so an exception from any statement
        /// leaves the constructor at that point, and the remaining statements do not run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitTorlalorDB()
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Entering", THIS, mn), LogLevel.INFO);
            OpenConnection();
            string sql = string.Format(WorkOrderDBConstants.CreateWOTableSql);
            ExecuteNonQuery(sql);
            sql = string.Format(WorkOrderDBConstants.CreateImageTableSql);
            ExecuteNonQuery(sql);
            sql = string.Format(WorkOrderDBConstants.CreateTemplateTableSql);
            ExecuteNonQuery(sql);
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFO, "Exiting", THIS, mn), LogLevel.INFO);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsWorkOrderPresent(string woId)
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            // The argument list is built only when verbose logging is enabled, so the usual path
            // skips the allocation. The same check guards the Entering line of most methods below.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "woId", Value = woId, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, mn, argsList), LogLevel.VERBOSE);
            }
            try
            {
                // Looks a work order up by its id through the @WOID parameter. Any returned row
                // counts as present.
                OpenConnection();
                using (SQLiteCommand command = new SQLiteCommand(WorkOrderDBConstants.SelectWOByIdSql, _connection))
                {
                    command.Parameters.AddWithValue("@WOID", woId);
                    // If the query throws, the catch below logs the error and the method reports
                    // false, the same result as when no row is found. The reader is disposed on return,
                    // so an open read does not keep the database locked for the next write.
                    using (var reader = command.ExecuteReader())
                    {
                        // The first row is enough. The method returns true at once and reads no
                        // further rows, even if more than one row carries the same id.
                        if (reader.Read())
                        {
                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn, returnValue: new ReturnValue() { Type = "bool", Value = true }), LogLevel.VERBOSE);
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", THIS, mn, exception: ex), LogLevel.ERROR);
            }
            // Reached in two cases: no row matched, or an exception was caught and logged above.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn, returnValue: new ReturnValue() { Type = "bool", Value = false }), LogLevel.VERBOSE);
            return false;
        }

        /// <summary>
        /// Returns every row of the images query as WorkOrderImage objects. systemTypeName is only
        /// written to the log: the select binds no parameter, so the list is not narrowed by it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<WorkOrderImage> FetchImagesFromDB(string systemTypeName)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "systemTypeName", Value = systemTypeName, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            var imagesList = new List<WorkOrderImage>();
            OpenConnection();
            // Must run after OpenConnection, because the column check uses _connection as it
            // stands and does not open it. It must also run before the select, which reads
            // IsTemplateCreationSupported by name. Against a table without that column, that read
            // would fail.
            CheckImageAndUpdateWorkOrderDB();
            using (SQLiteCommand command = new SQLiteCommand(WorkOrderDBConstants.SelectAllImagesSql, _connection))
            {
                var reader = command.ExecuteReader();
                // A NULL IsTemplateCreationSupported reads as false. Otherwise only the integer 1
                // gives true, so stored values 0 or 2 both come back false.
                while (reader.Read())
                {
                    // Each column is located by name with GetOrdinal, so the order of columns in
                    // the select does not matter, but every name used here must be in its result.
                    // The IWONotes column fills ImgWONotes. IFilePath and ModuleID, which
                    // AddImageRecordToDB writes, are not read back here.
                    imagesList.Add(new WorkOrderImage()
                    {
                        IName = reader.GetString(reader.GetOrdinal("IName")),
                        IFileName = reader.GetString(reader.GetOrdinal("IFileName")),
                        IType = Conversions.ConvertWorkOrderImageTypeToStringValue(reader.GetString(reader.GetOrdinal("IType"))),
                        IDate = reader.GetDateTime(reader.GetOrdinal("IDate")),
                        ECMName = reader.GetString(reader.GetOrdinal("ECMName")),
                        SystemTypeName = reader.GetString(reader.GetOrdinal("SystemTypeName")),
                        WOID = reader.GetString(reader.GetOrdinal("WOID")),
                        ImageStatus = reader.GetString(reader.GetOrdinal("ImageStatus")),
                        IECMState = reader.GetString(reader.GetOrdinal("IECMState")),
                        SECMMktName = reader.GetString(reader.GetOrdinal("SECMMktName")),
                        ProductId = reader.GetString(reader.GetOrdinal("ProductId")),
                        CreatedInVer = reader.GetString(reader.GetOrdinal("CreatedInVer")),
                        ImgWONotes = reader.GetString(reader.GetOrdinal("IWONotes")),
                        IsTemplateCreationSupported = reader.IsDBNull(reader.GetOrdinal("IsTemplateCreationSupported")) ? false : (reader.GetInt32(reader.GetOrdinal("IsTemplateCreationSupported")) == 1)
                    });
                }
            }
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName, returnValue: new ReturnValue() { Type = "List<WorkOrderImage>", Value = imagesList }), LogLevel.VERBOSE);
            return imagesList;
        }

        /// <summary>
        /// Returns work orders and also rewrites their status column. With a system type name and
        /// activateWO true, the most recent work order of that type becomes the active one before
        /// the type-filtered select runs. With a null or empty name, every work order is set
        /// inactive and the all-work-orders query runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<WorkOrder> FetchWorkOrdersFromDB(string systemTypeName, bool activateWO = true)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "systemTypeName", Value = systemTypeName, Type = "string" }, new Argument { Name = "activateWO", Value = activateWO, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            var wList = new List<WorkOrder>();
            OpenConnection();
            // Null and empty are treated alike: both mean no system type filter.
            bool isSTN = !string.IsNullOrEmpty(systemTypeName);
            // Runs on the connection just opened. It adds CustomerUnitNumber to WorkOrders when
            // the table lacks it, before any select below reads that column by name.
            CheckAndUpdateWorkOrderDB();
            string query;
            if (isSTN)
            {
                if (activateWO)
                {
                    // GetMostRecentWO and SetActiveWorkOrderStatus each open and close the
                    // connection themselves. When the type has no work orders, GetMostRecentWO
                    // returns null and no status is changed.
                    WorkOrder mostRecentWO = GetMostRecentWO(systemTypeName);
                    if (mostRecentWO != null)
                    {
                        // Sets every work order inactive, then this one active. After this, the
                        // selected list shows the newest work order of the type as the active one.
                        SetActiveWorkOrderStatus(mostRecentWO.WOID);
                    }
                }
                query = WorkOrderDBConstants.SelectWOBySystemTypeSql;
            }
            else
            {
                //Set status of all records to Inactive
                SetAllWorkOrdersStatusAsInActive();
                query = WorkOrderDBConstants.SelectAllWOworkordersQuery;
            }
            // Guards on the chosen SQL constant. When it is empty, no command runs, and the empty
            // list is still returned after CloseConnection.
            if (query != String.Empty)
            {
                // The helpers called above end with CloseConnection. The select needs _connection,
                // and it is reopened here only when the field is null.
                if (_connection == null)
                    OpenConnection();
                using (SQLiteCommand command = new SQLiteCommand(query, _connection))
                {
                    // Bound for both queries, including when systemTypeName is null or empty and
                    // the all-work-orders query is the one in use.
                    command.Parameters.AddWithValue("@SystemTypeName", systemTypeName);
                    var reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        // Columns are located by name, and the Status column fills WOStatus.
                        // ToolVersion, which AddWorkOrderRecordToDB writes, is not read back into
                        // the model here.
                        wList.Add(new WorkOrder()
                        {
                            WOID = reader.GetString(reader.GetOrdinal("WOID")),
                            WOName = reader.GetString(reader.GetOrdinal("WOName")),
                            CustomerName = reader.GetString(reader.GetOrdinal("CustomerName")),
                            CustomerContact = reader.GetString(reader.GetOrdinal("CustomerContact")),
                            CustomerUnitNumber = reader.GetString(reader.GetOrdinal("CustomerUnitNumber")),
                            TechnicianName = reader.GetString(reader.GetOrdinal("TechnicianName")),
                            ServSiteLocation = reader.GetString(reader.GetOrdinal("ServSiteLocation")),
                            UNumber = reader.GetString(reader.GetOrdinal("UNumber")),
                            ECMSN = reader.GetString(reader.GetOrdinal("ECMSN")),
                            StartRepairDate = reader.GetDateTime(reader.GetOrdinal("StartRepairDate")),
                            LastModifiedDate = reader.GetDateTime(reader.GetOrdinal("LastModifiedDate")),
                            ECMName = reader.GetString(reader.GetOrdinal("ECMName")),
                            SystemTypeName = reader.GetString(reader.GetOrdinal("SystemTypeName")),
                            WOStatus = reader.GetString(reader.GetOrdinal("Status")),
                            VMake = reader.GetString(reader.GetOrdinal("VMake")),
                            VModel = reader.GetString(reader.GetOrdinal("VModel")),
                            VID = reader.GetString(reader.GetOrdinal("VID")),
                            VOdometer = reader.GetString(reader.GetOrdinal("VOdometer")),
                            EMake = reader.GetString(reader.GetOrdinal("EMake")),
                            EModel = reader.GetString(reader.GetOrdinal("EModel")),
                            ECMSerialNumbers = reader.GetString(reader.GetOrdinal("ECMSerialNumbers")),
                            WONotes = reader.GetString(reader.GetOrdinal("WONotes")),
                            ProductId = reader.GetString(reader.GetOrdinal("ProductId"))
                        });
                    }
                }
            }
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName, returnValue: new ReturnValue() { Type = "List<WorkOrder>", Value = wList }), LogLevel.VERBOSE);
            return wList;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckAndUpdateWorkOrderDB()
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, mn), LogLevel.VERBOSE);
            using (SQLiteCommand command = new SQLiteCommand("PRAGMA table_info(WorkOrders);", _connection))
            {
                var reader = command.ExecuteReader();
                bool columnFound = false;
                while (reader.Read())
                {
                    if (reader["name"].ToString().Equals("CustomerUnitNumber", StringComparison.OrdinalIgnoreCase))
                    {
                        columnFound = true;
                        break;
                    }
                }
                // The reader is closed before the ALTER runs, so no read is still open on the
                // connection while the table's schema changes.
                reader.Close();
                if (!columnFound)
                {
                    // AddWOColumnSql is used as a format string, and the column name is passed
                    // into it as the only argument.
                    using (SQLiteCommand command2 = new SQLiteCommand(string.Format(WorkOrderDBConstants.AddWOColumnSql, "CustomerUnitNumber"), _connection))
                    {
                        command2.ExecuteNonQuery();
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Same upgrade step for the Images table: IsTemplateCreationSupported is looked up
        /// ignoring case and added with a fixed statement when it is missing. Like the work order
        /// check, it relies on the caller having opened _connection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckImageAndUpdateWorkOrderDB()
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, mn), LogLevel.VERBOSE);
            using (SQLiteCommand command = new SQLiteCommand("PRAGMA table_info(Images);", _connection))
            {
                var reader = command.ExecuteReader();
                bool columnFound = false;
                while (reader.Read())
                {
                    if (reader["name"].ToString().Equals("IsTemplateCreationSupported", StringComparison.OrdinalIgnoreCase))
                    {
                        columnFound = true;
                        break;
                    }
                }
                // Closed before the ALTER for the same reason as in the work order check.
                reader.Close();
                if (!columnFound)
                {
                    using (SQLiteCommand command2 = new SQLiteCommand(WorkOrderDBConstants.AddTemplateCreationSupportedToImageTableSql, _connection))
                    {
                        command2.ExecuteNonQuery();
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Makes WOID the active work order. First every row is set to InActiveWorkOrderStatus by a
        /// call that opens and closes its own connection, then this row gets ActiveWorkOrderStatus.
        /// The order matters: run the other way round, the blanket update would overwrite the row
        /// just activated. An id that matches nothing leaves every work order inactive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetActiveWorkOrderStatus(string WOID)
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "WOID", Value = WOID, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, mn, argsList), LogLevel.VERBOSE);
            }
            SetAllWorkOrdersStatusAsInActive();
            OpenConnection();
            string query = WorkOrderDBConstants.UpdateWOStatusByIdSql;
            ExecuteNonQuery(query, new SQLiteParameter("@Status", WorkOrderDBConstants.ActiveWorkOrderStatus), new SQLiteParameter("@WOID", WOID));
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn), LogLevel.VERBOSE);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAllWorkOrdersStatusAsInActive()
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, mn), LogLevel.VERBOSE);
            OpenConnection();
            string query = WorkOrderDBConstants.UpdateAllWOStatusSql;
            ExecuteNonQuery(query, new SQLiteParameter("@Status", WorkOrderDBConstants.InActiveWorkOrderStatus));
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Reads the rows of the most-recent query for the given type and returns the last one
        /// read. With no rows it returns null, which FetchWorkOrdersFromDB checks before activating
        /// anything.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private WorkOrder GetMostRecentWO(string systemTypeName)
        {
            string mn = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "systemTypeName", Value = systemTypeName, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, mn, argsList), LogLevel.VERBOSE);
            }
            WorkOrder mostRecentWO = null;
            OpenConnection();
            using (SQLiteCommand command = new SQLiteCommand(WorkOrderDBConstants.SelectMostRecentWOBySystemTypeSql, _connection))
            {
                command.Parameters.AddWithValue("@SystemTypeName", systemTypeName);
                var reader = command.ExecuteReader();
                // Each row read replaces the previous object, so if the query returns several
                // rows, only the final one is returned.
                while (reader.Read())
                {
                    // Same column-to-property mapping as in FetchWorkOrdersFromDB. A change to the
                    // WorkOrders columns has to be made in both places.
                    mostRecentWO = new WorkOrder()
                    {
                        WOID = reader.GetString(reader.GetOrdinal("WOID")),
                        WOName = reader.GetString(reader.GetOrdinal("WOName")),
                        CustomerName = reader.GetString(reader.GetOrdinal("CustomerName")),
                        CustomerContact = reader.GetString(reader.GetOrdinal("CustomerContact")),
                        CustomerUnitNumber = reader.GetString(reader.GetOrdinal("CustomerUnitNumber")),
                        TechnicianName = reader.GetString(reader.GetOrdinal("TechnicianName")),
                        ServSiteLocation = reader.GetString(reader.GetOrdinal("ServSiteLocation")),
                        UNumber = reader.GetString(reader.GetOrdinal("UNumber")),
                        ECMSN = reader.GetString(reader.GetOrdinal("ECMSN")),
                        StartRepairDate = reader.GetDateTime(reader.GetOrdinal("StartRepairDate")),
                        LastModifiedDate = reader.GetDateTime(reader.GetOrdinal("LastModifiedDate")),
                        ECMName = reader.GetString(reader.GetOrdinal("ECMName")),
                        SystemTypeName = reader.GetString(reader.GetOrdinal("SystemTypeName")),
                        WOStatus = reader.GetString(reader.GetOrdinal("Status")),
                        VMake = reader.GetString(reader.GetOrdinal("VMake")),
                        VModel = reader.GetString(reader.GetOrdinal("VModel")),
                        VID = reader.GetString(reader.GetOrdinal("VID")),
                        VOdometer = reader.GetString(reader.GetOrdinal("VOdometer")),
                        EMake = reader.GetString(reader.GetOrdinal("EMake")),
                        EModel = reader.GetString(reader.GetOrdinal("EModel")),
                        ECMSerialNumbers = reader.GetString(reader.GetOrdinal("ECMSerialNumbers")),
                        WONotes = reader.GetString(reader.GetOrdinal("WONotes")),
                        ProductId = reader.GetString(reader.GetOrdinal("ProductId"))
                    };
                }
            }
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, mn, returnValue: new ReturnValue() { Type = "WorkOrder", Value = mostRecentWO }), LogLevel.VERBOSE);
            return mostRecentWO;
        }

        /// <summary>
        /// Returns templates, either filtered by system type or all of them. Null, empty, or a
        /// value equal to SCConstants.STNPRE selects every template. Any other name filters by it,
        /// so passing STNPRE yields the full list rather than templates of that type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<WorkOrderTemplate> FetchTemplatesFromDB(string systemTypeName)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "systemTypeName", Value = systemTypeName, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            var templatesList = new List<WorkOrderTemplate>();
            OpenConnection();
            string query;
            // string.Equals here is ordinal and case-sensitive, so a value differing from STNPRE
            // only in case is treated as a filter.
            if (!string.IsNullOrEmpty(systemTypeName) && !systemTypeName.Equals(SCConstants.STNPRE))
            {
                query = WorkOrderDBConstants.SelectTemplatesBySystemTypeSql;
            }
            else
            {
                query = WorkOrderDBConstants.SelectAllTemplateEntriesQuery;
            }
            using (SQLiteCommand command = new SQLiteCommand(query, _connection))
            {
                // Bound for both queries, even when the all-templates query is chosen and the
                // value is null or empty.
                command.Parameters.AddWithValue("@SystemTypeName", systemTypeName);
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    // The ProgramVersion column fills ToolVersion, and ModuleId fills ModuleID.
                    // The other properties match their column names.
                    templatesList.Add(new WorkOrderTemplate()
                    {
                        TID = reader.GetString(reader.GetOrdinal("TID")),
                        TName = reader.GetString(reader.GetOrdinal("TName")),
                        TDate = reader.GetDateTime(reader.GetOrdinal("TDate")),
                        TNotes = reader.GetString(reader.GetOrdinal("TNotes")),
                        TOrigin = reader.GetString(reader.GetOrdinal("TOrigin")),
                        TFilePath = reader.GetString(reader.GetOrdinal("TFilePath")),
                        CustomerName = reader.GetString(reader.GetOrdinal("CustomerName")),
                        ECMName = reader.GetString(reader.GetOrdinal("ECMName")),
                        SystemTypeName = reader.GetString(reader.GetOrdinal("SystemTypeName")),
                        ProductId = reader.GetString(reader.GetOrdinal("ProductId")),
                        ToolVersion = reader.GetString(reader.GetOrdinal("ProgramVersion")),
                        CreatedInVer = reader.GetString(reader.GetOrdinal("CreatedInVer")),
                        ModuleID = reader.GetString(reader.GetOrdinal("ModuleId"))
                    });
                }
            }
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName, returnValue: new ReturnValue() { Type = "List<WorkOrderTemplate>", Value = templatesList }), LogLevel.VERBOSE);
            return templatesList;
        }

        /// <summary>
        /// Inserts one template row inside a transaction. The returned path is built from the model
        /// passed in, not from anything read back from the database.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string AddTemplateRecordToDB(WorkOrderTemplate newWorkOrderTemplate)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "newWorkOrderTemplate", Value = newWorkOrderTemplate, Type = "WorkOrderTemplate" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            OpenConnection();
            using (var command = new SQLiteCommand(_connection))
            {
                using (var transaction = _connection.BeginTransaction())
                {
                    command.CommandText = WorkOrderDBConstants.InsertTemplateSql;
                    command.Parameters.Clear();
                    // These parameters have no names, so they bind by position. The order of these
                    // thirteen calls must match the placeholders of InsertTemplateSql, and adding
                    // a field means changing both in step.
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.TID);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.TName);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.TDate);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.TNotes);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.TOrigin);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.TFilePath);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.CustomerName);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.ECMName);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.SystemTypeName);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.ProductId);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.ToolVersion);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.CreatedInVer);
                    command.Parameters.AddWithValue(null, newWorkOrderTemplate.ModuleID);
                    // If the insert throws, Commit is skipped, disposing the transaction rolls the
                    // insert back, and the exception propagates to the caller.
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
            CloseConnection();
            // The returned path is the template's folder (TFilePath) and its name.
            string templateFilePath = newWorkOrderTemplate.TFilePath + newWorkOrderTemplate.TName;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName, returnValue: new ReturnValue() { Type = "string", Value = templateFilePath }), LogLevel.VERBOSE);
            return templateFilePath;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteTemplate(string templateName)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "templateName", Value = templateName, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            OpenConnection();            
            string query = WorkOrderDBConstants.DeleteTemplateByNameSql;
            ExecuteNonQuery(query, new SQLiteParameter("@TName", templateName));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName), LogLevel.VERBOSE);
            CloseConnection();
        }

        /// <summary>
        /// Inserts a work order. When it arrives with the active status, the work orders of its
        /// system type are first set inactive, so the new row becomes the active one for that type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddWorkOrderRecordToDB(WorkOrder workOrder)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "workOrder", Value = workOrder, Type = "WorkOrder" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            OpenConnection();
            if (workOrder.WOStatus == WorkOrderDBConstants.ActiveWorkOrderStatus)
            {
                // This status reset runs before, and outside, the transaction below. It stays
                // applied even if the insert that follows throws.
                string updateWORecordStatusInDB = WorkOrderDBConstants.UpdateWOStatusBySystemTypeSql;
                ExecuteNonQuery(updateWORecordStatusInDB, new SQLiteParameter("@Status", WorkOrderDBConstants.InActiveWorkOrderStatus), new SQLiteParameter("@SystemTypeName", workOrder.SystemTypeName));
            }
            using (var command = new SQLiteCommand(_connection))
            {
                using (var transaction = _connection.BeginTransaction())
                {
                    command.CommandText = WorkOrderDBConstants.InsertWOSql;
                    command.Parameters.Clear();
                    // Twenty-four unnamed parameters that bind by position. Their order must match
                    // the placeholders in InsertWOSql; CustomerUnitNumber comes last, after
                    // ToolVersion, not beside the other customer fields.
                    command.Parameters.AddWithValue(null, workOrder.WOID);
                    command.Parameters.AddWithValue(null, workOrder.WOName);
                    command.Parameters.AddWithValue(null, workOrder.CustomerName);
                    command.Parameters.AddWithValue(null, workOrder.CustomerContact);
                    command.Parameters.AddWithValue(null, workOrder.TechnicianName);
                    command.Parameters.AddWithValue(null, workOrder.ServSiteLocation);
                    command.Parameters.AddWithValue(null, workOrder.WOStatus);
                    command.Parameters.AddWithValue(null, workOrder.VMake);
                    command.Parameters.AddWithValue(null, workOrder.VModel);
                    command.Parameters.AddWithValue(null, workOrder.UNumber);
                    command.Parameters.AddWithValue(null, workOrder.VID);
                    command.Parameters.AddWithValue(null, workOrder.VOdometer);
                    command.Parameters.AddWithValue(null, workOrder.EMake);
                    command.Parameters.AddWithValue(null, workOrder.EModel);
                    command.Parameters.AddWithValue(null, workOrder.ECMSN);
                    command.Parameters.AddWithValue(null, workOrder.StartRepairDate);
                    command.Parameters.AddWithValue(null, workOrder.LastModifiedDate);
                    command.Parameters.AddWithValue(null, workOrder.WONotes);
                    command.Parameters.AddWithValue(null, workOrder.ECMSerialNumbers);
                    command.Parameters.AddWithValue(null, workOrder.ECMName);
                    command.Parameters.AddWithValue(null, workOrder.SystemTypeName);
                    command.Parameters.AddWithValue(null, workOrder.ProductId);
                    command.Parameters.AddWithValue(null, workOrder.ToolVersion);
                    command.Parameters.AddWithValue(null, workOrder.CustomerUnitNumber);
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName), LogLevel.VERBOSE);
            CloseConnection();
        }

        /// <summary>
        /// Inserts one image row and reports the outcome as a bool instead of throwing. Any
        /// exception is logged and turns into false, and the finally block closes the connection on
        /// both paths.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddImageRecordToDB(WorkOrderImage workOrderImage)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "workOrderImage", Value = workOrderImage, Type = "WorkOrderImage" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            bool hasExceptions = false;
            try
            {
                OpenConnection();
                // An image saved as active first sets the images bound to the same WOID inactive,
                // so the new image becomes that work order's active one. As with work orders, this
                // reset is outside the insert's transaction.
                if (workOrderImage.ImageStatus == WorkOrderDBConstants.ActiveWorkOrderStatus)
                {
                    string updateImageStatusInDB = WorkOrderDBConstants.UpdateImageStatusOfWOSql;
                    ExecuteNonQuery(updateImageStatusInDB, new SQLiteParameter("@Status", WorkOrderDBConstants.InActiveWorkOrderStatus), new SQLiteParameter("@WOID", workOrderImage.WOID));
                }
                using (SQLiteCommand command = new SQLiteCommand(_connection))
                {
                    using (var transaction = _connection.BeginTransaction())
                    {
                        command.CommandText = WorkOrderDBConstants.InsertImageSql;
                        command.Parameters.Clear();
                        // Sixteen unnamed parameters in the placeholder order of InsertImageSql.
                        // IType passes through Conversions before storage, as it does when read in
                        // FetchImagesFromDB. IsTemplateCreationSupported is bound as a bool, and
                        // the read side compares the stored integer with 1.
                        command.Parameters.AddWithValue(null, workOrderImage.IName);
                        command.Parameters.AddWithValue(null, workOrderImage.ECMName);
                        command.Parameters.AddWithValue(null, workOrderImage.SystemTypeName);
                        command.Parameters.AddWithValue(null, workOrderImage.WOID);
                        command.Parameters.AddWithValue(null, workOrderImage.IFileName);
                        command.Parameters.AddWithValue(null, Conversions.ConvertWorkOrderImageTypeToStringValue(workOrderImage.IType));
                        command.Parameters.AddWithValue(null, workOrderImage.IDate);
                        command.Parameters.AddWithValue(null, workOrderImage.IECMState);
                        command.Parameters.AddWithValue(null, workOrderImage.IFilePath);
                        command.Parameters.AddWithValue(null, workOrderImage.ImgWONotes);
                        command.Parameters.AddWithValue(null, workOrderImage.ProductId);
                        command.Parameters.AddWithValue(null, workOrderImage.SECMMktName);
                        command.Parameters.AddWithValue(null, workOrderImage.ImageStatus);
                        command.Parameters.AddWithValue(null, workOrderImage.CreatedInVer);
                        command.Parameters.AddWithValue(null, workOrderImage.ModuleID);
                        command.Parameters.AddWithValue(null, workOrderImage.IsTemplateCreationSupported);
                        command.ExecuteNonQuery();
                        transaction.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exception", THIS, thisMethodName, exception: ex), LogLevel.ERROR);
                hasExceptions = true;
            }
            finally
            {
                CloseConnection();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName, returnValue: new ReturnValue() { Type = "bool", Value = !hasExceptions }), LogLevel.VERBOSE);
            return !hasExceptions;
        }

        /// <summary>
        /// Updates the last-modified date of the work order whose id matches, inside a transaction.
        /// The parameters here are named, so the order of the two Add calls does not matter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateWOLastModifiedDate(string workOrderId, DateTime lastModifiedDate)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "workOrderId", Value = workOrderId, Type = "string" }, new Argument { Name = "lastModifiedDate", Value = lastModifiedDate, Type = "DateTime" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }

            OpenConnection();
            using (SQLiteCommand command = new SQLiteCommand(_connection))
            {
                using (var transaction = _connection.BeginTransaction())
                {
                    command.CommandText = WorkOrderDBConstants.UpdateWOLastModifiedDateByIdSql;
                    command.Parameters.Clear();
                    // The date is bound with an explicit DbType.Date. The inserts bind
                    // StartRepairDate and LastModifiedDate through AddWithValue, which declares no
                    // type.
                    command.Parameters.Add("@newWOLastModifiedDate", DbType.Date).Value = lastModifiedDate;
                    command.Parameters.Add("@workOrderId", DbType.String).Value = workOrderId;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName), LogLevel.VERBOSE);
            CloseConnection();
        }

        /// <summary>
        /// Appends the names of the work order's images to the caller's list, then deletes the work
        /// order row by id. Existing entries are kept, and the same list instance is returned. For
        /// example, a list holding one name, passed with a work order that has two images, comes
        /// back with three names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetAllImages(string WOID, List<string> imageNames)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "WOID", Value = WOID, Type = "string" }, new Argument { Name = "imageNames", Value = imageNames, Type = "List<string>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }

            OpenConnection();
            string query = WorkOrderDBConstants.SelectImageNamesOfWOSql;
            using (SQLiteCommand command = new SQLiteCommand(query, _connection))
            {
                command.Parameters.AddWithValue("@WOID", WOID);
                var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    imageNames.Add(reader.GetString(reader.GetOrdinal("IName")));
                }
            }
            // The names are read first. The delete then runs on the same open connection with the
            // statement DeleteWorkorder also uses.
            query = WorkOrderDBConstants.DeleteWOByIdSql;
            ExecuteNonQuery(query, new SQLiteParameter("@WOID", WOID));
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName, returnValue: new ReturnValue() { Type = "List<string>", Value = imageNames }), LogLevel.VERBOSE);
            return imageNames;
        }

        /// <summary>
        /// Deletes the work order row by id with the same statement GetAllImages runs, without
        /// collecting image names first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteWorkorder(string WOID)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "WOID", Value = WOID, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            OpenConnection();
            string query = WorkOrderDBConstants.DeleteWOByIdSql;
            ExecuteNonQuery(query, new SQLiteParameter("@WOID", WOID));
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName), LogLevel.VERBOSE);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteImage(string IName)
        {
            string thisMethodName = MethodBase.GetCurrentMethod().GetFullyQualifiedName();
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argsList = new List<Argument>() { new Argument { Name = "IName", Value = IName, Type = "string" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entering", THIS, thisMethodName, argsList), LogLevel.VERBOSE);
            }
            OpenConnection();
            string query = WorkOrderDBConstants.DeleteImageByNameSql;
            ExecuteNonQuery(query, new SQLiteParameter("@IName", IName));
            CloseConnection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting", THIS, thisMethodName), LogLevel.VERBOSE);
        }
    }
}
