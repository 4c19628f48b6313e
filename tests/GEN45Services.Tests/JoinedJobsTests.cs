using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.Connection;
using BaseServices.Services.DialogService;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using Diagnostics.Communications;
using GEN45Services.Services;
using GEN45Services.Services.Comms;
using GEN45Services.Services.ECUFlashing.ECUFlashServices;
using Xunit;

namespace GEN45Services.Tests
{
    /// <summary>A reflash of a GEN4.5 controller on the adapter stand-in, through the flash service of its part.</summary>
    [Collection("adapter")]
    public class JoinedJobsTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "gen45j" + Guid.NewGuid().ToString("N"))).FullName;
        // The product as the connection service lists it from the shipped application metadata, with the identification the finish step reads.
        private readonly Controller controller;

        public JoinedJobsTests() => controller = new ConnectionService(VCIDriverType.RP1210C, new ConnectionServiceResources
        {
            ApplicationMetadataService = new MetadataServices.Metadata.ApplicationMetadataService(dir), TranslationMetadataService = new MetadataServices.Metadata.TranslationMetadataService(dir)
        }).GetAllSupportedSystems(CommType.CAN).Single(s => s.Id == "GEN45").Controller;

        public void Dispose() => RP1210ExplorerWrapper.Instance.Ecu = null;

        private sealed class Vehicle : IVehicleSystem
        {
            public Vehicle(Controller controller, ISystemService system) { Controller = controller; SystemService = system; }
            public string Id => "GEN45"; public string Title => Id; public string Description => ""; public string ProductType => "";
            public Controller Controller { get; }
            public ISystemService SystemService { get; }
            public bool IsSystemPrimary => true; public int ConnectionPriority => 0; public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>(); public List<IVehicleSystem> Parents => Children; public List<IVehicleSystem> SubSystems => Children;
            public bool IsHidden => false; public bool IsSystemRecoverySupported => false; public string SystemRecoverableOn => ""; public object Clone() => this;
        }

        [Fact]
        public void ReflashOfAReadableFileKeyCyclesReconnectsAndSucceeds()
        {
            RP1210ExplorerWrapper.Instance.Ecu = (id, r) => r[0] == 0x3E ? new byte[] { 0x7E, r[1] } : r[0] == 0x10 ? new byte[] { 0x50, r[1], 0, 0x32, 0x01, 0xF4 } : r[0] == 0x22 ? new byte[] { 0x62, r[1], r[2], 7 } : new byte[] { 0x7F, r[0], 0x11 };
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            var comm = new GEN45CommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            Assert.True(comm.OpenConnection(controller, false).Result.IsSuccess);
            var system = new GEN45SystemService(comm, dir, dir, UnitGroup.UnitGroupMetric);
            Assert.True(system.OpenService(controller, new Dictionary<string, ICommService>()).IsSuccess);
            KeyCycleService.Instance.Initialize(new CommsGatewayRegistry());   // as the connection service does at start
            File.WriteAllText(Path.Combine(dir, "app.hex"), ":020000040000FA\n:080000000102030405060708D4\n:00000001FF\n");
            var flash = new GEN45ECUFlashService(new ECUFlashServiceContext(new Vehicle(controller, system), comm, dir, null), UnitGroup.UnitGroupMetric);
            Assert.True(flash.PrepareForFlashing(new ECUFlashConnectionConfig()).Result.Success);
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("ok\nok\nok\nok\n"));   // the technician confirms the key cycle
            try
            {
                var result = (ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "app.hex")).Result;
                Assert.Equal(FlashServiceErrorCodes.FlashSuccess, result.Status);
                Assert.Equal("GEN45", result.ConnectionResult.Item2);   // the flashed controller is recognised again
            }
            finally { Console.SetIn(oldIn); }
        }
    }
}
