/*
 * Carries the inputs for one BaseThread run: an optional state object, the pause in milliseconds
 * between operations, and a dictionary of named inputs for the operation.
 */
using System.Collections.Generic;

namespace Common.GenericTypes
{
    public class BaseThreadArguments
    {
        private object? _state;
        /// <summary>
        /// Unless it is set, runs are one second apart.
        /// </summary>
        private int _interval = 1000;
        private Dictionary<string, object?> _args = new Dictionary<string, object?>();

        public BaseThreadArguments(object? state = null)
        {
            State = state;
        }

        #region Accessors
        public object? State { get => _state; private set => _state = value; }
        public int ThreadInterval {  get => _interval; set=> _interval = value; }
        public Dictionary<string, object?> ThreadOperationInputArgs { get => _args; set => _args = value; }
        #endregion
    }
}
