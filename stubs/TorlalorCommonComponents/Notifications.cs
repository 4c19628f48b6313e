// Stand-in for the program's TorlalorCommonComponents library, which is not here: the notifications that the certificate-injection feature raises for the screens.
using System;

namespace TorlalorCommonComponents.CertificationInjectionCommon
{
    /// <summary>
    /// One step of a feature's progress, shown to the user as a heading and a text.
    /// </summary>
    public class Notification
    {
        public string Heading { get; set; }
        public string Value { get; set; }
        public string Time { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// Hands each notification that a feature raises to the listeners.
    /// </summary>
    public sealed class NotificationsManager
    {
        public static NotificationsManager Instance { get; } = new NotificationsManager();

        private NotificationsManager()
        {
        }

        public event EventHandler<Notification> NotificationRaised;

        public void RaiseNotification(object sender, Notification notification)
        {
            NotificationRaised?.Invoke(sender, notification);
        }
    }
}
