using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common;
using Diagnostics.Communications;
using PelbeNor.Services.Comms;
using PelbeNor.Services.ECUFlashing.ECUFlashServices;
using Xunit;

// PddiTests and these tests share the adapter stand-in and the VCI registry: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelbeNor.Tests
{
    public class FlashTransferTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pdditransfer" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> requests = new List<byte[]>();
        private ZENVAZACommService comm;
        private bool refuseSecondChunk = true;

        public void Dispose() { comm?.CloseConnection(); RP1210ExplorerWrapper.Instance.Ecu = null; }

        /// <summary>The inverter answers every service, takes 4 data bytes a transfer, and refuses the second transfer of the segment.</summary>
        private byte[] Answer(uint id, byte[] r)
        {
            requests.Add(r);
            if (r[0] == 0x34) return new byte[] { 0x74, 0x20, 0x00, 0x06 };
            if (r[0] == 0x36 && r[1] == 2 && refuseSecondChunk) return new byte[] { 0x7F, 0x36, 0x72 };
            if (r[0] == 0x22) return new byte[] { 0x62, r[1], r[2], 0x64, 0x00 };
            return new byte[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0, 0, 0 };
        }

        /// <summary>A transfer that the inverter refuses after the segment's first chunk fails the flash at its install step.</summary>
        [Fact]
        public void RefusedLaterChunkFailsTheFlashAsATransferError()
        {
            var result = Flash();
            Assert.Contains(requests, r => r[0] == 0x36 && r[1] == 2);
            Assert.Equal(FlashServiceErrorCodes.TRANSFER_DATA_FAILED, result.Status);
        }

        [Fact]
        public void FlashWhoseChunksAreAllTakenPassesTheInstallStep()
        {
            refuseSecondChunk = false;
            Assert.NotEqual(FlashServiceErrorCodes.TRANSFER_DATA_FAILED, Flash().Status);
            Assert.Contains(requests, r => r[0] == 0x37);
        }

        private ECUFlashStateActionData Flash()
        {
            RP1210ExplorerWrapper.Instance.Ecu = Answer;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "ZENVAZA", SystemId = "ZENVAZA", SystemType = "ZENVAZA" };
            comm = new ZENVAZACommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var hex = Path.Combine(dir, "app.hex");
            File.WriteAllLines(hex, new[] { "SEGMENTS=1", "4E12020100000000000080000000000000000014", ":0480000001020304FF", ":0480100005060708FF", ":00000001FF" });
            var flash = new PDDIECUFlashService(new ECUFlashServiceContext(new PddiVehicle(controller), comm, dir, null), UnitGroup.UnitGroupMetric);
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig()).Result.Success);
            return (ECUFlashStateActionData)flash.Reflash(hex).Result;
        }

        private sealed class PddiVehicle : BaseServices.Services.Connection.IVehicleSystem
        {
            public PddiVehicle(Controller controller) { Controller = controller; }
            public string Id => "ADUCMTG";
            public string Title => Id;
            public string Description => Id;
            public string ProductType => Id;
            public Controller Controller { get; }
            public BaseServices.Services.ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<BaseServices.Services.Connection.IVehicleSystem> Children { get; } = new List<BaseServices.Services.Connection.IVehicleSystem>();
            public List<BaseServices.Services.Connection.IVehicleSystem> Parents { get; } = new List<BaseServices.Services.Connection.IVehicleSystem>();
            public List<BaseServices.Services.Connection.IVehicleSystem> SubSystems { get; } = new List<BaseServices.Services.Connection.IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => this;
        }
    }
}
