using BaseServices.Services;
using DiagnosticFrameworkStateMachine;
using BraviMex.Models;
using MetadataServices.Metadata;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    /// <summary>
    /// State that resets the XMC4400 controller and then hands over to the next state. Its outcome
    /// is carried only by the returned action data.
    /// </summary>
    internal class BLUpdateTransfer4400ResetState : BLUpdateBaseState
    {
        /// <summary>
        /// Constructor of the BLUpdateTransfer4400ResetState that is a child class of the BLUpdateBaseState class.
        /// The state resets the XMC4400 module.
        /// </summary>
        /// <param name="dataService">Interface for sending and receiving RDU compatible messages.</param>
        /// <param name="metadataService">Interface that holds the necessary Metadata information for the feature.</param>
        /// <param name="configuration">A object representing the user given inputs through a configuration file or manually.</param>
        /// <param name="feature">Holds all the necessary reference data entries specific to the MISATIX BL Update for the BP.74.E feature test.</param>
        /// <param name="possibleNextStates">A list of all the next possible states to transit to.</param>

        public BLUpdateTransfer4400ResetState(IDataService dataService, IMetadataService metadataService,
                            BP74EBLUpdateConfig configuration, BP74EBLUpdateFeature feature,
                            List<IState> possibleNextStates = null)
            : base(dataService, metadataService, configuration, feature, possibleNextStates)
        { }

        /// <summary>
        /// UpdateFeature method to transition to next state. 
        /// State is responsible for the module reset. 
        /// </summary>
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The base action runs first and is awaited, so its setup is finished before the reset
            // starts. Calling .Result inside StartNew blocks a pool thread rather than the caller.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            BP74BLUpdateErrorCodes result = BP74BLUpdateErrorCodes.UNKNOWN;

            //Call The process to do the Reset.

            result = await Task.Factory.StartNew(() =>
            {
                // An exception thrown by ResetModule comes out of the await and skips both
                // transitions below.
                ResetModule(RamBSLRegion.XMC4400);
                // NOERROR is returned whenever ResetModule returns, so the error branch can only
                // be reached if this lambda is changed.
                return BP74BLUpdateErrorCodes.NOERROR;
            });

           
            if (result == BP74BLUpdateErrorCodes.NOERROR)
            {
                // The success and error transitions are mutually exclusive. Exactly one of them
                // runs before the output data is returned.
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
