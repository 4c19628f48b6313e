using System.Windows.Input;

using Applications.Core;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents an Zenvivan-specific system dialog view model.
    /// </summary>
    public class SystemDialogViewModel : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// The name logged here differs from the type name.
        /// </summary>
        private string _className = "SystemDiagonosticsViewModel";

        /// <summary>
        /// Gets the command to invoke the OK command.
        /// </summary>
        public ICommand OkCommand { get; private set; }

        /// <summary>
        /// Gets the command to invoke the Cancel command.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        /// <summary>
        /// Initializes an instance of the <see cref="SystemDialogViewModel"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="defaultResult">The default result.</param>
        public SystemDialogViewModel(string message = "", MessageType messageType = MessageType.None, DialogResult defaultResult =
            DialogResult.None) : base(message,messageType, ResultSelectionOptions.OKCancel, defaultResult)
        {
            this.ViewModelType = this.GetType().FullName;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Entered ", _className, this.ViewModelType),
                LogLevel.Debug);
            this.CancelCommand = new RelayCommand(this.Execute_CancelCommand);
            this.OkCommand = new RelayCommand(this.Execute_OkCommand);

      

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, "Exiting ", _className, this.ViewModelType),
                LogLevel.Debug);
        }

       

        /// <summary>
        /// Cancel and OK only set Result; closing the dialog is left to the base dialog handling.
        /// </summary>
        private void Execute_CancelCommand(object commandParameter)
        {
            this.Result = DialogResult.Cancel;
        }
        private void Execute_OkCommand(object commandParameter)
        {
            this.Result = DialogResult.OK;
        }
    }
}
