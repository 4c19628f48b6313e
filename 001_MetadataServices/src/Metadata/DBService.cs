using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Globalization;
using System.IO;
using System.Linq;
using Common.Models;
using MetadataServices.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MetadataServices.Metadata
{
    /// <summary>
    /// Base of every database service: one SQLite file in the working directory, its connection, and the reads and
    /// writes that the services above it call. A metadata file that is missing is created on first use from the
    /// SQL script shipped in the Database folder of the program's directory.
    /// </summary>
    public class DBService
    {
        protected const string InMemoryDb = ":memory:";
        protected const string EnterTranseampId = "Enter", ReturnTranseampId = "Return", ExceptionTranseampId = "Exception";

        protected readonly string _workingDir;
        protected readonly string _dbName;
        protected SQLiteConnection _connection;

        public DBService(string workingDir, string dbName)
        {
            _workingDir = workingDir;
            _dbName = dbName;
        }

        public void OpenConnection() => OpenConnection(_dbName);

        /// <summary>Opens the named database of the working directory, closing any connection still open.</summary>
        public void OpenConnection(string dbName)
        {
            CloseConnection();
            string path = dbName == InMemoryDb ? dbName : Path.Combine(_workingDir ?? "", dbName ?? "");
            bool create = path != InMemoryDb && !File.Exists(path);
            _connection = new SQLiteConnection("Data Source=" + path);
            _connection.Open();
            if (create)
            {
                foreach (string script in ScriptsFor(dbName))
                    ExecuteNonQuery(File.ReadAllText(script));
            }
        }

        /// <summary>The scripts that create a database: a system metadata file takes the shared system script, then its
        /// family's own ("&lt;category&gt;.sql") where one ships; any other database its own script.</summary>
        private static IEnumerable<string> ScriptsFor(string dbName)
        {
            string dir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Database");
            string[] scripts = dbName.EndsWith(MetadataConstants.SystemMetaDataFile)
                ? new[] { "SystemMetadata.sql", dbName.Substring(0, dbName.Length - MetadataConstants.SystemMetaDataFile.Length) + ".sql" }
                : new[] { dbName + ".sql" };
            return scripts.Select(s => Path.Combine(dir, s)).Where(File.Exists);
        }

        public void CloseConnection()
        {
            _connection?.Dispose();
            _connection = null;
        }

        public int ExecuteNonQuery(string sql, params SQLiteParameter[] parameters)
        {
            using (var command = new SQLiteCommand(sql, _connection))
            {
                command.Parameters.AddRange(parameters);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>Rows of a query, each as column name and value (NULL as null).</summary>
        protected List<JObject> ReadRows(string sql, params SQLiteParameter[] parameters)
        {
            bool opened = _connection == null;
            if (opened)
                OpenConnection();
            try
            {
                var rows = new List<JObject>();
                using (var command = new SQLiteCommand(sql, _connection))
                {
                    command.Parameters.AddRange(parameters);
                    using (var reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            var row = new JObject();
                            for (int i = 0; i < reader.FieldCount; i++)
                                row[reader.GetName(i)] = reader.IsDBNull(i) ? JValue.CreateNull() : JToken.FromObject(reader.GetValue(i));
                            rows.Add(row);
                        }
                }
                return rows;
            }
            finally
            {
                if (opened)
                    CloseConnection();
            }
        }

        /// <summary>The first row of the query: its only column as text, or the whole row as JSON; null when there is no row or the query fails.</summary>
        public string ExecuteQuery(string query, params SQLiteParameter[] parameters)
        {
            try
            {
                JObject row = ReadRows(query, parameters).FirstOrDefault();
                if (row == null)
                    return null;
                return row.Count == 1 ? row.Properties().First().Value.ToString() : row.ToString(Formatting.None);
            }
            catch (SQLiteException)
            {
                return null;
            }
        }

        private T ReadMetadata<T>(string table, string id)
        {
            string json = ReadRows("SELECT " + DBConstants.Ordinals.Metadata + " FROM " + table + " WHERE " + DBConstants.Ordinals.Id + " = @id",
                                   new SQLiteParameter("@id", id)).Select(r => (string)r[DBConstants.Ordinals.Metadata]).FirstOrDefault();
            return json == null ? default(T) : JsonConvert.DeserializeObject<T>(json);
        }

        private List<string> ReadIds(string query) =>
            string.IsNullOrEmpty(query) ? new List<string>() : ReadRows(query).Select(r => r.Properties().First().Value.ToString()).ToList();

        private Dictionary<string, T> ReadTable<T>(string table, Func<T, string> key) =>
            ReadRows("SELECT * FROM " + table).Select(r => r.ToObject<T>()).ToDictionary(key);

        public T GetSystemMetadata<T>(string id) => ReadMetadata<T>(ProductEntity.TableName, id);

        public T GetFeatureMetadata<T>(string id) => ReadMetadata<T>(FeatureEntity.TableName, id);

        public T GetParameterProperties<T>(string id) => ReadMetadata<T>(ParameterEntity.TableName, id);

        public RuleMetadata GetRuleMetadata(string id) => ReadMetadata<RuleMetadata>(RuleEntity.TableName, id);

        public List<string> GetAllParameterIds() => ReadIds("SELECT " + ParameterEntity.Id + " FROM " + ParameterEntity.TableName);

        /// <summary>Parameters that a product may save and restore: the PGN/SPN query of DBConstants for the product of this database.</summary>
        public List<string> GetAllOptionalSnRParameters() =>
            ReadRows(DBConstants.OSnRParameterIDsQuery + "@product", new SQLiteParameter("@product", ProductOfDatabase())).Select(r => r.Properties().First().Value.ToString()).ToList();

        public List<string> GetAllMandatorySnRParameters() => ReadIds(DBConstants.MSnRParameterIDsQuery);

        private string ProductOfDatabase() => _dbName.EndsWith(MetadataConstants.SystemMetaDataFile) ? _dbName.Substring(0, _dbName.Length - MetadataConstants.SystemMetaDataFile.Length) : _dbName;

        public Dictionary<string, UOMFamily> GetUOMFamily() => ReadTable<UOMFamily>(UnitFamilyEntity.TableName, f => f.UnitFamilyName);

        public Dictionary<string, UOMConversion> GetUOMConversion() => ReadTable<UOMConversion>(UnitConversionEntity.TableName, c => c.SourceUnit + "_" + c.DestUnit);

        /// <summary>Units by symbolic name, each with the families it belongs to.</summary>
        public Dictionary<string, Unit> GetUnits()
        {
            var units = new Dictionary<string, Unit>();
            foreach (JObject row in ReadRows(DBConstants.UnitWithFamilyQuery))
            {
                string name = (string)row[UnitEntity.SymbolicName];
                if (!units.TryGetValue(name, out Unit unit))
                    units[name] = unit = new Unit { UnitName = name, UnitMnemonic = (string)row[UnitEntity.Mnemonic], UnitFamilies = new HashSet<string>() };
                unit.UnitFamilies.Add((string)row["UnitFamilySymbolicName"]);
                unit.UnitFamiliesString = string.Join(",", unit.UnitFamilies);
            }
            return units;
        }

        protected List<string> GetProductCategories() => ReadRows(DBConstants.ProductCategoriesQuery).Select(r => (string)r[CategoryEntity.Name]).ToList();

        protected List<SupportedProductProperties> GetSupportedProductProperties() =>
            ReadRows("SELECT " + DBConstants.Ordinals.Metadata + " FROM " + ProductEntity.TableName + " WHERE " + DBConstants.Ordinals.Metadata + " IS NOT NULL")
                .Select(r => JsonConvert.DeserializeObject<SupportedProductProperties>((string)r[DBConstants.Ordinals.Metadata])).ToList();

        protected List<string> GetSupportedDaigSessionOTAParameterslist() => ReadIds(DBConstants.AllSupportedDaigSessionOTAParametersQuery);

        /// <summary>Replaces the stored parameters with the listed ones, ordered by position (the offline copy of the last download).</summary>
        protected void UpdateDaigSessionOTAParametersList(List<string> parameters)
        {
            ExecuteNonQuery("DELETE FROM " + SupportedDaigSessionOTAParameterEntity.TableName);
            for (int i = 0; i < parameters.Count; i++)
                ExecuteNonQuery("INSERT OR REPLACE INTO " + SupportedDaigSessionOTAParameterEntity.TableName + " (Id, OrderNumber) VALUES (@id, @orderNumber)", new SQLiteParameter("@orderNumber", i + 1), new SQLiteParameter("@id", parameters[i]));
        }

        protected AppTokenDataOM GetAppToken(string tokenType) =>
            ReadRows(DBConstants.GetAppTokenQuery).Where(r => (string)r["clientId"] == tokenType)
                .Select(r => new AppTokenDataOM((string)r["clientId"], (string)r["accessToken"], (string)r["refreshToken"], (string)r["expiresIn"])).FirstOrDefault();

        /// <summary>Writes each preference under its key (the Units column), adding the keys not stored yet.</summary>
        protected bool SaveUserPreference(UserPreferences userPreferences)
        {
            foreach (Preference preference in userPreferences.Preferences.Values)
                if (ExecuteNonQuery(DBConstants.SavePreferencesQuery, new SQLiteParameter("@Units", preference.Value), new SQLiteParameter("@Key", preference.Key)) == 0)
                    ExecuteNonQuery("INSERT INTO UserPreferences (Id, Key, Units) VALUES ((SELECT IFNULL(MAX(Id), 0) + 1 FROM UserPreferences), @Key, @Units)",
                                    new SQLiteParameter("@Key", preference.Key), new SQLiteParameter("@Units", preference.Value));
            return true;
        }

        protected UserPreferences GetUserPreferences(string userName)
        {
            var preferences = new UserPreferences { UserName = userName };
            foreach (JObject row in ReadRows("SELECT Key, Units FROM UserPreferences"))
                preferences.AddOrUpdatePreference((string)row["Key"], (string)row["Units"]);
            return preferences;
        }

        /// <summary>One row per user and system: connection time, and the seconds until the disconnect as its duration.</summary>
        public virtual bool AddOrUpdateUserVehicleAccessSession(UserVehicleAccessSession session, string userName)
        {
            object duration = session.LastDisconnectedAt.HasValue ? (object)(session.LastDisconnectedAt.Value - session.LastConnectedAt).TotalSeconds : null;
            return 0 < ExecuteNonQuery("INSERT OR REPLACE INTO " + UserVehicleAccessSessionsEntity.TableName + " (Id, OperatorName, Product, DateAndTime, Duration) VALUES (@Id, @OperatorName, @Product, @DateAndTime, @Duration)",
                new SQLiteParameter("@Id", userName + "/" + session.SystemId), new SQLiteParameter("@OperatorName", userName), new SQLiteParameter("@Product", session.SystemId),
                new SQLiteParameter("@DateAndTime", session.LastConnectedAt.ToString("o")), new SQLiteParameter("@Duration", duration));
        }

        protected UserVehicleAccessSessions GetUserVehicleAccessSessions(string userName)
        {
            var sessions = new UserVehicleAccessSessions { UserName = userName };
            foreach (JObject row in ReadRows(DBConstants.GetUserVehicleAccessSessionsQuery).Where(r => (string)r["OperatorName"] == userName))
            {
                DateTime connected = DateTime.Parse((string)row["DateAndTime"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                sessions.AddOrUpdate(new UserVehicleAccessSession
                {
                    SystemId = (string)row["Product"],
                    LastConnectedAt = connected,
                    LastDisconnectedAt = row["Duration"].Type == JTokenType.Null ? (DateTime?)null : connected.AddSeconds((double)row["Duration"])
                });
            }
            return sessions;
        }

        /// <summary>A database whose custom group table predates the GroupId column.</summary>
        protected bool IsOldDatabase()
        {
            List<JObject> columns = ReadRows(DBConstants.PragmaCustomLiveDataGroup);
            return columns.Count > 0 && !columns.Any(c => (string)c["name"] == CustomLiveDataGroupEntity.GroupId);
        }

        /// <summary>Drops the old custom group table and creates the current tables.</summary>
        protected void MigrateOldData()
        {
            OpenConnection();
            ExecuteNonQuery(DBConstants.DropCustomLiveDataGroupQuery);
            ExecuteNonQuery(DBConstants.CreateCustomLiveDataGroupTableQuery);
            ExecuteNonQuery(DBConstants.CreateUserPreferencesTableQuery);
            ExecuteNonQuery(DBConstants.CreateUserVehicleAccessSessionsTableQuery);
            CloseConnection();
        }

        // A custom live-data group: its rows share an Id, ProductFamily holds the group name, GroupId the system
        // variant, and each PID is one row (SPN) in the group's order.
        private long? FindGroupId(string groupName, string systemVariant) =>
            ReadRows("SELECT Id FROM CustomLiveDataGroups WHERE ProductFamily = @name AND GroupId = @variant", new SQLiteParameter("@name", groupName), new SQLiteParameter("@variant", systemVariant))
                .Select(r => (long?)r["Id"]).FirstOrDefault();

        public void AddCustomLiveDataGroupToDB(CustomLiveDataGroup group)
        {
            DeleteCustomLiveDataGroupFromDb(group.Description_Mnemonic, group.SystemVariant);
            long id = ReadRows("SELECT IFNULL(MAX(Id), 0) + 1 AS Id FROM CustomLiveDataGroups").Select(r => (long)r["Id"]).First();
            OpenConnection();
            for (int i = 0; i < group.PID.Count; i++)
                ExecuteNonQuery("INSERT INTO CustomLiveDataGroups (Id, ProductFamily, GroupId, SPN, OrderNum) VALUES (@Id, @ProductFamily, @GroupId, @SPN, @OrderNum)",
                    new SQLiteParameter("@Id", id), new SQLiteParameter("@ProductFamily", group.Description_Mnemonic), new SQLiteParameter("@GroupId", group.SystemVariant),
                    new SQLiteParameter("@SPN", group.PID[i]), new SQLiteParameter("@OrderNum", i));
            CloseConnection();
        }

        public List<CustomLiveDataGroup> GetAllLiveDataGroupsFromDB(string systemVariant) =>
            ReadRows("SELECT ProductFamily, SPN FROM CustomLiveDataGroups WHERE GroupId = @variant ORDER BY Id, OrderNum", new SQLiteParameter("@variant", systemVariant))
                .GroupBy(r => (string)r["ProductFamily"])
                .Select(g => new CustomLiveDataGroup { SystemVariant = systemVariant, Description_Mnemonic = g.Key, PID = g.Select(r => (string)r["SPN"]).ToList() }).ToList();

        public void DeleteCustomLiveDataGroupFromDb(string groupName, string systemVariant)
        {
            long? id = FindGroupId(groupName, systemVariant);
            if (id == null)
                return;
            OpenConnection();
            ExecuteNonQuery(DBConstants.DeleteCustomLiveDataGroupEntriesQuery, new SQLiteParameter("@" + CustomLiveDataGroupEntity.Id, id));
            CloseConnection();
        }

        public void RenameCustomLiveDataGroup(string newGroupName, string oldGroupName, string systemVariant)
        {
            long? id = FindGroupId(oldGroupName, systemVariant);
            if (id == null)
                return;
            OpenConnection();
            ExecuteNonQuery(DBConstants.RenameCustomLiveDataGroupQuery, new SQLiteParameter("@" + CustomLiveDataGroupEntity.ProductFamily, newGroupName), new SQLiteParameter("@" + CustomLiveDataGroupEntity.Id, id));
            CloseConnection();
        }
    }
}
