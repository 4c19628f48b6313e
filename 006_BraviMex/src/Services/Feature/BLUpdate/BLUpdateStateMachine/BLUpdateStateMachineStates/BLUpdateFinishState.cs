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
    /// <summary>
    /// Last step of the update: reports full progress and hands the bus back to normal CANopen
    /// traffic.
    /// </summary>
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
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // Starts as UNKNOWN but is always overwritten, since the task below can only return
            // NOERROR.
            BP74BLUpdateErrorCodes ret = BP74BLUpdateErrorCodes.UNKNOWN;

            ret = await Task.Factory.StartNew(() =>
            {
                UpdateStatus(100, _metadataService.TranslationMetadata.Get(BMCFeatureTranslationKeyEnum.UPDATE_SUCESSFULL));
                (_dataService as IBP74EDataService).ResumeCANOpenCommunication();
                return BP74BLUpdateErrorCodes.NOERROR;

            });

            // The error branch cannot be reached with the current task body, so this step always
            // completes successfully.
            if (ret == BP74BLUpdateErrorCodes.NOERROR)
                OnSuccessfulStateCompletion();
            else
                OnErrorTransitToCompleteState(ret);
            

            return _outputActionData;
        }

        #endregion
    }
}
