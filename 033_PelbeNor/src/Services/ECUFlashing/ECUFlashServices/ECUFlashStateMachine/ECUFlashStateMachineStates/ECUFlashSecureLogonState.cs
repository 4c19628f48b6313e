/*
 * Runs the secure-logon step of an ECU flash sequence. It first runs the base state action, then
 * prepares the controller, moves it into its bootloader and requests extended diagnostic security,
 * reporting progress to listeners at each stage. PrepareForProgramming and GoToBootloader share
 * the data service, which must be a ZENVAZADataService. Their progress values chain, so progress
 * rises from 10 to 40, then from 40 to 80, then to 85 and 100. The first failure sets an error
 * code that skips the later steps and is passed to OnErrorTransitToCompleteState; on success a
 * Completed event is raised instead.
 */
using Applications.Core;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Reflection;

namespace PelbeNor.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashSecureLogonState : ECUFlashBaseState
    {
        /// <summary>
        /// Type name used as the class field in every log message.
        /// </summary>
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashSecureLogonState(IDataService dataService, ProgressType progressType, string description = "",
                                                    List<IState> possibleNextStates = null)
                                                : base(dataService, progressType, description, possibleNextStates)
        {
            _className = typeof(ECUFlashSecureLogonState).Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE) == true)
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "inputActionData", Value = inputActionData, Type = "IActionData" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutingMethod,
                                             _className,
                                             methodName,
                                             arguments));
            }
            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0));
            // The base action runs on a pool thread, and this method awaits it before any
            // preparation begins.
            var response = await Task.Factory.StartNew(() =>
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
                                             _className,
                                             methodName));
                return base.ExecuteAction(inputActionData).Result;
            });
            // Preparation must come first: only a NoError result lets the bootloader switch and
            // the security request run.
            FlashServiceErrorCodes preProgErrorCode = PrepareForProgramming();
            if (preProgErrorCode == FlashServiceErrorCodes.NoError)
            {
                var rslt = await Task.Factory.StartNew(() =>
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
                                                 _className,
                                                 methodName));
                    // Passes 50 attempts, so inside GoToBootloader each callback adds 40 / 50 =
                    // 0.8 to the progress value.
                    return this.GoToBootloader(50).Result;
                });
                if (rslt == true)
                {
                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 80));

                    // The cast assumes the data service is a ZENVAZADataService; any other type makes
                    // the cast null and this call throws. Security is requested with a 2000
                    // timeout.
                    if ((_dataService as ZENVAZADataService).EnableSecurity(SecurityAccessLevel.Extended_Diagnostic, 2000))
                        this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 85));
                    else
                        preProgErrorCode = FlashServiceErrorCodes.SecurityLogonFailed;
                }
                else
                {
                    // Reached when the last callback from the data service reported false, or when
                    // no callback was made, since the result starts false.
                    preProgErrorCode = FlashServiceErrorCodes.ECUGoingToBootFailed;
                }
            }
            // Each failure above leaves a non-NoError code, so this single check decides between
            // the completion events and the error transition.
            if (preProgErrorCode == FlashServiceErrorCodes.NoError)
            {
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 100));
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 0));
            }
            else
            {
                // Hands the failing code to the base class's error transition instead of raising
                // Completed.
                OnErrorTransitToCompleteState(preProgErrorCode);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
           _className,
           methodName,
           null,
           new ReturnValue() { Type = "IActionData", Value = _outputActionData }));
            // Returned on both success and failure, after the events or the error transition have
            // run.
            return _outputActionData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<bool> GoToBootloader(int retryCount)
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE) == true)
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument() { Name = "retryCount", Value = retryCount, Type = "Int32" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutingMethod,
                                             _className,
                                             methodName,
                                             arguments));
            }

            // Stays false unless the data service invokes the callback; each call overwrites it,
            // so the last reported flag wins.
            bool rslt = false;
            // Progress starts where PrepareForProgramming left off, at 40, and each callback adds
            // 40 / retryCount. With retryCount 50, 50 callbacks raise it 0.8 at a time to 80, the
            // value ExecuteAction reports next.
            float progress = 40;
            float incrementalPrgs = progress / retryCount;

            // Only the flag is used from each callback; progress and rslt are captured by the
            // lambda and updated on every invocation.
            await (_dataService as ZENVAZADataService).GoToBootloaderStateAsync(retryCount, (bool flag, int delay) =>
            {
                progress = progress + incrementalPrgs;
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, progress));
                rslt = flag;
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
           _className,
           methodName,
           null,
           new ReturnValue() { Type = "Boolean", Value = rslt }));

            return rslt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private FlashServiceErrorCodes PrepareForProgramming()
        {
            var methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutingMethod,
           _className,
           methodName));

            // Starts as NoError, so a controller already in boot state skips both commands and
            // returns success.
            FlashServiceErrorCodes errCode = FlashServiceErrorCodes.NoError;
            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 10));
            // DTC settings and then communication control are sent only when the controller is not
            // yet in boot state, each with a 5000 timeout; a DTC failure skips the communication
            // step.
            if ((_dataService as ZENVAZADataService).IsControllerInBootState() != true)
            {
                this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 15));
                if ((_dataService as ZENVAZADataService).ExecuteControlDTCSettings((byte)2, (short)5000))
                {
                    this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 25));
                    // A failure here leaves progress at 25 and records CommunicationControlFailed.
                    if ((_dataService as ZENVAZADataService).ExecuteCommunicationControl((byte)1, (byte)3, (short)5000) != true)
                        errCode = FlashServiceErrorCodes.CommunicationControlFailed;
                }
                else
                    errCode = FlashServiceErrorCodes.ControlDTCFailed;
            }
            // Raised whether or not a command failed, so progress always reaches 40 before
            // returning.
            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Executing, 40));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, ModuleEventIDs.ExecutedMethod,
           _className,
           methodName,
           null,
           new ReturnValue() { Type = "FlashServiceErrorCodes", Value = errCode }));
            return errCode;
        }
    }
}
