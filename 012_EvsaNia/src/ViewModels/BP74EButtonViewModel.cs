/*
 * Wraps one array button item for display, records its display order and re-exposes the item's
 * PerformActionCommand as a RelayCommand built from that command's Execute and CanExecute, leaving
 * Command null when the item or its command is null.
 */
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class BP74EButtonViewModel : BP74EDisplayElementViewModel
    {
        private string _className = "BP74EButtonViewModel";

        public BP74EArrayButtonItem Data { get; private set; }

        public ICommand Command { get; private set; }

        public BP74EButtonViewModel(BP74EArrayButtonItem arrayButtonItem, int displayOrder = 0)
        {
            ViewModelType = nameof(BP74EButtonViewModel);
            Data = arrayButtonItem;
            DisplayOrder = displayOrder;
            IRelayCommand<object> action = arrayButtonItem?.PerformActionCommand;
            Command = action == null ? null : new RelayCommand(action.Execute, action.CanExecute);
        }
    }
}
