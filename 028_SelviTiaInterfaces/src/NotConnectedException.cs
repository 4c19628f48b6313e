using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Exception thrown when a call is made before calling Connect().
    /// </summary>
    public class NotConnectedException : Exception
    {
        /// <summary>
        /// The message is fixed, so this type carries no detail about which call was made too
        /// early.
        /// </summary>
        public NotConnectedException()
            : base("Not connected to a module.")
        {

        }
    }
}
