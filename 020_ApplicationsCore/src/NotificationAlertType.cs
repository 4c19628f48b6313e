/*
 * Names the kinds of alert a notification can carry.
 */
namespace Applications.Core
{
    public enum NotificationAlertType
    {
        /// <summary>
        /// Value zero, so an unassigned field of this type reads as None.
        /// </summary>
        None,
        Information,
        Warning,
        Error,
        Success,
        Question,
        Confirmation,
        Non_Error,
        Non_Critical_Error,
        ErrorCancel,
        ErrorDismiss,
        InfoAuthorisation,
        SoftwareUpdate
    }
}
