using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using EltaNia.Services;
using MetadataServices.Metadata;
using MetadataServices.Services;
using RalviNex.Services;
using RalviNex.Services.Comms;

namespace RalviNex.Tests
{
    /// <summary>A TELMERIO system through the simulator as SystemFactory joins it: the shipped sim file and metadata, the sim comm and data service.</summary>
    public sealed class TelmerioSim : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvi" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly IMetadataService Metadata;
        public readonly TELMERIOSimCommService Comm;
        public readonly TELMERIODataService Data;

        /// <param name="setup">Metadata statements (<see cref="Sql"/>), and further parameters ("&lt;P ..." elements) of the simulated controller.</param>
        public TelmerioSim(params object[] setup)
        {
            string simParameters = string.Concat(setup.OfType<string>());
            string simDir = Directory.CreateDirectory(Path.Combine(Dir, "sim")).FullName;
            string simFile = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_TELMERIO_J2534.xml"));
            File.WriteAllText(Path.Combine(simDir, "Template_SimFile_TELMERIO_J2534.xml"), simFile.Replace("</Parameters>", simParameters + "</Parameters>"));
            Metadata = new MetadataService(Dir, "TELMERIO", "TELMERIO");
            Metadata.SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "TELMERIO" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in setup.OfType<Action<SQLiteConnection>>())
                    sql(connection);
            }
            Comm = new TELMERIOSimCommService(simDir, new List<ICommsConfiguration>());
            Comm.SetMetadataService(Metadata);
            if (!Comm.OpenConnection(new Controller { SystemType = "TELMERIO", SystemId = "TELMERIO", CommType = CommType.J2534 }).Result.IsSuccess)
                throw new InvalidOperationException("sim system did not connect");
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
