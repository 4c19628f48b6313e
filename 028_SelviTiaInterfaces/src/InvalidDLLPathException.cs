/*
 * Reports a failed library initialisation from a DLL path, with the reason placed inside a fixed
 * message.
 */
using System;

namespace SelviTia.Interfaces
{
    public class InvalidDLLPathException : Exception
    {
        private string _Message = "Unable to initialize the library with the dll path provide (reason: {0}).";

        public InvalidDLLPathException(string Reason)
            : base()
        {
            // The base message stays default, so Message is overridden to return this formatted
            // text.
            _Message = string.Format(_Message, Reason);
        }

        public override string Message
        {
            get { return _Message; }
        }
    }
}
