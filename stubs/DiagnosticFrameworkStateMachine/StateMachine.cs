// Stand-in for the DiagnosticFrameworkStateMachine library, which is not here: a small working state machine written from its callers.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DiagnosticFrameworkStateMachine
{
    /// <summary>Data handed from one state to the next.</summary>
    public interface IActionData
    {
    }

    /// <summary>One step of a state machine: runs its action and names the state that follows.</summary>
    public interface IState
    {
        IState NextState { get; }

        Task<IActionData> ExecuteAction(IActionData inputActionData = null);
    }

    /// <summary>Base of the states: keeps the input and output data and the successor.</summary>
    public abstract class State : IState
    {
        protected IActionData _inputActionData;

        protected IActionData _outputActionData;

        public IState NextState { get; protected set; }

        /// <summary>The state that ran before this one, set as the machine moves on.</summary>
        public IState PreviousState { get; internal set; }

        protected virtual List<IState> PossibleNextStates { get; set; }

        public virtual Task<IActionData> ExecuteAction(IActionData inputActionData = null)
        {
            _inputActionData = inputActionData;
            return Task.FromResult(_outputActionData);
        }
    }
}

namespace DiagnosticFrameworkStateMachine.DiagnosticFrameworkStateMachines
{
    /// <summary>
    /// Runs the states one after the other from the initial state, passing each state's output to
    /// the next, until a state names no successor; the last output is the result.
    /// </summary>
    public class DiagnosticFrameworkAutoTransitionFSM
    {
        private readonly IState _initialState;

        public DiagnosticFrameworkAutoTransitionFSM(IState initialState)
        {
            _initialState = initialState;
        }

        public async Task<IActionData> Run()
        {
            IActionData data = null;
            for (IState state = _initialState; state != null; state = state.NextState)
            {
                data = await state.ExecuteAction(data).ConfigureAwait(false);
                if (state.NextState is State next)
                {
                    next.PreviousState = state;
                }
            }
            return data;
        }

        /// <summary>Runs the machine to its end on the calling thread.</summary>
        public IActionData Release()
        {
            return Run().GetAwaiter().GetResult();
        }
    }
}
