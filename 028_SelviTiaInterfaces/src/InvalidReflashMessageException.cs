/*
 * Reports a reflash message problem; the caller supplies the whole message text.
 */
using System;

namespace SelviTia.Interfaces
{
    public class InvalidReflashMessageException : Exception
    {
        public InvalidReflashMessageException(string message)
            : base(message)
        {

        }
    }
}
