using BaseServices.Models;
using System;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.ECUFlashing.Events
{
    /// <summary>
    /// Represents the event raised by the base reflash service.
    /// </summary>
    public class ReflashEvent : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReflashEvent"/> class.
        /// </summary>
        /// <param name="eventType">The event type.</param>
        [MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ReflashEvent(ReflashEventType eventType)
        {
            // The event carries nothing besides its type.
            EventType = eventType;
        }

        /// <summary>
        /// Gets the event type.
        /// </summary>
        public ReflashEventType EventType { get; }
    }
}
