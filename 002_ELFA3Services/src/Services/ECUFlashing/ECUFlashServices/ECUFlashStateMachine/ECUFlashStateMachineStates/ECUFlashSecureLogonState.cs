/*
 * Runs the secure-logon step of ECU flashing. After the base state's action finishes, it reads the
 * ignition status, switches the ECU to an extended session and enables level-17 security,
 * reporting progress values of 10, 30 and 90 along the way. Each check gates the next: a failed
 * ignition read skips the session request, and a failed session request skips security. The
 * branches are exclusive, so at most one error code is set. With none, a per-session-completed
 * event is raised; otherwise the code goes to the error path toward the complete state.
 */
namespace ELFA3Services.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
   using System;
   using System.Collections.Generic;
   using System.Reflection;
   using System.Runtime.CompilerServices;
   using System.Threading.Tasks;
   using BaseServices.Models;
   using BaseServices.Services.ECUFlashing.ECUFlashServices;
   using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
   using Common;
   using Common.Models;
   using Applications.Core;
   using DiagnosticFrameworkStateMachine;
   using IDataService = BaseServices.Services.IDataService;

   /// <summary>
   /// ECUFlashSecureLogonState transition is associated with the first step of the ECU flashing process. First, security is enabled. After that, system tries to
   /// transition to ECUFlashVerifyConnectionState .
   /// </summary>
   public class ECUFlashSecureLogonState : ECUFlashBaseState
   {
      #region Fields
      /// <summary>
      /// Class-and-method tag built once in the constructor and passed into every log message.
      /// </summary>
      private readonly string sourcePath;
      #endregion

      // <summary>
      // /// Constructor of ECUFlashSecureLogonState.
      // /// </summary>
      // /// <param name="dataService">Base Service</param>
      // /// <param name="progressType">Progress Type</param>
      // /// <param name="description">Description</param>
      // /// <param name="possibleNextStates">Next State</param>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public ECUFlashSecureLogonState(IDataService dataService, ProgressType progressType, string description = "", List<IState> possibleNextStates = null)
         : base(dataService, progressType, description, possibleNextStates)
      {
         // Relies on the constructor not being inlined, so the current method resolves to this
         // constructor.
         this.sourcePath = ClassAndMethod.Of(this.GetType(), MethodInfo.GetCurrentMethod());
      }

      #region Methods

      // <summary>
      // /// Execute action data for ECUFlashSecureLogon Service class
      // /// </summary>
      // /// <param name="inputActionData">Input Action Data</param>
      // /// <returns>IActionData</returns>
      [MethodImpl(MethodImplOptions.NoInlining)]
      public override async Task<IActionData> ExecuteAction(IActionData inputActionData = null)
      {
         const string SeedKeyErrorMsg = "Failed to enable security";
         FlashServiceErrorCodes stepStatus;

         #region Logging
         const string entryPartOfMsg = "Entering";
         string methodName = nameof(ExecuteAction);

         // Entry logging is built only when debug output is enabled, so the message string is not
         // formatted otherwise.
         if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
         {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, entryPartOfMsg, sourcePath, methodName), LogLevel.Debug);
         }
         #endregion

         const double ProgressVal10 = 10.0;
         const double ProgressVal30 = 30.0;
         const double ProgressVal90 = 90.0;

         //// Step 1: Check Ignition status, if NOT-OFF, then proceed with next step. Otherwise transition to Complete
         this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.Initializing));

         // Runs the base action on a worker task and blocks there on its result. Awaiting that
         // task makes sure the base work finishes before any ignition read starts.
         await Task.Factory.StartNew(() => base.ExecuteAction(inputActionData).Result);

         //// Step 2: Enable Security
         stepStatus = FlashServiceErrorCodes.NO_FLASH_ERROR;
         this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.InProgress, ProgressVal10));

         // The data service must be an ELFA3_V3_1DataService instance for this and the later
         // session and security calls to reach the service.
         var ignitionStatus = (this._dataService as ELFA3_V3_1DataService).Read("IgnitionStatus", ReadWriteFlags.NoUpdateNoEvent, true);

         // All three conditions are needed: a result exists, its read status is 0 and its raw
         // value is exactly 1. A null result or a null read status both fall to the ignition error
         // branch.
         if ((null != ignitionStatus) && (0 == ignitionStatus.ReadStatus?.Status) && (1 == ignitionStatus.RawValueAs<uint>()))
         {
            if ((this._dataService as ELFA3_V3_1DataService).SetSession(SessionType.Extended, 2000))
            {
               this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.InProgress, ProgressVal30));

               // A security failure still falls through to the 90 progress event below, so
               // progress can reach 90 even when this step fails.
               if (!(this._dataService as ELFA3_V3_1DataService).EnableSecurity(SecurityAccessLevel.Level17, 2000))
               {
                  MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, SeedKeyErrorMsg, this.sourcePath, methodName), LogLevel.Error);
                  stepStatus = FlashServiceErrorCodes.FAILED_TO_ENABLE_SECURITY_ERROR;
               }

               this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.InProgress, ProgressVal90));
            }
            else
            {
               // Session failure leaves progress at 10 and never attempts security access.
               MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, "Failed to set session", this.sourcePath, methodName), LogLevel.Error);
               stepStatus = FlashServiceErrorCodes.FAILED_TO_SET_SESSION_ERROR;
            }
         }
         else
         {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warning, string.Format("Couldn't read ignition status, there was no response (status: {0}) NO-FLASH.", ignitionStatus?.ReadStatus, ignitionStatus?.RawValueAs<uint>()), this.sourcePath, methodName), LogLevel.Error);
            // This code is also used when the read returned a result but its status or value did
            // not match.
            stepStatus = FlashServiceErrorCodes.FAILED_TO_READ_IGNITION_STATUS_ERROR;
         }

         //// Step 3: If no error has been issued, transition to the next state. Otherwise, transition to complete state.
         if (stepStatus == FlashServiceErrorCodes.NO_FLASH_ERROR)
         {
            this.TriggerProgressChangedEvent(new FlashingProgressEventArgs(this._description, FlashingStateStatus.PerSessionCompleted));
         }
         else
         {
            // The error code is handed on here rather than raising the completed event, which
            // steers the machine to the complete state.
            this.OnErrorTransitToCompleteState(stepStatus);
         }

         #region Logging
         // Exit logging is written unconditionally, unlike the guarded entry log.
         MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting", this.sourcePath, methodName, returnValue: new ReturnValue() { Type = "IActionData", Value = this._outputActionData }), LogLevel.Debug);
         #endregion

         // Returned unchanged on success and failure alike, because this method never assigns it.
         return this._outputActionData;
      }
      #endregion
   }
}
