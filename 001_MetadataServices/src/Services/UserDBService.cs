using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System;
using System.Collections.Generic;

namespace MetadataServices.Services
{
    
    /// <summary>
    /// Database service for handling local SQLite DB
    /// </summary>
    public class UserDBService : DBService
    {
        private readonly string ClassName;
        private readonly string _dbPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserDBService"/> class.
        /// This method handles the following tasks:
        /// 1. Check if the database exists:
        ///    - If the database does not exist, it will create the database and execute the necessary CREATE TABLE queries.
        /// 2. Check if the database schema is up to date:
        ///    - If the database schema is outdated, it will migrate the old data and structure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserDBService(string workingDir, string dbName) : base(workingDir, dbName)
        {
            // This is set before InitializeDatabase because every log line written during
            // construction reads ClassName.
            ClassName = nameof(UserDBService);
            // A null _dbName becomes an empty string, so _dbPath is then workingDir itself. The
            // in-memory check compares against this combined path.
            _dbPath = Path.Combine(workingDir, _dbName ?? "");
            this.InitializeDatabase();
        }

        /// <summary>
        /// NoInlining keeps this method in its own stack frame, so GetCurrentMethod reports this
        /// method's name in the log and not a caller's. The same attribute is on every method here
        /// for that reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeDatabase()
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            /// <summary>
            /// Logs a message which has specified log level.
            /// </summary>
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Entering", className: ClassName, 
                methodName: methodName, argList: null), LogLevel.DEBUG);

            // Exactly one branch runs. A migrated database skips CreateTablesIfNotExists, so
            // MigrateOldData has to leave all three tables in place by itself.
            if (_dbPath == InMemoryDb)
            {
                // An in-memory database has no file to check or create. Its tables are built on
                // every start.
                CreateTablesIfNotExists();
            }
            else if (!DatabaseExists(_dbPath))
            {
                // The file must exist before CreateTablesIfNotExists opens a connection to it.
                CreateDatabase(_dbPath);
                CreateTablesIfNotExists();
            }
            else if (IsOldDatabaseSchema())
            {
                MigrateOldDatabase();
            }
            else
            {
                // This also runs on every start against an up-to-date file, so the three CREATE
                // queries have to succeed when their tables already exist.
                CreateTablesIfNotExists();
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Exiting", className: ClassName, 
                methodName: methodName, argList: null), LogLevel.DEBUG);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool DatabaseExists(string dbFilePath)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            // The argument list is built only when VERBOSE logging is enabled, so the cost is paid
            // only when the list is used. The Entering line itself is written at DEBUG level.
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.VERBOSE))
            {
                List<Argument> methodArgs = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(dbFilePath),
                        Value = dbFilePath,
                        Type = nameof(String)
                    }
                };

                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Entering", className: ClassName, 
                    methodName: methodName,argList: methodArgs), LogLevel.DEBUG);
            }

            /// <summary>
            /// Writes a log message to the message logger instance with the specified logging level.
            /// </summary>
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Exiting", className: ClassName, methodName: methodName, argList: null, returnValue: new ReturnValue
            {
                Type = nameof(Boolean),
                Value = File.Exists(dbFilePath)
            }), LogLevel.DEBUG);
            // File.Exists returns false for a null, empty or malformed path and does not throw. A
            // bad path therefore takes the create branch. The logged result and this return come
            // from two separate checks of the file.
            return File.Exists(dbFilePath);
        }

        /// <summary>
        /// Creates a new database file at the specified file path.
        /// </summary>
        /// <param name="dbFilePath">The file path where the database file will be created.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateDatabase(string dbFilePath)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            // As in DatabaseExists, the argument list is built only when VERBOSE logging is
            // enabled.
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.VERBOSE))
            {
                /// <summary>
                /// Initializes a new instance of the List class that can hold Argument objects.
                /// </summary>
                List<Argument> methodArgs = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(dbFilePath),
                        Value = dbFilePath,
                        Type = nameof(String)
                    }
                };

                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Entering", 
                    className: ClassName, methodName: methodName, argList: methodArgs), LogLevel.DEBUG);
            }

            // This is reached only from the branch where DatabaseExists returned false. The new
            // file is empty, and the tables are added afterwards by CreateTablesIfNotExists.
            SQLiteConnection.CreateFile(dbFilePath);
            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Exiting", 
                className: ClassName, methodName: methodName, argList: null), LogLevel.DEBUG);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateTablesIfNotExists()
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Entering", className: ClassName, 
                methodName: methodName, argList: null), LogLevel.DEBUG);

            // All three table queries share one open connection, which is closed after the last
            // one. The order is custom live data groups, then user preferences, then vehicle
            // access sessions.
            OpenConnection();
            ExecuteNonQuery(DBConstants.CreateCustomLiveDataGroupTableQuery);
            ExecuteNonQuery(DBConstants.CreateUserPreferencesTableQuery);
            ExecuteNonQuery(DBConstants.CreateUserVehicleAccessSessionsTableQuery);
            CloseConnection();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.DEBUG, "Exiting", 
                className: ClassName, methodName: methodName, argList: null), LogLevel.DEBUG);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddOrUpdateUserPreferences(UserPreferences userPreferences)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            
            // The argument list, which wraps the whole preferences object, is built only when
            // VERBOSE logging is on.
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.VERBOSE))
            {
                List<Argument> methodArgs = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(userPreferences),
                        Value = userPreferences,
                        Type = nameof(UserPreferences)
                    }
                };

                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Entering", 
                    className: ClassName, methodName: methodName, argList: methodArgs), LogLevel.VERBOSE);
            }

            // Unlike table creation, which calls OpenConnection without an argument, every
            // per-user read and write passes DBConstants.TorlalorProfileDB.
            OpenConnection(DBConstants.TorlalorProfileDB);
            /// <summary>
            /// Represents a boolean flag indicating the result of an operation.
            /// </summary>
            /// <remarks>This variable stores the outcome of an operation, specifically indicating success or failure.</remarks>
            var flag = SaveUserPreference(userPreferences);
            // The connection is closed before the result is logged and returned. Each public call
            // therefore opens and closes its own connection.
            CloseConnection();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Exiting", 
                className: ClassName, methodName: methodName, argList: null, 
                returnValue: new Common.Models.ReturnValue
                {
                    Type = nameof(Boolean),
                    Value = flag
                }), LogLevel.VERBOSE);
            return flag;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UserPreferences FetchUserPreferences(string userName)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.VERBOSE))
            {
                List<Argument> methodArgs = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(userName),
                        Value = userName,
                        Type = nameof(String)
                    }
                };

                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Entering", 
                    className: ClassName, methodName: methodName, argList: methodArgs), LogLevel.VERBOSE);
            }

            /// <summary>
            /// Represents a variable of type UserPreferences.
            /// </summary>
            /// <remarks>
            /// This variable is nullable, meaning it may contain a null value.
            /// </remarks>
            UserPreferences? flag = null;
            // The connection stays open only for the single lookup.
            OpenConnection(DBConstants.TorlalorProfileDB);
            flag = GetUserPreferences(userName);
            CloseConnection();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Exiting", className: ClassName, 
                methodName: methodName, argList: null, returnValue: new Common.Models.ReturnValue
                {
                    Type = nameof(UserPreferences),
                    Value = flag
                }), LogLevel.VERBOSE);
            // This can be null when GetUserPreferences returns nothing for userName. Callers must
            // handle a null result.
            return flag;
        }

        /// <summary>
        /// Migrates the old database.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MigrateOldDatabase()
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Entering", className: ClassName, 
                methodName: methodName, argList: null), LogLevel.VERBOSE);

            // Only the data migration runs here. The table-creation step is not run on this path.
            MigrateOldData();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Exiting", className: ClassName, 
                methodName: methodName, argList: null), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Checks if the old database schema is present.
        /// </summary>
        /// <returns>True if the old database schema is present, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsOldDatabaseSchema()
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Entering", className: ClassName, 
                methodName: methodName, argList: null), LogLevel.VERBOSE);

            /// <summary>
            /// Retrieves the boolean value indicating whether the database is an old version.
            /// </summary>
            bool flag = IsOldDatabase();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Exiting", className: ClassName, 
                methodName: methodName, argList: null, returnValue: new Common.Models.ReturnValue
                {
                    Type = nameof(Boolean),
                    Value = flag
                }), LogLevel.VERBOSE);
            return flag;
        }

        /// <summary>
        /// Adds or updates the user vehicle access session in the database.
        /// </summary>
        /// <param name="userVehicleAccessSession">The user vehicle access session to add or update.</param>
        /// <param name="userName">The name of the user.</param>
        /// <returns>True if the operation is successful, otherwise false.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool AddOrUpdateUserVehicleAccessSession(UserVehicleAccessSession userVehicleAccessSession, 
            string userName)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.VERBOSE))
            {
                /// <summary>
                /// Represents a list of arguments for a method.
                /// </summary>
                List<Argument> methodArgs = new List<Argument>
                {
                    new Argument
                    {
                        // The log entry is labelled with the type name, not the parameter name.
                        // userName is not included in the logged arguments.
                        Name = nameof(UserVehicleAccessSession),
                        Value = userVehicleAccessSession,
                        Type = nameof(UserVehicleAccessSession)
                    }
                };

                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Entering", 
                    className: ClassName, methodName: methodName, argList: methodArgs), LogLevel.VERBOSE);
            }

            // The base implementation does the actual write. This override only adds the profile
            // connection around it and logs the entry and exit.
            OpenConnection(DBConstants.TorlalorProfileDB);
            // The value returned by the base call is passed through unchanged.
            var flag = base.AddOrUpdateUserVehicleAccessSession(userVehicleAccessSession, userName);
            CloseConnection();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Exiting", 
                className: ClassName, methodName: methodName, argList: null, 
                returnValue: new Common.Models.ReturnValue
                {
                    Type = nameof(Boolean),
                    Value = flag
                }), LogLevel.VERBOSE);
            return flag;
        }

        /// <summary>
        /// Fetches the user vehicle access sessions of users from the database
        /// </summary>
        /// <param name="userName">The name of the user.</param>
        /// <returns>The user vehicle access session.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal UserVehicleAccessSessions FetchUserVehicleAccessSessions(string userName)
        {
            string methodName = MethodInfo.GetCurrentMethod().Name;
            
            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.VERBOSE))
            {
                /// <summary>
                /// Represents a list of arguments for a method.
                /// </summary>
                List<Argument> methodArgs = new List<Argument>
                {
                    new Argument
                    {
                        Name = nameof(userName),
                        Value = userName,
                        Type = nameof(String)
                    }
                };

                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Entering", 
                    className: ClassName, methodName: methodName, argList: methodArgs), LogLevel.VERBOSE);
            }

            // This can stay null when no sessions are stored for userName.
            UserVehicleAccessSessions? flag = null;
            // The connection is opened with the same profile database argument as the other
            // per-user calls.
            OpenConnection(DBConstants.TorlalorProfileDB);
            flag = GetUserVehicleAccessSessions(userName);
            CloseConnection();

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: LogLevel.VERBOSE, "Exiting", 
                className: ClassName, methodName: methodName, argList: null, returnValue: new Common.Models.ReturnValue
                {
                    Type = nameof(UserVehicleAccessSession),
                    Value = flag
                }), LogLevel.VERBOSE);
            // The return value is logged with the type name UserVehicleAccessSession, although the
            // value returned is the collection.
            return flag;
        }
    }
}
