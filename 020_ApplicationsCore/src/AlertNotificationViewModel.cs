using System.Runtime.CompilerServices;
using System.Windows.Input;

namespace Applications.Core
{
    /// <summary>
    /// A view model representing an alert notification
    /// </summary>
    public class AlertNotificationViewModel : NotificationViewModel
    {
        /// <summary>
        /// Backing field for AlertType. It is written only through SetPropertyValue, so that bound
        /// views are notified when the type changes.
        /// </summary>
        private NotificationAlertType alertType;

        /// <summary>
        /// Constructs a new <see cref="AlertNotificationViewModel"/> instance
        /// </summary>
        /// <param name="message">The message for this notification</param>
        /// <param name="alertType">The alert type of this notification</param>
        /// <param name="closeCommand">Optional close command, if supplied will use this to invoke the closure of the notification</param>
        /// <param name="autoCloseTimeoutMilliseconds">Milliseconds to wait before automatically closing, if zero or below then no automatic closure</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AlertNotificationViewModel(string message, NotificationAlertType alertType, ICommand closeCommand = null, int autoCloseTimeoutMilliseconds = -1) : base(message, closeCommand, autoCloseTimeoutMilliseconds)
        {
            // Assigned through the property rather than the field, so the first value also goes
            // through SetPropertyValue, after the base constructor has stored the message, close
            // command and timeout.
            AlertType = alertType;
        }

        /// <summary>
        /// Get or sets the alert type
        /// </summary>
        public NotificationAlertType AlertType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => alertType;
            
            // SetPropertyValue updates the field and lets a bound display refresh its styling for
            // the new severity.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetPropertyValue(ref alertType, value);
        }
    }
}
