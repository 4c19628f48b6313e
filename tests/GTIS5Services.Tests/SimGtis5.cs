using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using GTIS5Services.Services.Comms;
using GTIS5Services.Services.Features;
using MetadataServices.Metadata;
using MetadataServices.Services;

namespace GTIS5Services.Tests
{
    /// <summary>
    /// A simulated GTIS 5.0 system as VelriVex's factories join it: GTIS5SimCommService over a sim file,
    /// the system metadata (from the shipped script, with the features a test adds) and
    /// GTIS5SystemService over them.
    /// </summary>
    public sealed class SimGtis5 : IDisposable
    {
        public const string SimFile = @"<?xml version=""1.0"" encoding=""utf-8""?>
<Image>
  <Parameters>
    <P ID=""ECMSN"" T=""STRING"" V=""SN-0005"" />
    <P ID=""ProductId"" T=""STRING"" V=""GTIS5"" />
    <P ID=""3782"" T=""STRING"" V=""SN-0005"" />
    <P ID=""1574"" T=""STRING"" V=""P-42"" />
    <P ID=""COOLANT_TEMP"" T=""UINT8"" V=""90"" />
    <P ID=""AUDIT"" T=""STRING"" V="""" />
  </Parameters>
  <DTCs>
    <DTC CODE=""6699"" STATUS=""9"" SPN=""110"" FMI=""0"" />
    <DTC CODE=""7000"" STATUS=""1"" SPN=""111"" FMI=""2"" />
  </DTCs>
</Image>";

        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gtis5" + Guid.NewGuid().ToString("N"))).FullName;
        public readonly IMetadataService Metadata;
        public readonly GTIS5SimCommService Comm;
        public readonly GTIS5SystemService System;

        public SimGtis5(params Action<SQLiteConnection>[] metadataSql)
        {
            string simDir = Directory.CreateDirectory(Path.Combine(Dir, "sim")).FullName;
            File.WriteAllText(Path.Combine(simDir, "Template_SimFile_GTIS5_J2534.xml"), SimFile);
            Metadata = new MetadataService(Dir, "GTIS5", "GTIS5");
            Metadata.SystemMetadata.GetAllParameterIds();
            using (var connection = new SQLiteConnection("Data Source=" + Path.Combine(Dir, "GTIS5" + MetadataConstants.SystemMetaDataFile)))
            {
                connection.Open();
                foreach (var sql in metadataSql)
                    sql(connection);
            }
            Comm = new GTIS5SimCommService(simDir, new List<ICommsConfiguration>());
            Comm.SetMetadataService(Metadata);
            if (!Comm.OpenConnection(new Controller { SystemType = "GTIS5", SystemId = "GTIS5_LORNETIA", CommType = CommType.J2534 }).Result.IsSuccess)
                throw new InvalidOperationException("sim system did not connect");
            System = new GTIS5SystemService(Comm, Dir, Dir, UnitGroup.UnitGroupMetric);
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

        public static Action<SQLiteConnection> Parameter(string id, string type) =>
            Sql("INSERT OR REPLACE INTO Parameters VALUES (@p0, @p1, 0, 0, NULL)", id, $"{{\"Id\":\"{id}\",\"NameMnemonic\":\"{id}\",\"DataType\":\"{type}\"}}");

        public void Dispose() => Directory.Delete(Dir, true);
    }
}
