/*
 * Runs one step of the bootloader update state machine that sends an XMC1404 application image. It
 * first runs the inherited ExecuteAction. Then, on a worker thread, it builds the path of a fixed
 * .hex file under the BLUpdate folder in the user's roaming application data, passes it to the
 * inherited TransferFile, and turns the boolean result into an error code. A success code calls
 * OnSuccessfulStateCompletion and any other code calls OnErrorTransitToCompleteState, so a run
 * that returns ends through one of those two calls.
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
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    internal class BLUpdateTransfer1404ApplicationState : BLUpdateBaseState
    {
        private readonly BLFileTransferHelper _fileTransferHelper;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BLUpdateTransfer1404ApplicationState(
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

        /// <see cref="BLUpdateBaseState.RawCANMessageReceived(object, MessageReceivedEventArgs)"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void RawCANMessageReceived(object sender, MessageReceivedEventArgs e)
        {
            // This override only forwards to the base handler and adds no handling of its own for
            // received CAN frames.
            base.RawCANMessageReceived(sender, e);
        }

        /// <see cref="BLUpdateBaseState.ExecuteAction(IActionData)"/>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var appFile = string.Empty;
            // The base action runs on a pool thread and is blocked on with Result. It therefore
            // finishes before any file path is built or any transfer starts.
            var settingsGroup = await Task.Factory.StartNew<IActionData>(() =>
            {
                 return base.ExecuteAction(inputActionData).Result;
            });

            appFile = "";
            var getAppStatus = BP74BLUpdateErrorCodes.UNKNOWN;
            var transferStatus = await Task.Factory.StartNew<BP74BLUpdateErrorCodes>(() => 
            {
                var local = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                var appPath = Path.Combine(local, "BLUpdate");
                // When Target contains "INT" the 2704 file is chosen, and for any other Target the
                // 2702 file. Both files sit in the same subfolder.
                if (_configuration.Target.Contains("INT"))
                {
                    appFile = Path.Combine(appPath, "Test_P815_1404_V1404_100K", "FAFF0000_2704_0000.hex");
                }
                else
                {
                    appFile = Path.Combine(appPath, "Test_P815_1404_V1404_100K", "FAFF0000_2702_0000.hex");
                }

                // TransferFile receives the full path, the XMC1404 region and this fixed constant.
                // A false result is reported as UNKNOWN, unlike the two other transfer states,
                // which report BUILDING_STATES_FAILED.
                if (TransferFile(appFile, RamBSLRegion.XMC1404, 0x10001000))
                {
                    return BP74BLUpdateErrorCodes.NOERROR;
                }

                return BP74BLUpdateErrorCodes.UNKNOWN;
            });

            if (transferStatus == BP74BLUpdateErrorCodes.NOERROR)
            {
                OnSuccessfulStateCompletion();
            }
            else
            {
                OnErrorTransitToCompleteState(transferStatus);
            }

            // The value returned is the inherited _outputActionData, not the base action's result,
            // and it is returned only after the completion or error handler has run.
            return _outputActionData;
        }
    }
}
