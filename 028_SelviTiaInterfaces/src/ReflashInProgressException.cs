using System;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Thrown when an action is attempted that isn't valid while a reflash session is in progress.
    /// E.g., Calling Reflash() while there is a reflash already being performed.
    /// </summary>
    public class ReflashInProgressException : Exception
    {
        /// <summary>
        /// Fixed text returned by the Message override; the base message is never used.
        /// </summary>
        private string _Message = "A reflash session is in progress.";

        public ReflashInProgressException()
        : base()
        {

        }

        /// <summary>
        /// Returning _Message here means every instance reads the same, whatever the state of the
        /// session.
        /// </summary>
        public override string Message
        {
            get { return _Message; }
        }

    }
}
