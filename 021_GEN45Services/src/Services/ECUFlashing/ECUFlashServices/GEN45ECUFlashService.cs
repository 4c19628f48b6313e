using System.Threading.Tasks;
using BaseServices.Models;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashServices.FlashFileReaders;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using DiagnosticFrameworkStateMachine;
using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
using EltaNia.Services.ECUFlashing.ECUFlashServices;
using GEN45Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates;
using MetadataServices.Metadata;

namespace GEN45Services.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Flash service of a GEN4.5 controller: it loads the Intel-hex flash file and runs the one flash
    /// state of this part, the finish state (key cycle, reconnect, identification of the flashed
    /// system).
    /// </summary>
    public class GEN45ECUFlashService : AcceleraECUFlashService
    {
        public GEN45ECUFlashService(IECUFlashServiceContext ecuFlashServiceContext, UnitGroup unitGroup) : base(ecuFlashServiceContext)
        {
            _dataService = new GEN45DataService(_commService, _commService.MetadataService, unitGroup, new GEN45SystemMetadataService(_workingDirPath, _commService.MetadataService));
        }

        public override IFlashingPreparationResult PrepareForFlashing(ECUFlashConnectionConfig ecuFlashConnectionConfig)
        {
            _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
            if (!BuildFlashingStates())
                return new FlashingPreparationResult(new ECUFlashServiceResult(false, FlashServiceErrorCodes.FAILED_CREATING_STATE_MACHINE, _commService.MetadataService.TranslationMetadata), null);
            _ecuFlashFiniteStateMachine = new ECUFlashFiniteStateMachine(_ecuFlashStates[0]);
            return new FlashingPreparationResult(new ECUFlashServiceResult(true), GetFlashingSteps());
        }

        public override async Task<IActionData> Reflash(string flashFilePath = "")
        {
            IActionData result = LoadFlashFile(flashFilePath)
                ? await Task.Factory.StartNew(() => ((DiagnosticFrameworkAutoTransitionFSM)_ecuFlashFiniteStateMachine).Run().Result)
                : new ECUFlashStateActionData { Status = FlashServiceErrorCodes.FAILED_READING_FLASH_FILE };
            FireReflashCompletedEvent();
            return result;
        }

        protected override bool LoadFlashFile(string flashFilePath, bool forceStart = false)
        {
            _flashFileReader = new FlashFileReaderProvider().GetIntelHexFileReader();
            return base.LoadFlashFile(flashFilePath, forceStart);
        }

        protected override bool BuildFlashingStates()
        {
            _ecuFlashStates.Clear();
            _ecuFlashStates.Add(new ECUFlashFinishState(_controller, _commService, _dataService, new ApplicationMetadataService(_workingDirPath), ProgressType.StepProgress,
                _commService.MetadataService.TranslationMetadata.Get("FLASH_FINISH_STATE")));
            return true;
        }
    }
}
