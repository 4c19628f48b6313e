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
    /// <summary>A TELMERIO system through the simulator as 011 joins it: the shipped sim file and metadata, the sim comm and data service.</summary>
    public sealed class TelmerioSim : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "ralvi" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly IMetadataService Metadata;
        public readonly TELMERIOSimCommService Comm;
        public readonly TELMERIODataService Data;

        /// <param name="setup">Metadata SQL, and further parameters ("&lt;P ..." elements) of the simulated controller.</param>
        public TelmerioSim(params string[] setup)
        {
            string simParameters = string.Concat(setup.Where(s => s.StartsWith("<P ")));
            string simDir = Directory.CreateDirectory(Path.Combine(Dir, "sim")).FullName;
            string simFile = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_TELMERIO_J2534.xml"));
            File.WriteAllText(Path.Combine(simDir, "Template_SimFile_TELMERIO_J2534.xml"), simFile.Replace("</Parameters>", simParameters + "</Parameters>"));
            Metadata = new MetadataService(Dir, "TELMERIO", "TELMERIO");
            Metadata.SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "TELMERIO" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in setup.Where(s => !s.StartsWith("<P ")))
                    using (var command = new SQLiteCommand(sql, connection)) command.ExecuteNonQuery();
            }
            Comm = new TELMERIOSimCommService(simDir, new List<ICommsConfiguration>());
            Comm.SetMetadataService(Metadata);
            if (!Comm.OpenConnection(new Controller { SystemType = "TELMERIO", SystemId = "TELMERIO", CommType = CommType.J2534 }).Result.IsSuccess)
                throw new InvalidOperationException("sim system did not connect");
            Data = new TELMERIODataService(Comm, Metadata, UnitGroup.UnitGroupMetric, new AcceleraSystemMetadataService(Dir, Metadata));
            Data.Initialize();
        }

        public static string Feature(string id, string json) => $"INSERT OR REPLACE INTO Features VALUES ('{id}', '{json}')";

        public static string Parameter(string id, string type, string more = "") =>
            $"INSERT INTO Parameters VALUES ('{id}', '{{\"Id\":\"{id}\",\"NameMnemonic\":\"{id}\",\"DataType\":\"{type}\"{more}}}', 0, 0, NULL)";

        public void Dispose()
        {
            Comm.CloseConnection();
            Directory.Delete(Dir, true);
        }
    }
}
