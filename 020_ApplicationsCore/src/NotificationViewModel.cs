/*
 * Holds a notification message with an optional close command and an optional auto-close timer. A
 * positive timeout creates the timer in the constructor, but it runs only once
 * BeginNotificationClosureCountdown starts it. When the timer elapses it is stopped and the close
 * command executes with CloseCommandParamter. Without a close command, the notification reports
 * itself as not closeable and the timer only stops itself.
 */
using System.Windows.Input;
using System.Timers;
using System.Runtime.CompilerServices;

namespace Applications.Core
{
    public class NotificationViewModel : CollectionItemViewModel
    {
        public string Message
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => message;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetPropertyValue(ref message, value);
        }

        public bool IsCloseable
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => CloseCommand != null;
        }

        public ICommand CloseCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => closeCommand;

            [MethodImpl(MethodImplOptions.NoInlining)]
            private set => closeCommand = value; 
        }

        public object CloseCommandParamter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => closeCommandParamter;

            [MethodImpl(MethodImplOptions.NoInlining)]
            set => closeCommandParamter = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginNotificationClosureCountdown()
        {
            // With no timer (a timeout of zero or less), starting the countdown does nothing.
            if (null != notificationClosureTimer)
            {
                notificationClosureTimer.Start();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NotificationViewModel(string message, ICommand closeCommand = null, int autoCloseTimeoutMilliseconds = -1)
        {
            this.message = string.Empty;

            Message = message;

            CloseCommand = closeCommand;

            // Zero or negative values, including the default -1, leave no timer.
            if (0 < autoCloseTimeoutMilliseconds)
            {
                notificationClosureTimer = new Timer(autoCloseTimeoutMilliseconds);

                notificationClosureTimer.Elapsed += OnNotificationClosureTimerElapsed;
            }
        }

        string message;

        readonly Timer notificationClosureTimer;

        ICommand closeCommand;

        object closeCommandParamter;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnNotificationClosureTimerElapsed(object o, ElapsedEventArgs s)
        {
            // The timer would otherwise repeat, so stopping it here makes it fire once. Elapsed
            // runs on a thread-pool thread, so the command executes off the UI thread.
            notificationClosureTimer.Stop();

            if (CloseCommand != null)
            {
                CloseCommand.Execute(CloseCommandParamter);
            }
        }
    }
}
