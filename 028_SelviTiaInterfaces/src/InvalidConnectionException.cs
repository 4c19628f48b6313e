using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Throwns when the user attempts to use library functions without establishing
    /// a module connection.
    /// </summary>
    public class InvalidConnectionException : Exception
    {
        /// <summary>
        /// Message is overridden to return this fixed text, so the text passed to the base
        /// constructor is never seen.
        /// </summary>
        private string _Message = "Method isn't available until a successful connection is established to the module.  Use the Connect() method to establish a connection.";
        public InvalidConnectionException()
            : base()
        {

        }

        /// <summary>
        /// The override ignores the base message, so this exception always reports the same text.
        /// </summary>
        public override string Message
        {
            get { return _Message; }
        }
    }
}
