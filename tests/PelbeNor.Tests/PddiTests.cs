using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.DataServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using Common;
using Diagnostics.Communications;
using EltaNia.Services;
using EltaNia.Services.ECUFlashServices.FlashFileReaders;
using PelbeNor.Services;
using PelbeNor.Services.Comms;
using PelbeNor.Services.ECUFlashing.ECUFlashServices;
using Xunit;

namespace PelbeNor.Tests
{
    /// <summary>A PDDI traction inverter ("ADUCMTG") on the adapter stand-in: APPID in DID F1A0, the application version in DID F1A1 (least significant byte first; below 1000 in its bootloader).</summary>
    public class PddiTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pddi" + Guid.NewGuid().ToString("N"))).FullName;
        private readonly List<byte[]> requests = new List<byte[]>();
        private readonly Dictionary<int, byte[]> dids = new Dictionary<int, byte[]> { { 0xF1A0, Encoding.ASCII.GetBytes("PDDI7") }, { 0xF1A1, new byte[] { 0x88, 0x13 } } };
        private ZENVAZACommService comm;
        private readonly Controller controller = new Controller { RequestCANID = 0x7E0, ResponseCANID = 0x7E8, BaudRate = RP1210Channel.Baud_500K, SelectedProtocol = "CAN", PingRequest = "3E00", PingResponse = "{0}7E", SystemCategory = "ZENVAZA", SystemId = "ZENVAZA", SystemType = "ZENVAZA" };

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Ecu = null;
        }

        private byte[] Answer(uint id, byte[] r)
        {
            requests.Add(r);
            if (r[0] == 0x10 && r[1] == 0x02) dids[0xF1A1] = new byte[] { 0x64, 0x00 };
            if (r[0] == 0x34) return new byte[] { 0x74, 0x20, 0x00, 0x06 };
            if (r[0] != 0x22) return new[] { (byte)(r[0] + 0x40), r.Length > 1 ? r[1] : (byte)0 };
            var answer = new List<byte> { 0x62 };
            for (int i = 1; i + 1 < r.Length; i += 2)
            {
                if (!dids.TryGetValue(r[i] << 8 | r[i + 1], out byte[] value)) return new byte[] { 0x7F, 0x22, 0x31 };
                answer.Add(r[i]); answer.Add(r[i + 1]); answer.AddRange(value);
            }
            return answer.ToArray();
        }

        /// <summary>As the program joins the family: CommFactory's comm service on the adapter, SystemFactory's system service.</summary>
        private ZENVAZASystemService Open()
        {
            RP1210ExplorerWrapper.Instance.Ecu = Answer;
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new ZENVAZACommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            var system = new ZENVAZASystemService(comm, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            return system;
        }

        [Fact]
        public void CalibrationParametersAndCompatibilityAreReadFromTheInverter()
        {
            Open();
            var data = new ZENVAZADataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            var parameters = data.ReadECUCalibrationParameters(ReadWriteFlags.None).Result;
            Assert.Equal("Application", parameters["ECUState"]);
            Assert.Equal("PDDI7", parameters["APPID"]);
            Assert.Equal(0, data.CheckCalibrationCompatibility(new Dictionary<string, string> { { "APPID", "pddi7" } }).ErrorCode);
            Assert.Equal(0x02011103, data.CheckCalibrationCompatibility(new Dictionary<string, string> { { "APPID", "PDDI8" } }).ErrorCode);
            Assert.Equal(0x0201110B, data.CheckCalibrationCompatibility(new Dictionary<string, string>()).ErrorCode);
            dids.Remove(0xF1A0);
            Assert.Equal(0x02011109, data.CheckCalibrationCompatibility(new Dictionary<string, string> { { "APPID", "PDDI7" } }).ErrorCode);
        }

        [Fact]
        public void FlashOfAMissingFileFailsParsingAndTheInverterEntersTheBootloader()
        {
            Open();
            var flash = new PDDIECUFlashService(new ECUFlashServiceContext(new Vehicle(controller), comm, dir, null), UnitGroup.UnitGroupMetric);
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig()).Result.Success);
            var result = (ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "missing.hex")).Result;
            Assert.Equal(FlashServiceErrorCodes.ERROR_PARSING_FLASH_FILE, result.Status);
            var data = new ZENVAZADataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric);
            Assert.False(data.IsControllerInBootState());
            Assert.True(data.GoToBootloaderState(3));
            Assert.Contains(requests, r => r[0] == 0x10 && r[1] == 0x02);
        }

        [Fact]
        public void HexSegmentIsDownloadedInChunksOfTheInvertersBlockLength()
        {
            Open();
            var hex = Path.Combine(dir, "app.hex");
            File.WriteAllLines(hex, new[] { "SEGMENTS=1", "4E12020100000000000080000000000000000014", ":0480000001020304FF", ":0480100005060708FF", ":00000001FF" });
            var reader = new ZenvivanFlashFileReaderProvider().GetZENVAZAFlashFileReader();
            Assert.True(reader.LoadFile(hex, true));
            ITransferSegmentsResultDataOM last = null;
            Assert.True(new ZENVAZADataService(comm, comm.MetadataService, UnitGroup.UnitGroupMetric).TransferSegments(reader, 500, e => last = e).Result);
            Assert.True(last.Status);
            Assert.Equal(new[] { "3400440000800000000014", "360101020304", "360205060708", "37" }, requests.Where(r => r[0] >= 0x34 && r[0] <= 0x37).Select(r => BitConverter.ToString(r).Replace("-", "")));
        }

        private sealed class Vehicle : IVehicleSystem
        {
            public Vehicle(Controller controller) { Controller = controller; }
            public string Id => "ADUCMTG";
            public string Title => Id;
            public string Description => Id;
            public string ProductType => Id;
            public Controller Controller { get; }
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => this;
        }
    }
}
