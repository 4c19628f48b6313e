using System;

namespace Applications.Core
{
    /// <summary>
    /// Base interface for all dialogs
    /// </summary>
    public interface IDialog
    {
        /// <summary>
        /// Result from the dialog showing the selected option
        /// </summary>
        event EventHandler<DialogResultEventArgs> ResultSet;

        /// <summary>
        /// Result from the dialog showing the selected option
        /// </summary>
        DialogResult Result { get; }

        /// <summary>
        /// Show the modeless dialog
        /// </summary>
        void Show();

        /// <summary>
        /// Show the modal dialog to get a response
        /// </summary>
        DialogResult ShowDialog();

        /// <summary>
        /// Close the dialog now with the set dialog result.
        /// </summary>
        void Close();

        /// <summary>
        /// The presenter type of the dialog needed to automatically resolve it using the service.
        /// </summary>
        Type PresenterType { get; }
    }
}
