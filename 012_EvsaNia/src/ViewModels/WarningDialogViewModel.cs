using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents an Zenvivan-specific warning dialog view model.
    /// </summary>
    public class WarningDialogViewModel : ZenvivanDialogContextViewModel
    {
        private string _className = typeof(WarningDialogViewModel).Name;

        /// <summary>
        /// Gets the command to invoke the OK command.
        /// </summary>
        public ICommand OkCommand { get; private set; }
        /// <summary>
        /// Gets the command to invoke the Cancel command.
        /// </summary>
        public ICommand CancelCommand { get; private set; }

        public ICommand CloseDialog { get; set; }
        /// <summary>
        /// Initializes an instance of the <see cref="WarningDialogViewModel"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="defaultResult">The default result.</param>
        public WarningDialogViewModel(string message = "", MessageType messageType = MessageType.None, DialogResult defaultResult =
            DialogResult.None) : base(message, MessageType.Warning, ResultSelectionOptions.OKCancel, defaultResult)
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
        /// Each command only sets Result to the matching choice.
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
