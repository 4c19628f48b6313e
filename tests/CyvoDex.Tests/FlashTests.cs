using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Models;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using CyvoDex.Services;
using CyvoDex.Services.Comms;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices;
using Diagnostics.Communications;
using MetadataServices.Services;
using SelviTia.Interfaces;
using Xunit;

namespace CyvoDex.Tests
{
    /// <summary>The MSCM reflash over raw CAN on the adapter stand-in: the controller acknowledges every frame of the package.</summary>
    [Collection("Adapter")] // the adapter stand-in is one for the process
    public class FlashTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mscmflash" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<ReflashState> states = new List<ReflashState>();
        private MSCMRawCANCommService comm;

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Bus = null;
        }

        private RaptorReflashService Open()
        {
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            RP1210ExplorerWrapper.Instance.Bus = frame => new[] { new CANMessageWrapper { Id = 0x18DAF100, Data = new byte[] { 0x06 } } };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new MSCMRawCANCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", SystemCategory = "MSCM", SystemId = "MSCM", SystemType = "CYLADOR Raw CAN" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var raptor = new RaptorReflashService(controller, new MSCMDataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric), comm, dir);
            raptor.ProgressChanged += (s, e) => { lock (states) states.Add(e.State); };
            Assert.True(raptor.Start().Result);
            return raptor;
        }

        [Fact]
        public void PackageIsSentThroughTheReflashStatesTheScreenShowsInTurn()
        {
            var raptor = Open();
            File.WriteAllBytes(Path.Combine(dir, "MSCM.rpg"), Enumerable.Range(0, 20).Select(i => (byte)i).ToArray());
            Assert.True(raptor.Reflash(Path.Combine(dir, "MSCM.rpg")).Result);
            Assert.Equal(new[] { ReflashState.Connecting, ReflashState.PreparingToReflash, ReflashState.Reflashing, ReflashState.EraseMemory, ReflashState.Boot, ReflashState.Started, ReflashState.Resetting, ReflashState.VerifyingECU, ReflashState.FINISHED },
                states.Distinct().ToArray());
        }

        [Fact]
        public void MissingPackageFailsAndIsReportedCorrupt()
        {
            var raptor = Open();
            Assert.False(raptor.Reflash(Path.Combine(dir, "missing.rpg")).Result);
            Assert.True(raptor.IsFlashPackageCorrupt);
            Assert.Equal(ReflashState.Failed, states.Last());
        }
    }
}
