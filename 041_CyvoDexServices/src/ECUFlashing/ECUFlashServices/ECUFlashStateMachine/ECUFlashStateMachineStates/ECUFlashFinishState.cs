/*
 * Ends a flash run by stopping the reflash service and, on success, telling the user to reboot.
 * ExecuteAction runs the base step and then checks the incoming status. On NONE it maps an Error
 * phase in the input to PROGRAMMING_FAILURE, stops the service with that code, and shows an
 * information dialog if everything succeeded. On a failed status it still stops the service before
 * the error transition, so Stop is called on both paths.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using SelviTia.Interfaces;
using CyvoDex.Services.ECUFlashing.ECUFlashServices.RaptorServices;

namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    #region Public Classes

    /// <seealso cref="ECUFlashBaseState" />
    public class ECUFlashFinishState : ECUFlashBaseState
    {
        #region Members
        /// <summary>
        /// Used here only to reach translation metadata for the dialog text and title.
        /// </summary>
        private readonly ICommService _commService;
        private readonly IRaptorReflashService _raptorReflashService;
        private string _componentName = nameof(ECUFlashFinishState);
        #endregion

        #region Constructors

        public ECUFlashFinishState(ICommService commService,
                                    IRaptorReflashService raptorReflashService,
                                    IDataService dataService,
                                    ProgressType progressType,
                                    string description = "", 
                                    List<IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
            _commService = commService;
            _raptorReflashService = raptorReflashService;
        }

        #endregion

        #region Commands
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = nameof(ExecuteAction);
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Info))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Info, "Method Called", _componentName, methodName, new List<Argument>{new Argument{Name = "inputActionData", Type = "(IActionData)",Value = inputActionData}}), Applications.Core.LogLevel.Info);
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.INPROGRESS, 0, 100.0, null));
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            // The input must be a non-null ECUFlashStateActionData, and a
            // SolmezaSCMFlashStateActionData when the status is NONE, or the casts throw.
            var result = ((ECUFlashStateActionData)inputActionData).Status;
            if (result == FlashServiceErrorCodes.NONE)
            {
                var currentState = ((SolmezaSCMFlashStateActionData)inputActionData).CurrentState;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.SUCCESSFUL, 0, 100.0, null));
                // Only the Error phase fails here, and any other phase from earlier steps counts
                // as success.
                result = ReflashState.Error == currentState ? FlashServiceErrorCodes.PROGRAMMING_FAILURE  : FlashServiceErrorCodes.NONE;
                // Stop receives the outcome so far, and the wrapping task blocks on its Result so
                // that the caller only awaits.
                var stopResult = await Task.Factory.StartNew(() => _raptorReflashService.Stop(result).Result);
                // The stop result counts only if nothing failed before: PROGRAMMING_FAILURE is
                // kept even when Stop returns NONE, while NONE followed by a failing Stop yields
                // Stop's code.
                result = result == FlashServiceErrorCodes.NONE ? stopResult : result;
                if (result == FlashServiceErrorCodes.NONE)
                {
                    // Message and title come from the translation metadata, the dialog offers only
                    // OK, and COMPLETED is raised only after ShowDialog returns.
                    var resultDialog = ApplicationContext.ServiceLocator.GetInstance<IDialogService>("").CreateDialog(new Applications.Core.DialogContext( _commService.MetadataService.TranslationMetadata.Get(StringResources.ECUFlashing_Reboot, MetadataServices.Metadata.TargetMetadataType.LB)
                                                                    ,MessageType.Information
                                                                    , ResultSelectionOptions.Ok
                                                                    , DialogResult.OK)
                                                                    { Title = _commService.MetadataService.TranslationMetadata.Get(StringResources.ECUFlashing_DialogTitle, MetadataServices.Metadata.TargetMetadataType.LB) }
                                                                    );
                    resultDialog.ShowDialog();
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.COMPLETED, 100.0, 100.0, null));
                }
                else
                {
                    OnErrorTransitToCompleteState(result);
                }
            }
            else
            {
                var stopResult = await Task.Factory.StartNew(() => _raptorReflashService.Stop(result).Result);
                // The result is already other than NONE on this path, so the incoming error code
                // is kept and the stop code does not replace it.
                result = result == FlashServiceErrorCodes.NONE ? stopResult : result;
                OnErrorTransitToCompleteState(result);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Info, "Method Called", _componentName, methodName, null, new ReturnValue{Value = _outputActionData, Type = "(IActionData)"}), Applications.Core.LogLevel.Info);

            return _outputActionData;
        }
        #endregion
    }
    #endregion
}
