using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Encapsulated information about a message sent by any class to the user.
    /// </summary>
    public class MessageEventArgs : EventArgs
    {
        /// <summary>
        /// The message to sent to the user.
        /// </summary>
        public string Message { get; protected set; }

        /// <summary>
        /// The severity of the message.
        /// </summary>
        public Severity MessageSeverity { get; protected set; }

        /// <summary>
        /// Init new instance.
        /// </summary>
        /// <param name="UserMessage"></param>
        /// <param name="severity"></param>
        public MessageEventArgs(string UserMessage, Severity severity)
            : base()
        {
            // The setters are protected so that subclasses such as ReflashEventArgs can replace
            // the text and severity after construction.
            Message = UserMessage;
            MessageSeverity = severity;
        }
    }
}
