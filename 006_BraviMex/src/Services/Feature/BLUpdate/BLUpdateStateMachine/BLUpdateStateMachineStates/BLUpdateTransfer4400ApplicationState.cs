/*
 * Runs the state machine step that sends an XMC4400 image. When the inherited ExecuteAction has
 * completed, a worker thread resolves the file. That file is either the configured XMC4400BLFile,
 * when UseExternalAppSource is set, or a bundled .hex file under the BLUpdate folder in roaming
 * application data. The path goes to the inherited TransferFile with the XMC4400 region and a
 * fixed constant. A true result leads to OnSuccessfulStateCompletion, and a false one leads to
 * OnErrorTransitToCompleteState with BUILDING_STATES_FAILED.
 */
using BaseServices;
using BaseServices.Services;
using DiagnosticFrameworkStateMachine;
using BraviMex.Models;
using BraviMex.Services.Feature.BLUpdate;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    internal class BLUpdateTransfer4400ApplicationState : BLUpdateBaseState
    {
        private readonly BLFileTransferHelper _fileTransferHelper;

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BLUpdateTransfer4400ApplicationState(
            IDataService dataService,
            IMetadataService metadataService,
            BP74EBLUpdateConfig configuration,
            BLFileTransferHelper fileTransferHelper,
            BP74EBLUpdateFeature feature,
            List<IState> possibleNextStates = null) :
            base(dataService, metadataService, configuration, feature, possibleNextStates)
        {
            _fileTransferHelper = fileTransferHelper;
        }

        /// <see cref="BLUpdateBaseState.ExecuteAction(IActionData)"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var appFile = string.Empty;
            var settingsGroup = await Task.Factory.StartNew<IActionData>(() =>
            {
                // The base action is waited on with Result inside the task, so it has fully run
                // before the file path is resolved.
                return base.ExecuteAction(inputActionData).Result;
            });
            appFile = "";
            var getAppStatus = BP74BLUpdateErrorCodes.UNKNOWN;
            var transferStatus = await Task.Factory.StartNew<BP74BLUpdateErrorCodes>(() =>
            {
                // An external source needs a non-null configuration with UseExternalAppSource
                // true, and then XMC4400BLFile is used as given.
                if(_configuration != null && _configuration.UseExternalAppSource)
                {
                    appFile = _configuration.XMC4400BLFile;
                }
                else
                {
                    var local = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var appPath = Path.Combine(local, "BLUpdate");
                    // The local default resolves to the same 8600000_4901 file name whether or not
                    // Target contains "INT".
                    if (_configuration.Target.Contains("INT"))
                    {
                        appFile = Path.Combine(appPath, "Test_P815_1404_V1404_100K", "8600000_4901_0000.hex");
                    }
                    else
                    {
                        appFile = Path.Combine(appPath, "Test_P815_1404_V1404_100K", "8600000_4901_0000.hex");
                    }
                }

                // This is the only transfer state of the three that uses the XMC4400 region, and
                // its constant differs from both XMC1404 states.
                if (TransferFile(appFile, RamBSLRegion.XMC4400, 0x8010000))
                {
                    return BP74BLUpdateErrorCodes.NOERROR;
                }

                return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
            });

            if (transferStatus == BP74BLUpdateErrorCodes.NOERROR)
            {
                OnSuccessfulStateCompletion();
            }
            else
            {
                OnErrorTransitToCompleteState(transferStatus);
            }

            // The inherited _outputActionData is returned after the success or error transition
            // has been triggered.
            return _outputActionData;
        }
    }
}
