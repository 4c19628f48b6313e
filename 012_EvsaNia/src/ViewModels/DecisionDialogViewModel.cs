/*
 * Configures a dialog context for a Yes/No/Cancel decision. The base receives the Decision message
 * type, and ViewModelType is then replaced with this class's full name.
 */
using System.Windows;
using System.Windows.Input;
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class DecisionDialogViewModel : ZenvivanDialogContextViewModel
    {
        public ICommand CloseDialog { get; set; }
        public DecisionDialogViewModel(string message = "", DialogResult defaultResult = DialogResult.None)
            : base(message,MessageType.Decision, ResultSelectionOptions.YesNoCancel, defaultResult)
        {
            this.ViewModelType = this.GetType().FullName;


        }
    }
}
