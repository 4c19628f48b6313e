/*
 * Ends the bootloader update. It reports full progress only if no earlier step passed in an error,
 * and it resumes CANopen communication on both the success and the error path. It then completes
 * with the same status it received, so an error from an earlier state is carried through to the
 * end.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Threading.Tasks;
using DiagnosticFrameworkStateMachine;
using System;
using BaseServices.Services;
using BraviMex.Models;
using MetadataServices.Metadata;

namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine.BLUpdateStateMachineStates
{
    internal class BLUpdateFinishState : BLUpdateBaseState
    {
        #region Constructor

        public BLUpdateFinishState(IDataService dataService,
                                  IMetadataService metadataService,
                                  BP74EBLUpdateConfig configuration,
                                  BP74EBLUpdateFeature feature,
                                  List<IState> possibleNextStates = null) : base(dataService, metadataService, configuration, feature, possibleNextStates)
        {
        }

        #endregion

        #region Protected Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            // The base action runs before the status is read or the bus is touched.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // A step that failed jumps here with its error: the update then ends with that error,
            // not as a success.
            BP74BLUpdateErrorCodes ret = (inputActionData as BP74BLUpdateStateActionData)?.Status ?? BP74BLUpdateErrorCodes.NOERROR;

            ret = await Task.Factory.StartNew(() =>
            {
                // Progress is set to 100 only on success, so a failed update does not show as
                // complete.
                if (ret == BP74BLUpdateErrorCodes.NOERROR)
                    UpdateStatus(100, _metadataService.TranslationMetadata.Get(BMCFeatureTranslationKeyEnum.UPDATE_SUCESSFULL));
                (_dataService as IBP74EDataService).ResumeCANOpenCommunication();
                return ret;

            });

            // The error is kept in the output; with no next state the update ends here.
            if (ret == BP74BLUpdateErrorCodes.NOERROR)
                OnSuccessfulStateCompletion();
            else
                OnErrorTransitToCompleteState(ret);
            

            // Returns the shared output data that the transition methods above work with.
            return _outputActionData;
        }

        #endregion
    }
}
