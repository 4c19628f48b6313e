using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.Connection;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using CommServices.Services.Comms;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // The calibration screens one step below their view models (WPF). The calibration service itself
    // (ZenvivanSpeedEcuCalibrationService) cannot be built here: its settings and preference databases
    // are password-protected, so only the flash job runs.
    [Collection("App")]
    public class CalibrationScreenTests
    {
        // ReflashViewModel.PopulateFlashInformationAsync: disconnect, the connected system's flash service,
        // PrepareForFlashing with the tool's identity, Reflash of the hex file; its step list is matched
        // to the progress events by description and indexed by step id.
        [Fact]
        public async Task ReflashWritesTheHexFileThroughTheConnectedSystemsFlashService()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-cal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            connection.SetActiveVCI(connection.GetInstalledVCIs().First());
            var requests = new List<byte[]>();
            Diagnostics.Communications.RP1210ExplorerWrapper.Instance.Ecu = (id, r) =>
            {
                if (r[0] == 0x3E) return new byte[] { 0x7E, r[1] };
                requests.Add(r);
                switch (r[0])
                {
                    case 0x10: return new byte[] { 0x50, r[1], 0x00, 0x32, 0x01, 0xF4 };
                    case 0x27: return new byte[] { 0x67, r[1], 0, 0, 0, 0 };
                    case 0x34: return new byte[] { 0x74, 0x20, 0x00, 0x12 };
                    default: return new byte[] { (byte)(r[0] + 0x40) }.Concat(r.Skip(1).Take(3)).ToArray();
                }
            };
            IVehicleSystem system = connection.GetAllSupportedSystems(CommType.CAN).First(s => s.Controller.SystemType == "CYLADOR");
            Assert.True((await connection.ConnectSystemAsync(system, false)).IsSuccess);
            connection.DisconnectSystem(system);
            string hex = Path.Combine(dir, "cal.hex");
            File.WriteAllText(hex, ":10100000000102030405060708090A0B0C0D0E0F68\n:041010001011121396\n:00000001FF\n");

            IECUFlashService flash = await connection.GetFlashService(system, false);
            AppConfiguration app = ApplicationContext.ServiceLocator.GetInstance<AppConfiguration>("");
            IFlashingPreparationResult prepared = flash.PrepareForFlashing(new ECUFlashConnectionConfig
            {
                ToolAppVersion = app.ToolVersion, ToolID = app.ToolID, ToolInstance = app.ToolInstance,
                CurrentRunLocation = RunLocation.APPLICATION, FilesInFlashPackage = new List<string> { hex },
            });
            Assert.Equal(FlashServiceErrorCodes.FS_OK, prepared.Result.ErrorCode);
            var progress = new List<IFlashingProgressEventArgs>();
            flash.ProgressChanged += (s, e) => progress.Add(e);
            TextReader stdin = Console.In;
            Console.SetIn(new StringReader(string.Concat(Enumerable.Repeat("ok\n", 10)))); // the key-cycle prompts, answered OK
            var result = (ECUFlashStateActionData)await flash.Reflash(hex);
            Console.SetIn(stdin);

            Assert.Equal(FlashServiceErrorCodes.FS_OK, result.Status);
            Assert.Equal(Enumerable.Range(0, 20).Select(i => (byte)i), requests.Where(r => r[0] == 0x36).SelectMany(r => r.Skip(2)));
            Assert.All(progress, e => Assert.Contains(prepared.FlashingSteps, s => s.Description == e.StateDescription));
            Assert.Equal(Enumerable.Range(0, prepared.FlashingSteps.Count), prepared.FlashingSteps.Select(s => s.ID));
            Assert.Equal(FlashingStateStatus.Finished, progress.Last(e => e.StateDescription == prepared.FlashingSteps.Last().Description).StepStatus);
        }
    }
}
