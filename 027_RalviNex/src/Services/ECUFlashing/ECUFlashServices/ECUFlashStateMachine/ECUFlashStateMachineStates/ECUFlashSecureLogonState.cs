/*
 * Runs the secure-logon step of an ECU flashing state machine and reports progress on a 0–100
 * scale throughout. ExecuteAction first asks CheckSecuredProgrammingSession whether a secured
 * programming session can be reached; that method may call ValidateMLS for multi-level security,
 * depending on the application checksum or a configured list. ExecuteAction then calls
 * GoToBootloader to reset the controller into its bootloader, unlocks manufacturing security
 * access, and handles the digital signature key index when signatures are supported. Each failure
 * is turned into a FlashServiceErrorCodes value, and any non-success code goes to
 * OnErrorTransitToCompleteState. The injected data service must cast to both TELMERIODataService
 * and UDSDataService, or the casts throw InvalidCastException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Applications.Core;
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using Newtonsoft.Json;

namespace RalviNex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashSecureLogonState : ECUFlashBaseState
    {
        /// <summary>
        /// Message texts shared by the entry, exit and error logging of every method in the class.
        /// </summary>
        private const string EXECUTING_ACTION_MSG = "Executing action", METHOD_EXIT_MSG = "Exit";
        private const string BOOTLOADER_FAILED_MSG = "Bootloader failed", DIAGNOSTIC_SESSION_SWITCH_FAILED_MSG = "Diagnostic session switch failed", SECURITY_ACCESS_PROGRAMMING_FAILURE_MSG = "Security access for programming failed";
        private const string DIGITAL_SIGNATURE_CHECK_KEY_INDEX_NOT_CHECKED = "Digital signature key index not checked", DIGITAL_SIGNATURE_KEY_INDEX_CHANGE_FAILED = "Digital signature key index change failed";
        /// <summary>
        /// May be null. CheckSecuredProgrammingSession checks for null before reading MLSList, but
        /// ValidateMLS passes the field to the validator unchanged.
        /// </summary>
        private readonly OTISECUFlashConnectionConfig _ecuFlashConnectionConfig;
        /// <summary>
        /// Class label written into every log message; the constructor sets it to
        /// "SecureLogonState".
        /// </summary>
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashSecureLogonState(IDataService dataService, OTISECUFlashConnectionConfig ecuFlashConnectionConfig, ProgressType progressType, string description = "", List<IState> possibleNextStates = null) :
            base(dataService, progressType, description, possibleNextStates)
        {
            _className = "SecureLogonState";
            _ecuFlashConnectionConfig = ecuFlashConnectionConfig;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            var methodName = "ExecuteAction";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var argList = new List<Argument>
                {
                    new Argument { Name = "InputActionData", Value = inputActionData,
                        Type = "IActionData" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, EXECUTING_ACTION_MSG, this._className,
                    methodName, argList), LogLevel.Verbose);
            }
            // Full progress sequence on success: Started at 0, then 10, 20, 30, 35 and 40 from the
            // session check, 40 to 80 during the bootloader attempts, then 80, 85, 100 and finally
            // Completed.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Started, 0, 100));
            // Runs the base action on a pool thread and blocks that thread on Result, so any
            // exception reaches the await wrapped in an AggregateException.
            await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

            // Success here means one of three things: the controller was already in boot state,
            // MLS validation was not required, or it passed.
            var flashServiceErrorCode = await Task.Factory.StartNew(() => CheckSecuredProgrammingSession().Result);
            if (flashServiceErrorCode == FlashServiceErrorCodes.Success)
            {
                // Signature support is queried before the bootloader reset, and the answer is kept
                // for use after security access.
                bool isDigitalSignatureSupported = ((TELMERIODataService)_dataService).IsDigitalSignatureSupported(800);
                // 50 attempts make GoToBootloader move the progress from 40 to 80 in steps of 0.8.
                bool goToBootLoaderStatus = await Task.Factory.StartNew(() => GoToBootloader(50).Result);
                if (goToBootLoaderStatus)
                {
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 80, 100));

                    // Manufacturing-level access is requested only after the bootloader reset
                    // succeeds. A refusal gives UdsSecurityAccessProgrammingFailure.
                    if (((EltaNia.Services.UDSDataService)_dataService).EnableSecurity(Common.SecurityAccessLevel.Manufacturing, 2000))
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 85, 100));
                        // At most one of the two error codes below can be set, because the second
                        // test needs isSignatureKeyIndexChecked to be true and the first needs it
                        // false.
                        if (isDigitalSignatureSupported)
                        {
                            bool isSignatureKeyIndexChecked = isDigitalSignatureSupported && !((TELMERIODataService)_dataService).CheckDigitalSignatureKeyIndex(800);
                            if (!isSignatureKeyIndexChecked)
                            {
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, DIGITAL_SIGNATURE_CHECK_KEY_INDEX_NOT_CHECKED,
                                                                                                _className, methodName, null, null), LogLevel.Error);
                                flashServiceErrorCode = FlashServiceErrorCodes.DigitalSignatureKeyCheckNotChecked;
                            }
                            if (isSignatureKeyIndexChecked && !((TELMERIODataService)_dataService).SetDigitalSignatureKeyIndex(800))
                            {
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, DIGITAL_SIGNATURE_KEY_INDEX_CHANGE_FAILED,
                                                                                               _className, methodName, null, null), LogLevel.Error);
                                flashServiceErrorCode = FlashServiceErrorCodes.DigitalSignatureKeyChangeFail;
                            }
                        }
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, SECURITY_ACCESS_PROGRAMMING_FAILURE_MSG,
                                                                                        _className, methodName, null, null), LogLevel.Error);
                        flashServiceErrorCode = FlashServiceErrorCodes.UdsSecurityAccessProgrammingFailure;
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, BOOTLOADER_FAILED_MSG,
                                                                                    _className, methodName, null, null), LogLevel.Error);
                    flashServiceErrorCode = FlashServiceErrorCodes.UdsResetToCPUBootloaderFailure;
                }
            }
            // An error code set in any branch above, including the signature branch, fails this
            // test.
            if (flashServiceErrorCode == FlashServiceErrorCodes.Success)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 100, 100));
                // Ongoing at 100 comes first, then a separate Completed event whose percentage is
                // 0.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Completed, 0, 100));
            }
            else
            {
                // The failure path raises no Completed progress event here; the error code goes to
                // the base state's error transition.
                OnErrorTransitToCompleteState(flashServiceErrorCode);
            }
            // Unlike the entry log, this exit log is written without a CanLogMsg check.
            // _outputActionData is inherited and is never assigned in this class.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, METHOD_EXIT_MSG, this._className,
                    methodName, null, new ReturnValue { Type = "IActionData", Value = _outputActionData } ), LogLevel.Verbose);
            return _outputActionData;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<bool> GoToBootloader(int retryCount)
        {
            var methodName = "GoToBootloader";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                var argList = new List<Argument>
                {
                    new Argument { Name = "RetryCount", Value = retryCount,
                        Type = "Uint8" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, EXECUTING_ACTION_MSG, this._className,
                    methodName, argList), LogLevel.Verbose);
            }
            // Stays false if the data service never invokes updateProgress.
            bool status = false;
            float progressPercentageFL = 40;
            // Example: 40 / 50 = 0.8 per attempt, so 50 callbacks take the progress from 40 to 80.
            // A retryCount of 0 gives float infinity, not an exception.
            var progressPercentage = progressPercentageFL / retryCount;
            Action<bool, int> updateProgress = (success, attempt) =>
            {
                progressPercentageFL += progressPercentage;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description,
                    FlashingStateStatus.Ongoing, progressPercentageFL, 100));
                // Each callback overwrites status, so the method returns the success flag of the
                // last attempt reported; the attempt number is ignored.
                status = success;
            };
            await ((TELMERIODataService)_dataService).GoToBootloaderStateAsync(retryCount, updateProgress);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, METHOD_EXIT_MSG, this._className,
                methodName, null, new ReturnValue { Type = "Boolean", Value = status } ), LogLevel.Verbose);
            return status;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> CheckSecuredProgrammingSession()
        {
            var methodName = "CheckSecuredProgrammingSession";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, EXECUTING_ACTION_MSG, this._className,
                   methodName), LogLevel.Verbose);
            FlashServiceErrorCodes securedSessionStatus = FlashServiceErrorCodes.Success;
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 10, 100));
            // If the controller is already in boot state, the checksum and MLS checks are skipped,
            // progress jumps to 40 and Success is returned.
            if (((TELMERIODataService)_dataService).IsControllerInBootState())
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 40, 100));
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, METHOD_EXIT_MSG, this._className,
                methodName, null, new ReturnValue { Type = "FlashServiceErrorCodes", Value = securedSessionStatus } ), LogLevel.Verbose);
                return securedSessionStatus;
            }
            bool isMLSValidationRequired;
            var appCheckSumParameter = _dataService.Read("App_Checksum", ReadWriteFlags.None, true);
            // Example: DisplayValue "05010000" parses to 0x05010000, which is at least 0x05000000,
            // so MLS is required. "04FF0000", a failed read, or text that HexNumber can't parse
            // (such as one with a "0x" prefix) falls back to the configured list.
            if (appCheckSumParameter.ReadStatus.Status == Common.Status.Success
                && uint.TryParse(appCheckSumParameter.DisplayValue, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var appCheckSum)
                                                                                && appCheckSum >= 0x05000000u)
            {
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 20, 100));
                isMLSValidationRequired = true;
            }
            else
            {
                // Fallback rule: MLS is required only when the configured MLSList deserializes to
                // a non-empty dictionary. A null config or an empty string leaves the status at
                // Success.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 20, 100));
                var mlsDict = new Dictionary<SecurityDomain, string>();
                if (_ecuFlashConnectionConfig != null && !string.IsNullOrEmpty(_ecuFlashConnectionConfig.MLSList))
                {
                    // Keys must map to SecurityDomain values, and Newtonsoft throws on malformed
                    // JSON rather than returning an empty dictionary.
                    mlsDict = JsonConvert.DeserializeObject<Dictionary<SecurityDomain, string>>(_ecuFlashConnectionConfig.MLSList);
                }
                isMLSValidationRequired = mlsDict.Count > 0;
            }
            if (isMLSValidationRequired)
            {
                // This call is the only source of a non-success result in this method.
                securedSessionStatus = await ValidateMLS();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, METHOD_EXIT_MSG, this._className,
                methodName, null, new ReturnValue { Type = "FlashServiceErrorCodes", Value = securedSessionStatus } ), LogLevel.Verbose);
            // Both non-boot paths end at progress 40, which is where GoToBootloader starts
            // counting.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 40, 100));
            return securedSessionStatus;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> ValidateMLS()
        {
            var methodName = "ValidateMLS";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, EXECUTING_ACTION_MSG, this._className,
                   methodName), LogLevel.Verbose);
            FlashServiceErrorCodes status = FlashServiceErrorCodes.Success;

            // Switches to the programming session first. On failure the method returns early,
            // without the 35 progress event or the exit log.
            bool switchSession = ((EltaNia.Services.UDSDataService)_dataService).SetSession(Common.SessionType.Programming, 2000, 0, 1000);
            if (!switchSession)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, DIAGNOSTIC_SESSION_SWITCH_FAILED_MSG,
                        this._className, methodName, null, null), LogLevel.Error);
                return FlashServiceErrorCodes.UdsEnterProgrammingSessionNRC;
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 30, 100));
            // Configuration-level security must be granted before the validator runs. A refusal
            // gives MLSValidationFailed without calling the validator.
            if (((EltaNia.Services.UDSDataService)_dataService).EnableSecurity(Common.SecurityAccessLevel.Configuration,
                                                                          2000))
            {
                // The same pattern as in ExecuteAction: the validator's task is blocked on inside
                // a pool thread, and its result becomes the status.
                status = await Task.Factory.StartNew(() => MultiLevelSecurityAccessValidator.ValidateMLSAccess(((TELMERIODataService)_dataService), _ecuFlashConnectionConfig).Result);
            }
            else
            {
                status = FlashServiceErrorCodes.MLSValidationFailed;
            }
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.Ongoing, 35, 100));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, METHOD_EXIT_MSG, this._className,
                methodName, null, new ReturnValue { Type = "FlashServiceErrorCodes", Value = status } ), LogLevel.Verbose);
            return status;
        }
    }
}
