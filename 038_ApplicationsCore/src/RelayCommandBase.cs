/*
 * Adapts an action and a predicate into a command. The public Execute and CanExecute forward to
 * virtual hooks, which call the stored delegates with the parameter, so subclasses can change the
 * parameter or the logic in one place.
 */
using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class RelayCommandBase<T> : IRelayCommand<T>, IRelayCommand where T : class
    {
        #region Fields

        private readonly Action<T> action;
        private readonly Predicate<T> predicate;

        #endregion

        #region Properties

        private Type parameterType;
        /// <summary>
        /// Always typeof(T), set once in the constructor.
        /// </summary>
        public Type ParameterType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return parameterType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                this.parameterType = value;
            }
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnExecute(T parameter)
        {
            // A null action makes Execute do nothing.
            if(action != null)
            {
                action(parameter);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual bool OnCanExecute(T parameter)
        {
            // With no predicate the command can always execute.
            return this.predicate == null ? true : this.predicate(parameter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CanExecute(T parameter)
        {
            return this.OnCanExecute(parameter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Execute(T parameter)
        {
            this.OnExecute(parameter);
        }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RelayCommandBase(Action<T> action, Predicate<T> predicate = null)
        {
            this.ParameterType = typeof(T);
            this.action = action;
            this.predicate = predicate;
        }

        #endregion
    }
}
