/*
 * Action data passed between the flash states, adding to the base status the ReflashState that the
 * Raptor reflash had reached.
 */
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.ECUFlashing.ECUFlashStateMachine.ECUFlashStateMachineStates;
using BaseServices.Services.ECUFlashing.FlashParameters;
using CommServices.CommInterfaces;
using CommServices.Services.Comms;
using DiagnosticFrameworkStateMachine;
using SelviTia.Interfaces;


namespace CyvoDex.Services.ECUFlashing.ECUFlashServices.ECUFlashStateMachine.ECUFlashStateMachineStates
{
    public class SolmezaSCMFlashStateActionData : ECUFlashStateActionData
    {
        #region public properties

        /// <summary>
        /// Written on success by both states; the install state reads it as the status from which
        /// to resume waiting.
        /// </summary>
        public ReflashState CurrentState { get; set; } 

        #endregion public properties
    }
}
