using System;
using System.Windows.Threading;

namespace Applications.Core
{
    /// <summary>
    /// Represents a wrapper class for default UI Dispatcher implementation provided by a WPF framework.
    /// It handles dispatched messages to be processed by UI layer.
    /// </summary>
    public class WPFDispatcher : IDispatcher
    {
        /// <inheritdoc />
        /// <summary>
        /// Notifies observers of the change of a value of a <see cref="P:Applications.Core.WPFDispatcher.CurrentDispatcher" /> property.
        /// </summary>
        public event EventHandler CurrentDispatcherChanged;

        Dispatcher currentDispatcher;
        /// <summary>
        /// Instance of a WPF default dispatcher <see cref="Dispatcher"/>.
        /// </summary>
        public Dispatcher CurrentDispatcher
        {
            get
            {
                return this.currentDispatcher;
            }
            set
            {
                this.currentDispatcher = value;
                // This is raised on every assignment, including null and the same instance, and it
                // runs after the field is updated so handlers read the new value.
                this.CurrentDispatcherChanged(this, new EventArgs());
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// It dispatches a task to be run on a <see cref="P:Applications.Core.WPFDispatcher.CurrentDispatcher" /> property.
        /// </summary>
        public void Invoke(Action action)
        {
            // With no dispatcher set, the action is dropped silently instead of running on the
            // calling thread.
            if (this.CurrentDispatcher != null)
            {
                // Dispatcher.Invoke runs the action synchronously and blocks the caller until the
                // UI thread finishes it.
                this.CurrentDispatcher.Invoke(action);
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public WPFDispatcher()
        {
            // A no-op subscriber keeps the event non-null, so the setter can raise it without a
            // check.
            this.CurrentDispatcherChanged += delegate {};
        }

       
    }
}
