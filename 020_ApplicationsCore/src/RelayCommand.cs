/*
 * Adapts the object-parameter relay command base to WPF's ICommand. CanExecuteChanged is routed to
 * CommandManager.RequerySuggested, so WPF's global requery prompts bound controls to re-check
 * CanExecute.
 */
using System;
using System.Windows.Input;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class RelayCommand : RelayCommandBase<object>, ICommand
    {
        /// <summary>
        /// RequerySuggested holds handlers by weak reference, so a subscriber must keep its own
        /// reference to the handler alive.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add => System.Windows.Input.CommandManager.RequerySuggested += value;

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove => System.Windows.Input.CommandManager.RequerySuggested -= value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RelayCommand(
            Action<object> action,
            Predicate<object> predicate = null)
            : base(action, predicate)
        {
        }
    }
}
