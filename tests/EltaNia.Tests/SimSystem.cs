using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using EltaNia.Services;
using MetadataServices.Metadata;
using MetadataServices.Services;
using SimServices.Services.Comms;

namespace EltaNia.Tests
{
    /// <summary>
    /// The simulated ZENVAZA system the tests connect to as demo mode does: the shipped packed sim file, the system metadata
    /// (made from the shipped script) with the features a test adds, and the data service over them.
    /// </summary>
    public sealed class SimSystem : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "elta" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly IMetadataService Metadata;
        public readonly UDSSimCommService Comm;
        public readonly SimDataService Data;

        public SimSystem(params Action<SQLiteConnection>[] metadataSql)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_ZENVAZA_Simulator.xml"), Path.Combine(Dir, "Template_SimFile_ZENVAZA_Simulator.xml"));
            Metadata = new MetadataService(Dir, "ZENVAZA", "ZENVAZA");
            Metadata.SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "ZENVAZA" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in metadataSql)
                    sql(connection);
            }
            Comm = new UDSSimCommService(Dir, new List<ICommsConfiguration>());
            Comm.SetMetadataService(Metadata);
            if (!Comm.OpenConnection(new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.Simulator }).Result.IsSuccess)
                throw new InvalidOperationException("sim system did not connect");
            Data = new SimDataService(Comm, Metadata);
        }

        public static Action<SQLiteConnection> Sql(string sql, params object[] values) => db =>
        {
            using (var command = new SQLiteCommand(sql, db))
            {
                for (int i = 0; i < values.Length; i++) command.Parameters.AddWithValue("@p" + i, values[i]);
                command.ExecuteNonQuery();
            }
        };

        public static Action<SQLiteConnection> Feature(string id, string json) => Sql("INSERT OR REPLACE INTO Features VALUES (@p0, @p1)", id, json);

        public static Action<SQLiteConnection> Parameter(string id, string type, string more = "") =>
            Sql("INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", id, $"{{\"Id\":\"{id}\",\"NameMnemonic\":\"{id}\",\"DataType\":\"{type}\"{more}}}");

        public void Dispose()
        {
            Directory.Delete(Dir, true);
            // Paths the services build with Windows separators are single names beside the folder here.
            foreach (var entry in Directory.GetFileSystemEntries(Path.GetDirectoryName(Dir), Path.GetFileName(Dir) + "\\*"))
                if (File.Exists(entry)) File.Delete(entry); else Directory.Delete(entry, true);
        }
    }

    /// <summary>A system family's data service as the families write theirs: ready once made, no password enabled. ZENVAZA's own data
    /// service (PelbeNor's ZENVAZADataService) is no Zenvivan data service, and the Zenvivan one makes no password lists (a family's fills them).</summary>
    public class SimDataService : ZenvivanUDSDataService
    {
        public SimDataService(ICommService comm, IMetadataService metadata, ZenvivanSystemMetadataService systemMetadata = null) : base(comm, metadata, UnitGroup.UnitGroupMetric, systemMetadata)
        {
            _lockedSecurityDomains = new List<Common.SecurityDomain>();
            _unLockedSecurityDomainsPasswordDictionary = new Dictionary<Common.SecurityDomain, string>();
            IsInitialized = true;
        }

        /// <summary>The password domains the controller has enabled (a family reads them from it).</summary>
        public List<Common.SecurityDomain> EnabledPasswords = new List<Common.SecurityDomain>();

        public override List<Common.SecurityDomain> ReadEnabledPassword() => _enabledPasswordTypesList = new List<Common.SecurityDomain>(EnabledPasswords);

        protected override void ReadSupportedPassword() => _supportedPasswordTypesList = new List<Common.SecurityDomain>(EnabledPasswords);
    }
}
