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
using RalviNex.Services;
using SimServices.Services.Comms;

// The test classes run one at a time, so no two TELMERIO sims connect at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace RalviNex.Tests
{
    /// <summary>
    /// A TELMERIO system in demo mode as the comm factory and SystemFactory join it: the shipped packed sim file in the working folder
    /// (where an installer places it), the demo-mode UDSSimCommService over it, the shipped metadata with the rows a test adds, and the data service.
    /// </summary>
    public sealed class TelmerioSim : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvi" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly IMetadataService Metadata;
        public readonly UDSSimCommService Comm;
        public readonly TELMERIODataService Data;

        /// <param name="metadataSql">Metadata statements (<see cref="Sql"/>).</param>
        public TelmerioSim(params Action<SQLiteConnection>[] metadataSql)
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_TELMERIO_Simulator.xml"), Path.Combine(Dir, "Template_SimFile_TELMERIO_Simulator.xml"));
            Metadata = new MetadataService(Dir, "TELMERIO", "TELMERIO");
            Metadata.SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "TELMERIO" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in metadataSql)
                    sql(connection);
            }
            Comm = new UDSSimCommService(Dir, new List<ICommsConfiguration>());
            Comm.SetMetadataService(Metadata);
            var opened = Comm.OpenConnection(new Controller { SystemType = "TELMERIO", SystemId = "TELMERIO", CommType = CommType.Simulator }).Result;
            if (!opened.IsSuccess)
                throw new InvalidOperationException("sim system did not connect: " + opened.ErrorCode);
            Data = new TELMERIODataService(Comm, Metadata, UnitGroup.UnitGroupMetric, new AcceleraSystemMetadataService(Dir, Metadata));
            Data.Initialize();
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
            Comm.CloseConnection();
            Directory.Delete(Dir, true);
        }
    }
}
