/*
 * Describes what a generated dialog binds to: title, message, type, offered buttons, default and
 * chosen result, an optional progress bar with range, and a ResultSet event; IObservableObject
 * supplies change notification.
 */
using System;

namespace Applications.Core
{
    /// <summary>
    /// Dialog context for dynamic ViewModel generation
    /// </summary>
    public interface IDialogContext : IObservableObject
    {
        DialogResult DefaultResult { get; }
        string Message { get; set; }
        MessageType MessageType { get; }
        DialogResult Result { get; set; }
        ResultSelectionOptions ResultOptions { get; }
        double ProgressMinValue { get; set; }
        double ProgressMaxValue { get; set; }
        double Progress { get; set; }
        bool IsProgressIndeterminate { get; set; }
        bool ShowProgress { get; set; }
        string Title { get; set; }
        event EventHandler<DialogResultEventArgs> ResultSet;
    }
}
