/*
 * Stores calibration preferences as name/value text rows in a preferences table of a
 * password-protected SQLite database in the given working directory. The constructor builds one
 * connection string, the only state the methods share, then runs Initialize. Initialize drops a
 * selectionType column from two tables, creates the preferences table if it is missing, and forces
 * ShowAvailableCalibrationsOnly to the show-all value. Every public method opens and closes its
 * own connection, so calls need no order beyond construction. GetSelectedCertifications reads
 * through FetchAllCalPreferences and splits a comma-separated value, while the other methods query
 * or write a single name.
 */
using BaseServices.Services;
using Common;
using Common.Models;
using Diagnostics.Services;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace EltaNia.Services.ECUCalibration
{
    internal class ZenvivanCalPreferenceDBService : IZenvivanCalPreferenceDBService, ICustomEcuCalibrationService
    {
        /// <summary>
        /// Class name passed to every log message built here; it is a fixed string, not taken from
        /// the runtime type, so a subclass would still log under this name.
        /// </summary>
        protected string _className = "ZenvivanCalPreferenceDBService";

        /// <summary>
        /// Built once in the constructor; each method opens a fresh connection with it instead of
        /// holding one open.
        /// </summary>
        private readonly string SQLITEDB_CONNECTIONSTRING;
        /// <summary>
        /// Prefix placed in front of the hex text to form the database password, so changing it
        /// changes the password every connection presents.
        /// </summary>
        private readonly string SQLITEDB_HASH_PADDING = "<DB_PASSWORD_PREFIX>";

        /// <summary>
        /// User vehicle type as defined in Vehicle Selector.
        /// </summary>
        public Guid Type { get; private set; }

        /// <param name="type"> User vehicle type as defined in Vehicle Selector. </param>
        /// <param name="workingDir"> database working directory </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ZenvivanCalPreferenceDBService(Guid type, string workingDir)
        {
            Type = type;
            // The password is the prefix plus the bytes from Conversions.HexToBytes rendered by
            // BitConverter.ToString, with dashes stripped and lower-cased: bytes 0x0A, 0xFF give
            // "0A-FF", then "0aff". ForeignKeys turns on foreign key enforcement per connection,
            // and Wal selects write-ahead journaling.
            SQLITEDB_CONNECTIONSTRING = new SQLiteConnectionStringBuilder
            {
                DataSource = Path.Combine(workingDir, Constants.Database.DatabaseName),
                Password = SQLITEDB_HASH_PADDING + BitConverter.ToString(Conversions.HexToBytes(DiagnosticsServiceManager.GetDatabaseInfo(Constants.DataStore.DBNameKey).GetPropertyValue(Constants.DataStore.PrebuiltDBKey))).Replace("-", "").ToLower(),
                ForeignKeys = true,
                JournalMode = SQLiteJournalModeEnum.Wal
            }.ToString();

            // Must follow the connection string assignment because Initialize connects with it;
            // its unhandled exceptions propagate, so construction fails if the database cannot be
            // opened or altered.
            Initialize();

            return;
        }

        /// <summary>
        /// Returns null when no SelectedCertifications row exists, and an empty list when the
        /// stored value is an empty string. Otherwise it returns the comma-separated parts
        /// untrimmed: "A,B" gives ["A","B"], while "A, B" gives ["A"," B"].
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<string> GetSelectedCertifications()
        {
            var _currentMethodName = @"GetSelectedCertifications";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                                , msg: "", className: _className
                                                                                , methodName: _currentMethodName), logLevel: Applications.Core.LogLevel.FINEST);
            }

            List<string> preferenceData = null;

            var pairs = FetchAllCalPreferences();

            if (pairs != null && pairs.ContainsKey(ZenvivanEcuCalibrationCommonConstants.Preferences.SelectedCertifications))
            {
                preferenceData = pairs[ZenvivanEcuCalibrationCommonConstants.Preferences.SelectedCertifications].Split(',').ToList();

                // Splitting "" yields one empty element, so that case becomes an empty list,
                // keeping "none selected" distinct from the null returned for a missing row.
                if (preferenceData.Count == 1 && preferenceData[0].Equals(""))
                {
                    preferenceData.Clear();
                }
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName
                                                                        , returnValue: new ReturnValue { Type = @"List<string>", Value = preferenceData }), logLevel: Applications.Core.LogLevel.FINEST);
            return preferenceData;
        }

        /// <summary>
        /// True when at least one row has the given name; the UNIQUE constraint on name allows at
        /// most one, so the loop only sets the flag. A null name compares as SQL NULL, matches
        /// nothing and gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasCalPreferences(String calSelecionPreference)
        {
            var _currentMethodName = @"HasCalPreferences";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                , msg: "", className: _className
                                                                , methodName: _currentMethodName
                                                                , argList: new List<Argument>
                                                                {
                                                                    new Argument { Name = @"calSelecionPreference", Value = calSelecionPreference, Type = @"string" },
                                                                }), logLevel: Applications.Core.LogLevel.FINEST);
            }
            var result = false;
            using (var connection = new SQLiteConnection(SQLITEDB_CONNECTIONSTRING))
            {
                connection.Open();
                using (var command = new SQLiteCommand(@"SELECT * FROM preferences WHERE name = ?", connection))
                {
                    // A null parameterName makes the parameter positional, so it binds to the
                    // single ? placeholder.
                    command.Parameters.AddWithValue(parameterName: null, value: calSelecionPreference);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            result = true;
                        }
                    }
                }

                connection.Close();
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName
                                                                        , returnValue: new ReturnValue { Type = "bool", Value = result }), logLevel: Applications.Core.LogLevel.FINEST);
            return result;
        }

        /// <summary>
        /// Item1 is the name and Item2 the value. Because name is UNIQUE ON CONFLICT REPLACE,
        /// inserting an existing name deletes the old row and adds a new one with a fresh recordId
        /// instead of failing. A null tuple, or a null Item1 or Item2, throws, since both columns
        /// are NOT NULL and nothing here catches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddCalPreferenceRecord(Tuple<string, string> preference)
        {
            var _currentMethodName = @"AddCalPreferenceRecord";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                , msg: "", className: _className
                                                                , methodName: _currentMethodName
                                                                , argList: new List<Argument>
                                                                {
                                                                    new Argument { Name = @"preference", Value = preference, Type = @"Tuple<string, string>" },
                                                                }), logLevel: Applications.Core.LogLevel.FINEST);
            }
            using (var connection = new SQLiteConnection(SQLITEDB_CONNECTIONSTRING))
            {
                connection.Open();
                using (var command = new SQLiteCommand(connection))
                {
                    // If ExecuteNonQuery throws, Commit is skipped, and disposing the transaction
                    // rolls the insert back.
                    using (var transaction = connection.BeginTransaction())
                    {
                        command.CommandText = @"INSERT INTO preferences (`name`, `value`) VALUES (?, ?)";
                        command.Parameters.Clear();
                        command.Parameters.AddWithValue(parameterName: null, value: preference.Item1);
                        command.Parameters.AddWithValue(parameterName: null, value: preference.Item2);
                        command.ExecuteNonQuery();

                        transaction.Commit();
                    }
                }

                connection.Close();
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName), logLevel: Applications.Core.LogLevel.FINEST);
            return;
        }

        /// <summary>
        /// Returns the stored value, or an empty string when no row matches, so a missing
        /// preference and one stored as "" look the same to callers. With name unique, the loop
        /// sees at most one row.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public String FetchCalPreferenceByName(String calSelectionPreferenceName)
        {
            var _currentMethodName = @"FetchCalPreferenceByName";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                , msg: "", className: _className
                                                                , methodName: _currentMethodName
                                                                , argList: new List<Argument>
                                                                {
                                                                    new Argument { Name = @"calSelectionPreferenceName", Value = calSelectionPreferenceName, Type = @"string" },
                                                                }), logLevel: Applications.Core.LogLevel.FINEST);
            }

            var returnValue = string.Empty;

            using (var connection = new SQLiteConnection(SQLITEDB_CONNECTIONSTRING))
            {
                connection.Open();
                using (var command = new SQLiteCommand(@"SELECT * FROM preferences WHERE name = ?", connection))
                {
                    command.Parameters.AddWithValue(parameterName: null, value: calSelectionPreferenceName);
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // The column is looked up by name, so the column order returned by
                            // SELECT * does not matter.
                            var value = reader.GetString(reader.GetOrdinal("value"));

                            returnValue = value;
                        }
                    }
                }

                connection.Close();
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName
                                                                        , returnValue: new ReturnValue { Type = @"string", Value = returnValue }), logLevel: Applications.Core.LogLevel.FINEST);
            return returnValue;
        }

        /// <summary>
        /// Changes the value of an existing name and never inserts. True means only that the
        /// statement ran without throwing: a name with no row updates nothing and still returns
        /// true. Any exception is logged at ERROR and turned into false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool UpdateCalPreference(String preferenceName, String newValue)
        {
            var _currentMethodName = @"UpdateCalPreference";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                , msg: "", className: _className
                                                                , methodName: _currentMethodName
                                                                , argList: new List<Argument>
                                                                {
                                                                    new Argument { Name = @"preferenceName", Value = preferenceName, Type = @"string" },
                                                                    new Argument { Name = @"newValue", Value = newValue, Type = @"string" },
                                                                }), logLevel: Applications.Core.LogLevel.FINEST);
            }

            bool returnValue = false;

            try
            {
                // Arguments bind to the ? placeholders in order, so newValue must precede
                // preferenceName to match SET value = ? WHERE name = ?.
                SQLiteCommand.Execute(@"UPDATE preferences SET value = ? WHERE name = ?", SQLiteExecuteType.NonQuery, SQLITEDB_CONNECTIONSTRING, newValue, preferenceName);
                returnValue = true;
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.ERROR
                                                                                , msg: "", className: _className
                                                                                , methodName: _currentMethodName
                                                                                , exception: e), logLevel: Applications.Core.LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName
                                                                        , returnValue: new ReturnValue { Type = @"bool", Value = returnValue }), logLevel: Applications.Core.LogLevel.FINEST);
            return returnValue;
        }

        /// <summary>
        /// Runs from the constructor. The steps run in order: check and drop selectionType in
        /// preferences, do the same for parameter_safe_list, create preferences if absent, then
        /// write ShowAvailableCalibrationsOnly.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Initialize()
        {
            var _currentMethodName = @"Initialize";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                , msg: "", className: _className
                                                                , methodName: _currentMethodName), logLevel: Applications.Core.LogLevel.FINEST);
            }

            var isSelectionTypeColumnContained = false;
            using (var connection = new SQLiteConnection(SQLITEDB_CONNECTIONSTRING))
            {
                connection.Open();
                using (var command = new SQLiteCommand(@"PRAGMA table_info(preferences)", connection))
                {
                    var columnsDescribed = command.ExecuteReader();
                    while (columnsDescribed.Read())
                    {
                        if (columnsDescribed.GetString(1).Equals(@"selectionType"))
                        {
                            isSelectionTypeColumnContained = true;
                            break;
                        }
                    }
                }

                connection.Close();
            }

            if (isSelectionTypeColumnContained)
            {
                SQLiteCommand.Execute(@"ALTER TABLE preferences DROP column selectionType", SQLiteExecuteType.NonQuery, SQLITEDB_CONNECTIONSTRING, null);
            }

            // Reset before the second table's check; otherwise a hit on preferences would trigger
            // a DROP on parameter_safe_list even when that table lacks the column.
            isSelectionTypeColumnContained = false;
            using (var connection = new SQLiteConnection(SQLITEDB_CONNECTIONSTRING))
            {
                connection.Open();
                using (var command = new SQLiteCommand(@"PRAGMA table_info(parameter_safe_list)", connection))
                {
                    var columnsDescribed = command.ExecuteReader();
                    while (columnsDescribed.Read())
                    {
                        if (columnsDescribed.GetString(1).Equals(@"selectionType"))
                        {
                            isSelectionTypeColumnContained = true;
                            break;
                        }
                    }
                }

                connection.Close();
            }

            if (isSelectionTypeColumnContained)
            {
                SQLiteCommand.Execute(@"ALTER TABLE parameter_safe_list DROP column selectionType", SQLiteExecuteType.NonQuery, SQLITEDB_CONNECTIONSTRING, null);
            }

            // IF NOT EXISTS makes this a no-op for an existing table, so it never reshapes one.
            // The ON CONFLICT REPLACE on name is what lets AddCalPreferenceRecord overwrite a
            // duplicate name instead of failing.
            SQLiteCommand.Execute(@"CREATE TABLE IF NOT EXISTS preferences (
                                     recordId INTEGER PRIMARY KEY AUTOINCREMENT
                                    ,name TEXT NOT NULL UNIQUE ON CONFLICT REPLACE
                                    ,value TEXT NOT NULL
                                 );", SQLiteExecuteType.NonQuery, SQLITEDB_CONNECTIONSTRING, null);

            // Both branches store Show_All_Cals_String, so any earlier value of
            // ShowAvailableCalibrationsOnly is overwritten on every construction. The existence
            // check is needed because UpdateCalPreference only changes existing rows and would
            // leave a missing one absent.
            if (!HasCalPreferences(ZenvivanEcuCalibrationCommonConstants.Preferences.ShowAvailableCalibrationsOnly))
            {
                AddCalPreferenceRecord(new Tuple<String, String>(ZenvivanEcuCalibrationCommonConstants.Preferences.ShowAvailableCalibrationsOnly, Constants.Settings.Show_All_Cals_String));
            }
            else
            {
                UpdateCalPreference(ZenvivanEcuCalibrationCommonConstants.Preferences.ShowAvailableCalibrationsOnly, Constants.Settings.Show_All_Cals_String);
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName), logLevel: Applications.Core.LogLevel.FINEST);
            return;
        }

        /// <summary>
        /// Reads every row into a name-to-value dictionary and returns an empty one, never null,
        /// when the table has no rows. Dictionary.Add would throw on a repeated name, which the
        /// UNIQUE constraint on name rules out.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Dictionary<string, string> FetchAllCalPreferences()
        {
            var _currentMethodName = @"FetchAllCalPreferences";

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.FINEST))
            {
                MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                , msg: "", className: _className
                                                                , methodName: _currentMethodName), logLevel: Applications.Core.LogLevel.FINEST);
            }

            var returnValue = new Dictionary<string, string>();

            using (var connection = new SQLiteConnection(SQLITEDB_CONNECTIONSTRING))
            {
                connection.Open();
                using (var command = new SQLiteCommand(@"SELECT * FROM preferences", connection))
                {
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            returnValue.Add(reader.GetString(reader.GetOrdinal("name")), reader.GetString(reader.GetOrdinal("value")));
                        }
                    }
                }

                connection.Close();
            }

            MsgLogger.Instance.WriteLine(message: Conversions.BuildLogMsg(logLevel: Applications.Core.LogLevel.FINEST
                                                                        , msg: "", className: _className
                                                                        , methodName: _currentMethodName
                                                                        , returnValue: new ReturnValue { Type = @"Dictionary<string, string>", Value = returnValue }), logLevel: Applications.Core.LogLevel.FINEST);
            return returnValue;
        }
    }
}
