/*
 * Runs the state machine step that sends an XMC1404 bootloader image. After the inherited
 * ExecuteAction has finished, a worker thread picks the image: either a path taken straight from
 * the configuration or a bundled .hex file under the roaming application data BLUpdate folder. It
 * hands that path to the inherited TransferFile with the XMC1404 region and a fixed constant. The
 * outcome then goes to OnSuccessfulStateCompletion on success, or to OnErrorTransitToCompleteState
 * with BUILDING_STATES_FAILED on failure.
 */
using BaseServices;
using BaseServices.Services;
using CommServices.Services.RawCAN;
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
    internal class BLUpdateTransfer1404BootloaderState : BLUpdateBaseState
    {
        private readonly BLFileTransferHelper _fileTransferHelper;

        [SuppressMessage("Style", "IDE0060:Remove unused parameter", Justification = "<Pending>")]
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BLUpdateTransfer1404BootloaderState(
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
            // Blocking on the base action inside the started task makes it complete before the
            // image is chosen, so the two steps never overlap.
            var settingsGroup = await Task.Factory.StartNew<IActionData>(() =>
            {
                return base.ExecuteAction(inputActionData).Result;
            });
            appFile = "";
            var getAppStatus = BP74BLUpdateErrorCodes.UNKNOWN;
            var transferStatus = await Task.Factory.StartNew<BP74BLUpdateErrorCodes>(() =>
            {
                // When UseExternalAppSource is true, the configured XMC1404BLFile path is used
                // exactly as given and the application data folder is not consulted.
                if (_configuration != null && _configuration.UseExternalAppSource)
                {
                    appFile = _configuration.XMC1404BLFile;
                }
                else
                {
                    var local = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                    var appPath = Path.Combine(local, "BLUpdate");
                    // Otherwise a Target containing "INT" selects the 4901 file and any other
                    // Target selects the 2705 file, both in the shared test subfolder.
                    if (_configuration.Target.Contains("INT"))
                    {
                        appFile = Path.Combine(appPath, "Test_P815_1404_V1404_100K", "800000_4901_0000.hex");
                    }
                    else
                    {
                        appFile = Path.Combine(appPath, "Test_P815_1404_V1404_100K", "800000_2705_0000.hex");
                    }
                }
                
                // This uses the same region as the 1404 application state but a different
                // constant. A false result becomes BUILDING_STATES_FAILED.
                if (TransferFile(appFile, RamBSLRegion.XMC1404, 0x10005000))
                {
                    return BP74BLUpdateErrorCodes.NOERROR;
                }

                return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
            });

            // Only NOERROR counts as success. Every other code is passed unchanged to
            // OnErrorTransitToCompleteState.
            if (transferStatus == BP74BLUpdateErrorCodes.NOERROR)
            {
                OnSuccessfulStateCompletion();
            }
            else
            {
                OnErrorTransitToCompleteState(transferStatus);
            }

            return _outputActionData;
        }
    }
}
