using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents a wait display dialog.
    /// </summary>
    public class WaitDialogViewModel : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Initializes an instance of the <see cref="WaitDialogViewModel"/> class.
        /// </summary>
        /// <param name="message">The messaged displayed to the user.</param>
        public WaitDialogViewModel(string message = "") : base(message, MessageType.None, ResultSelectionOptions.None, DialogResult.None)
        {
            this.ViewModelType = this.GetType().FullName;
        }
     
    }
}
