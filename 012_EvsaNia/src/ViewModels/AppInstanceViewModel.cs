/*
 * Backs a window whose only action is an OK command; the view passes its own Window as the command
 * parameter, and executing the command closes that window.
 */
using Applications.Core;
using Common;
using Common.Models;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class AppInstanceViewModel
    {

        public ICommand OkCommand { get; private set; }
        public AppInstanceViewModel()
        {
          
            // Create commands
            this.OkCommand = new RelayCommand(this.Execute_OKCommand, this.CanExecute_OkCommand);
        }

        private void Execute_OKCommand(object parameter)
        {
            // Anything other than a Window, including null, makes the command do nothing.
            Window window = parameter as Window;
            if(window != null)
            {
                window.Close();
            }
        }

        private bool CanExecute_OkCommand(object parameter)
        {
            return true;

        }

    }
}
