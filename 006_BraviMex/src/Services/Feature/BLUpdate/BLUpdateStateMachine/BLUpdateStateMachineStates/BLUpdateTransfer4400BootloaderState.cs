using BaseServices.Services;
using DiagnosticFrameworkStateMachine;
using BraviMex.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    /// <summary>
    /// State that picks the XMC4400 bootloader image for the configured target and writes it to
    /// that controller's flash.
    /// </summary>
    internal class BLUpdateTransfer4400BootloaderState : BLUpdateBaseState
    {
        private readonly BLFileTransferHelper _fileTransferHelper;

        /// <summary>
        /// Constructor of the BLUpdateTransfer4400BootloaderState that is a child class of the BLUpdateBaseState class.
        /// The state runs the file transfer process.
        /// </summary>
        /// <param name="dataService">Interface for sending and receiving RDU compatible messages.</param>
        /// <param name="metadataService">Interface that holds the necessary Metadata information for the feature.</param>
        /// <param name="configuration">A object representing the user given inputs through a configuration file or manually.</param>
        /// <param name="feature">Holds all the necessary reference data entries specific to the MISATIX BL Update for the BP.74.E feature test.</param>
        /// <param name="possibleNextStates">A list of all the next possible states to transit to.</param>
        /// <param name="fileTransferHelper">Helper for transferring files.</param>

        public BLUpdateTransfer4400BootloaderState(IDataService dataService, IMetadataService metadataService,
                            BP74EBLUpdateConfig configuration, BLFileTransferHelper fileTransferHelper,
                            BP74EBLUpdateFeature feature, List<IState> possibleNextStates = null)
            : base(dataService, metadataService, configuration, feature, possibleNextStates)
        {
            // The helper is injected and stored, but this state sends the transfer through the
            // base TransferFile call.
            _fileTransferHelper = fileTransferHelper;
        }

        /// <summary>
        /// UpdateFeature method to transition to next state. 
        /// State is responsible for file transfer. 
        /// </summary>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            string filename = "";
            BP74BLUpdateErrorCodes result = BP74BLUpdateErrorCodes.UNKNOWN;

            // The file choice and the transfer run together on a pool thread, so a slow transfer
            // does not block the caller.
            result = await Task.Factory.StartNew(() =>
            {
                //hardcoded to appdata, because there will be limitations to using the file system. 
                string directoryText = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), BP74EFileLocations.MISATIX_DIR);

                // The target matches by substring, not by equality. Any target string containing
                // the SYLEZA marker gets that image, and every other target falls back to the
                // TELEVUE image.
                if (_configuration.Target.Contains(BP74EFileLocations.BP74E_SYLEZA))
                {
                    filename = Path.Combine(directoryText, BP74EFileLocations.BL_UPDATE_DIR, BP74EFileLocations.SYLEZA_4400_FW_FILE_NAME);
                }
                else
                {
                    filename = Path.Combine(directoryText, BP74EFileLocations.BL_UPDATE_DIR, BP74EFileLocations.TELEVUE_4400_FW_FILE_NAME);
                }

                //Call The process to do the file transfer.
                if (TransferFile(filename, RamBSLRegion.XMC4400, (0x08000000)))
                {
                    return BP74BLUpdateErrorCodes.NOERROR;
                }

                // A failed transfer is reported as BUILDING_STATES_FAILED, which routes the update
                // to its completion with that code.
                return BP74BLUpdateErrorCodes.BUILDING_STATES_FAILED;
            });


            // Moving to the next state requires a confirmed transfer. Any other result ends the
            // update with that code.
            if (result == BP74BLUpdateErrorCodes.NOERROR)
            {
                OnSuccessfulStateCompletion();
            }
            else
            {
                OnErrorTransitToCompleteState(result);
            }

            return this._outputActionData;
        }
    }
}
