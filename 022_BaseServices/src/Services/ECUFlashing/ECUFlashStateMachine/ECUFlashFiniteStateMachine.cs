/*
 * Specializes the framework's auto-transition finite state machine for ECU flashing; it adds no
 * behaviour, and its constructor only hands the initial state to the base class.
 */
using DiagnosticFrameworkStateMachine;
using DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.ECUFlashStateMachine
{
    public class ECUFlashFiniteStateMachine : DiagnosticFrameworkAutoTransitionFSM
    {

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ECUFlashFiniteStateMachine(IState initialState)
            : base(initialState)
        {

        }
    }
}
