using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Thrown when a call is made to connect but an unrecoverable connection
    /// cannot be established (e.g., if the message queue is full or the protocol
    /// can't be found).
    /// </summary>
    public class UnableToConnectException : Exception
    {
        /// <summary>
        /// Template with four slots: tool address, ECU address, access level and reason, filled in
        /// that order.
        /// </summary>
        private string _Message = "Unable to connect to the module using\n toolAddress={0}, ecuAddress={1}, accessLevel={2}\n\nReason:\n {3}";

        public UnableToConnectException(int toolAddress, int ecuAddress, int accessLevel, string Reason)
            : base()
        {
            // The integers are written in decimal, e.g. toolAddress=249 prints as "249".
            _Message = string.Format(_Message, toolAddress, ecuAddress, accessLevel, Reason);
        }

        public override string Message
        {
            get { return _Message; }
        }

    }
}
