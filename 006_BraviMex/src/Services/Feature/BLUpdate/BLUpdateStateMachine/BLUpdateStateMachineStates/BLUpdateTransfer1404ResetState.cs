using BaseServices.Services;
using DiagnosticFrameworkStateMachine;
using BraviMex.Models;
using MetadataServices.Metadata;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    /// <summary>
    /// Same flow as the XMC4400 reset state, but it targets the XMC1404 region. Keep the two states
    /// in step when either one changes.
    /// </summary>
    internal class BLUpdateTransfer1404ResetState : BLUpdateBaseState
    {
        /// <summary>
        /// Constructor of the BLUpdateTransfer1404ResetState that is a child class of the BLUpdateBaseState class.
        /// The state resets the XMC1404 module.
        /// </summary>
        /// <param name="dataService">Interface for sending and receiving RDU compatible messages.</param>
        /// <param name="metadataService">Interface that holds the necessary Metadata information for the feature.</param>
        /// <param name="configuration">A object representing the user given inputs through a configuration file or manually.</param>
        /// <param name="feature">Holds all the necessary reference data entries specific to the MISATIX BL Update for the BP.74.E feature test.</param>
        /// <param name="possibleNextStates">A list of all the next possible states to transit to.</param>

        public BLUpdateTransfer1404ResetState(IDataService dataService, IMetadataService metadataService,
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
            // The base action is awaited before the reset, so the reset always runs after the base
            // setup is done.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            BP74BLUpdateErrorCodes result = BP74BLUpdateErrorCodes.UNKNOWN;

            //Call The process to do the Reset.

            result = await Task.Factory.StartNew(() =>
            {
                // The reset has no result to check. Only an exception stops the code from reaching
                // NOERROR.
                ResetModule(RamBSLRegion.XMC1404);
                return BP74BLUpdateErrorCodes.NOERROR;
            });


            // With the lambda as written, this is always true, and the update always moves on to
            // the next state.
            if (result == BP74BLUpdateErrorCodes.NOERROR)
            {
                OnSuccessfulStateCompletion();
            }
            else
            {
                // This path ends the whole update with the given code instead of moving to a next
                // state.
                OnErrorTransitToCompleteState(result);
            }

            return this._outputActionData;
        }
    }
}
