/*
 * A command whose CanExecute and Execute ignore the argument they receive and pass
 * OverrideParameter on to the base predicate and action instead.
 */
using System;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class ParameterizedRelayCommand<T> : RelayCommandBase<T> where T : class
    {
        #region Properties

        /// <summary>
        /// Null until assigned, so until then the predicate and action receive null.
        /// </summary>
        private T overrideParameter = default(T);
        public T OverrideParameter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return overrideParameter;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.overrideParameter = value;
            }
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool OnCanExecute(T parameter)
        {
            // The incoming parameter is discarded here, as it is in OnExecute.
            return base.OnCanExecute(this.OverrideParameter);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void OnExecute(T parameter)
        {
            base.OnExecute(this.OverrideParameter);
        }

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParameterizedRelayCommand(Action<T> action, Predicate<T> predicate = null)
            : base(action, predicate)
        {
        }

        #endregion
    }
}
