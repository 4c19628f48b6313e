/*
 * Lists fifteen dialog message types, None through Custom numbered 0 to 14, then aliases that each
 * equal one of them.
 */
namespace Applications.Core
{
    /// <summary>
    /// Message types for the dialog
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// None is zero, the default for an unset MessageType.
        /// </summary>
        None,
        Information,
        Warning,
        Error,
        Success,
        Question,
        Confirmation,
        Modeless,
        InfoAuthorisation,
        ErrorAuthorisation,
        ErrorOK,
        ErrorDismiss,
        SoftwareUpdate,
        OK_HelpClose,
        Custom,

        // Other names the parts use for these values.
        Info = Information, Progress = Information, Processing = Information, Alert = Warning, WARNING = Warning, Query = Question, OKCancel = Confirmation,
        Default = None, Normal = None, Undefined = None, NONE = None, MSG_NONE = None,
        INFORMATION = Information, Informational = Information, Warn = Warning, Exclamation = Warning,
        /// <summary>
        /// Severity words such as Critical, CriticalError and DANGER all collapse to Error, and Ok
        /// to Information, so code keyed on the base values cannot distinguish them.
        /// </summary>
        ERROR = Error, CriticalError = Error, Critical = Error, QUESTION = Question, Inquiry = Question, NonSpecific = None, Ok = Information, ErrorWithOk = Error,
        DANGER = Error, Message = Information, Non_Error = Information, Decision = Question, ActionRequired = Warning
    }
}
