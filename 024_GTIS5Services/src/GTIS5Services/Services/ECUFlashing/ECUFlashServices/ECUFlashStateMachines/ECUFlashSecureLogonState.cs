/*
 * Runs one step of the flashing sequence and reports progress from 0 to 100 as it goes.
 * ExecuteAction first runs the base state's action, then calls CheckSecuredProgrammingSession to
 * unlock security while the controller is in application mode. If that works, it calls
 * GoToBootloader, which turns data-service callbacks into progress and a success flag, and then
 * unlocks security again. The first failure sets an error code that skips every later stage. That
 * code goes to the base state's error handling, and the method returns the base state's output
 * data either way.
 */
namespace GTIS5Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachines
{
    using EltaNia.Services;
    using Applications.Core;
    using BaseServices.Services;
    using BaseServices.Services.ECUFlashing.ECUFlashServices;
    using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
    using Common;
    using Common.Models;
    using DiagnosticFrameworkStateMachine;
    using GTIS5Services.Services.Features;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    /// <summary>
    /// Flashing step that confirms application mode and unlocks access, then switches into the bootloader
    /// and unlocks it again. It reports progress between PercentageMin and PercentageMax.
    /// </summary>
    public class ECUFlashSecureLogonState : ECUFlashBaseState
    {
        /// <summary>
        /// Passed as myName to every Conversions.WriteLine call here, so log entries from
        /// ExecuteAction and both helpers share one source tag.
        /// </summary>
        private string myName = "ECUFlashSecureLogonState";

        /// <summary>
        /// Band of the progress this state reports.
        /// </summary>
        private const double PercentageMin = 0, PercentageMax = 100;

        /// <summary>Initializes a new instance of the <see cref="ECUFlashSecureLogonState" /> class.</summary>
        /// <param name="dataService">The data service.</param>
        /// <param name="progressType">Type of the progress.</param>
        /// <param name="description">The description.</param>
        /// <param name="possibleNextStates">The possible next states.</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ECUFlashSecureLogonState(IDataService dataService, ProgressType progressType, string description = "", List<DiagnosticFrameworkStateMachine.IState> possibleNextStates = null) : base(dataService, progressType, description, possibleNextStates)
        {
        }

        /// <summary>Executes the action val.</summary>
        /// <param name="inputActionData">The input action data.</param>
        /// <returns>IActionData.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            string methodName = ExceptionHelper.GetActualAsyncMethodName();
            Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName, args: new() { new() { Name = "inputActionData", Value = inputActionData } });
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.STARTED, PercentageMin, PercentageMax));
            // The base action runs first, on a pool thread that blocks on its Result. Its returned
            // data is not used, and nothing below starts until it has finished.
            Task<IActionData> baseActionTask = Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);
            await baseActionTask.ConfigureAwait(false);


            // This starting value is overwritten on the next line, so the branches below see only
            // the code from CheckSecuredProgrammingSession or one set in this method.
            FlashServiceErrorCodes result = FlashServiceErrorCodes.ERROR_INVALID_STATUS;
            Task<FlashServiceErrorCodes> sessionCheckTask = Task.Factory.StartNew(() => CheckSecuredProgrammingSession().Result);
            result = await sessionCheckTask.ConfigureAwait(false);

            if (result == FlashServiceErrorCodes.ERROR_NONE)
            {
                // Fifty is the retry count, and GoToBootloader also uses it to split its 40-point
                // progress band into equal steps.
                Task<bool> bootloaderTask = Task.Factory.StartNew(() => GoToBootloader(50).Result);
                if (await bootloaderTask.ConfigureAwait(false) == true)
                {
                    // If fifty callbacks arrive, the bar is already at 80 (40 + 50 × 0.8 = 80), so
                    // this repeats that value. If fewer arrive, this pulls the bar up to 80.
                    TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + 80, PercentageMax));
                    // Bootloader security is enabled again after the switch, at the same level and
                    // timeout as in the application-mode check, because that earlier unlock came before
                    // the controller entered the bootloader.
                    if ((_dataService as GTIS5DataService).EnableSecurity(SecurityAccessLevel.SADBL, 2000) == true)
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + 85, PercentageMax));
                    }
                    else
                    {
                        Conversions.WriteLine(LogLevel.ERROR, myName: myName, methodName: methodName, additionalText: "Failed to set the DL Flash Bootloader security");
                        result = FlashServiceErrorCodes.ERROR_ENABLING_BOOTLOADER_SECURITY_ACCESS;
                    }
                }
                else
                {
                    Conversions.WriteLine(LogLevel.ERROR, myName: myName, methodName: methodName, additionalText: "Could not go to bootloader state");
                    result = FlashServiceErrorCodes.ERROR_GOTO_BOOT_STATE;
                }
            }

            // This is still ERROR_NONE only if the first unlock, the bootloader switch and the
            // second unlock all succeeded. Otherwise it holds the code of the first stage that
            // failed.
            if (result == FlashServiceErrorCodes.ERROR_NONE)
            {
                // On success the bar is taken to 100 and the COMPLETE event follows. On failure
                // neither event is sent.
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + 100, PercentageMax));
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.COMPLETE, 0, PercentageMax));
            }
            else
            {
                // The failing code goes to OnErrorTransitToCompleteState in place of the
                // completion events, and _outputActionData is still returned below.
                this.OnErrorTransitToCompleteState(result);
            }
            Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName, returnvalue: new ReturnValue() { Value = _outputActionData });
            return _outputActionData;
        }

        /// <summary>Gotoes the bootloader.</summary>
        /// <param name="retryCount">The retry count.</param>
        /// <returns><c>true</c> if the controller reached the bootloader, <c>false</c> otherwise.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task<bool> GoToBootloader(int retryCount)
        {
            string methodName = ExceptionHelper.GetActualAsyncMethodName();
            Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName, args: new() { new() { Name = "retryCount", Value = retryCount } });

            // If the data service never invokes the callback, status stays false, so a switch that
            // reports nothing counts as a failure.
            bool status = false;
            float percent = 40f;
            // With retryCount 50, step is 40 / 50 = 0.8, so each callback moves the bar 0.8 above
            // its last value, starting from 40.
            float step = percent / retryCount;
            // Each callback adds one step to the bar and overwrites status. The returned flag is
            // therefore the one from the last callback, not from any earlier one.
            await (_dataService as GTIS5DataService).GoToBootloaderStateAsync(retryCount, (bool s, int cbReference) =>
            {
                percent += step;
                TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + percent, PercentageMax));
                status = s;
            });
            Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName, returnvalue: new() { Value = status });
            return status;
        }

        /// <summary>Checks the secured programming session.</summary>
        /// <returns>FlashServiceErrorCodes.</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private async Task<FlashServiceErrorCodes> CheckSecuredProgrammingSession()
        {
            string methodName = ExceptionHelper.GetActualAsyncMethodName();
            Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName);

            // On success this is still ERROR_NONE when the log inside the task reads it. The
            // task's result then replaces it before it is returned.
            FlashServiceErrorCodes errorCode = FlashServiceErrorCodes.ERROR_NONE;
            // The bar moves from the 0 reported at STARTED to 10 before the boot-state check and
            // unlock begin.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + 10, PercentageMax));
            // The boot-state check and the unlock run on a pool thread. EnableSecurity is called
            // there synchronously with level SADBL and 2000 as its second argument, the same
            // values used after the bootloader switch.
            Task<FlashServiceErrorCodes> securityAccessTask = Task.Run(() =>
            {
                FlashServiceErrorCodes result = FlashServiceErrorCodes.ERROR_INVALID_STATUS;
                // Security access is attempted while the controller still runs its application,
                // before the switch into the bootloader; a controller already in boot mode gets the
                // same security-access error as a failed unlock.
                if (!(_dataService as GTIS5DataService).IsControllerInBootState())
                {
                    // Security Access
                    if ((_dataService as GTIS5DataService).EnableSecurity(SecurityAccessLevel.SADBL, 2000) == true)
                    {
                        TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + 40, PercentageMax));
                        Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName, returnvalue: new() { Value = errorCode });
                        result = FlashServiceErrorCodes.ERROR_NONE;
                    }
                    else
                    {
                        result = FlashServiceErrorCodes.ERROR_ENABLING_SECURITY_ACCESS;
                    }
                }
                else
                {
                    // Any result other than ERROR_NONE stops ExecuteAction before GoToBootloader
                    // is called.
                    result = FlashServiceErrorCodes.ERROR_ENABLING_SECURITY_ACCESS;
                }
                return result;
            });
            errorCode = await securityAccessTask.ConfigureAwait(false);
            Conversions.WriteLine(LogLevel.DEBUG, myName: myName, methodName: methodName, returnvalue: new ReturnValue() { Value = errorCode });
            // This 40 is sent whether the unlock worked or not, so after a failure the bar still
            // goes from 10 to 40 before the error is handled. After a success, 40 is reported
            // twice.
            TriggerProgressChangedEvent(new FlashingProgressEventArgs(_description, FlashingStateStatus.IN_PROGRESS, PercentageMin + 40, PercentageMax));
            return errorCode;
        }
    }
}
