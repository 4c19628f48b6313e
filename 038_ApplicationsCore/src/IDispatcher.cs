using System;

namespace Applications.Core
{
    /// <summary>
    /// Runs actions on the dispatching thread
    /// </summary>
    public interface IDispatcher
    {
        /// <summary>
        /// Marshals work, such as change notices, onto the thread that owns the state.
        /// </summary>
        void Invoke(Action action);
    }
}
