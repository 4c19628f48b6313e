using System;
using System.Collections.Generic;
using System.IO;
using BaseServices.Models;
using CommServices.Services;
using CommServices.Services.Comms;
using GTIS5Services.Services.Comms;
using GTIS5Services.Services.Features;
using MetadataServices.Metadata;

namespace GTIS5Services.Tests
{
    /// <summary>
    /// A GTIS 5.0 system in demo mode as VelriVex's factories join it: the shipped packed sim file in the working folder
    /// (where an installer places it), the demo-mode UDSSimCommService over it with the system metadata it creates from the shipped
    /// scripts, and GTIS5SystemService over them.
    /// </summary>
    public sealed class SimGtis5 : IDisposable
    {
        public readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gtis5" + Guid.NewGuid().ToString("N"))).FullName;
        // As the connection service lists the product GTIS5_LORNETIA in demo mode.
        public readonly Controller Controller = new Controller { SystemType = "GTIS5", SystemId = "GTIS5_LORNETIA", SystemCategory = "GTIS5", CommType = CommType.Simulator };
        public readonly IMetadataService Metadata;
        public readonly SimServices.Services.Comms.UDSSimCommService Comm;
        public readonly GTIS5SystemService System;

        public SimGtis5()
        {
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SimFiles", "Template_SimFile_GTIS5_Simulator.xml"), Path.Combine(Dir, "Template_SimFile_GTIS5_Simulator.xml"));
            Comm = new SimServices.Services.Comms.UDSSimCommService(Dir, new List<ICommsConfiguration>());
            if (!Comm.OpenConnection(Controller).Result.IsSuccess)
                throw new InvalidOperationException("sim system did not connect");
            Metadata = Comm.MetadataService;
            System = new GTIS5SystemService(Comm, Dir, Dir, UnitGroup.UnitGroupMetric);
        }

        public void Dispose() => Directory.Delete(Dir, true);
    }
}
