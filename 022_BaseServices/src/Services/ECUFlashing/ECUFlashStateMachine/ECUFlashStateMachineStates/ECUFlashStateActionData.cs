/*
 * Carries a flash state's outcome: Status holds the error code, and the base state sets it to
 * NOERROR or to a failure code.
 */
using System;

using DiagnosticFrameworkStateMachine;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.Connection;

namespace BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class ECUFlashStateActionData : IActionData
    {
        #region Public properties

        public FlashServiceErrorCodes Status{ get; set; }

        /// <summary>
        /// Stays null unless a state assigns a match result and its text.
        /// </summary>
        public Tuple<SystemIdentifierMatchResult, string> ConnectionResult { get; set; } = null;
        #endregion
    }
}
