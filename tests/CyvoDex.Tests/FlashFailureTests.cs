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
using CommServices.Services.VCIs;
using CyvoDex.Services.Comms;
using CyvoDex.Services.ECUFlashing.ECUFlashServices;
using Diagnostics.Communications;
using MetadataServices.Services;
using SelviTia.Interfaces;
using Xunit;

namespace CyvoDex.Tests
{
    /// <summary>
    /// A failing MSCM reflash through MSCMECUFlashService and its state machine, as the reflash screen runs it: the step that
    /// failed and the finish step report Failed, and Reflash returns the failed step's code.
    /// </summary>
    [Collection("Adapter")] // the adapter stand-in is one for the process
    public class FlashFailureTests : IDisposable
    {
        private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mscmfail" + Guid.NewGuid().ToString("N"))).FullName;
        private ICommService comm;

        public void Dispose()
        {
            comm?.CloseConnection();
            RP1210ExplorerWrapper.Instance.Bus = null;
        }

        private sealed class Vehicle : IVehicleSystem
        {
            public Vehicle(Controller controller) { Controller = controller; }
            public string Id => "MSCM"; public string Title => Id; public string Description => Id; public string ProductType => Id;
            public Controller Controller { get; }
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true; public int ConnectionPriority => 0; public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>(); public List<IVehicleSystem> Parents => Children; public List<IVehicleSystem> SubSystems => Children;
            public bool IsHidden => false; public bool IsSystemRecoverySupported => false; public string SystemRecoverableOn => ""; public object Clone() => this;
        }

        /// <summary>Runs the reflash of a package of the given length; returns Reflash's status and the numbers of the steps reported Failed with that status.</summary>
        private (FlashServiceErrorCodes Status, List<int> FailedSteps) Reflash(Controller controller, int packageLength)
        {
            var flash = new MSCMECUFlashService(new ECUFlashServiceContext(new Vehicle(controller), comm, dir, null), UnitGroup.UnitGroupMetric);
            var failed = new List<string>();
            flash.ProgressChanged += (s, e) => { if (e.StepStatus == FlashingStateStatus.Failed) lock (failed) failed.Add(e.StateDescription + ":" + e.Data?.Error); };
            var steps = flash.PrepareForFlashing(new ECUFlashConnectionConfig()).FlashingSteps;
            File.WriteAllBytes(Path.Combine(dir, "MSCM.rpg"), new byte[packageLength]);
            var status = ((ECUFlashStateActionData)flash.Reflash(Path.Combine(dir, "MSCM.rpg")).Result).Status;
            lock (failed)
                return (status, failed.Select(f => steps.FindIndex(step => f == step.Description + ":" + status)).ToList());
        }

        /// <summary>The MSCM on raw CAN on the adapter stand-in; a controller that answers acknowledges each frame of the package.</summary>
        private Controller Open(bool controllerAnswers)
        {
            new MetadataService(dir, "MSCM", "MSCM").SystemMetadata.GetAllParameterIds();
            RP1210ExplorerWrapper.Instance.Bus = frame => controllerAnswers ? new[] { new CANMessageWrapper { Id = 0x18DAF100, Data = new byte[] { 0x06 } } } : new CANMessageWrapper[0];
            VCIServiceRegistry.Instance.Initialize(AppDomain.CurrentDomain.BaseDirectory);
            Assert.True(VCIServiceRegistry.Instance.LoadVCIs(VCIDriverType.RP1210C));
            VCIServiceRegistry.Instance.SetActiveVCI(VCIServiceRegistry.Instance.GetVehicleCommunicationInterfaces().Single());
            comm = new MSCMRawCANCommService(dir, new List<ICommsConfiguration> { new CommsConfiguration(CommsConfigurationType.Standard, new Dictionary<string, object> { { "LanguageCode", LanguageCode.US_English } }) });
            var controller = new Controller { BaudRate = RP1210Channel.Baud_250K, SelectedProtocol = "CAN", SystemCategory = "MSCM", SystemId = "MSCM", SystemType = "CYLADOR Raw CAN" };
            Assert.True(comm.OpenConnection(controller).Result.IsSuccess);
            return controller;
        }

        /// <summary>An empty package fails the first step (the library refuses it); a controller that answers no frame fails the soft-boot step.</summary>
        [Theory]
        [InlineData(0, true, 0, FlashServiceErrorCodes.ERR_READ_BLOCK_FAILED)]
        [InlineData(20, false, 2, FlashServiceErrorCodes.FlashingWorkflowFailed_E_RDR)]
        public void AFailedStepEndsInTheFinishStepWithItsCode(int packageLength, bool controllerAnswers, int failedStep, FlashServiceErrorCodes code)
        {
            var result = Reflash(Open(controllerAnswers), packageLength);
            Assert.Equal(code, result.Status);
            Assert.Equal(new[] { failedStep, 4 }, result.FailedSteps);   // the failed step, then the finish step
        }

        /// <summary>After a good reflash the finish step's key cycle cannot resume the link (the adapter is lost): the finish step fails with the stop's code.</summary>
        [Fact]
        public void AKeyCycleThatCannotResumeTheLinkFailsTheFinishStep()
        {
            var controller = Open(true);
            KeyCycleService.Instance.Initialize(new CommsGatewayRegistry());   // as the connection service does at start
            comm.CommServiceConnectionStatusChanged += (s, status) => { if (status == ECUConnectionStatus.BroadcastMode) RP1210ExplorerWrapper.Instance.Teardown(); };
            TextReader oldIn = Console.In;
            Console.SetIn(new StringReader("ok\nok\nok\n"));   // the technician confirms the key cycle
            try
            {
                var result = Reflash(controller, 20);
                Assert.Equal(FlashServiceErrorCodes.TimeParametersNotSet, result.Status);
                Assert.Equal(new[] { 4 }, result.FailedSteps);
            }
            finally
            {
                Console.SetIn(oldIn);
                RP1210ExplorerWrapper.Instance.Initialize(null);   // the adapter back for the next test
            }
        }

        /// <summary>In demo mode the MSCM's link is the simulator's, not raw CAN: the reflash library cannot start and the first step fails.</summary>
        [Fact]
        public void AReflashOnTheSimulatorFailsItsFirstStep()
        {
            using (var mscm = new MscmSystem())
            {
                comm = mscm.System.CommService;
                var result = Reflash(comm.Controller, 20);
                Assert.Equal(FlashServiceErrorCodes.FLASH_OPERATION_FAILED, result.Status);
                Assert.Equal(new[] { 0, 4 }, result.FailedSteps);
            }
        }
    }
}
