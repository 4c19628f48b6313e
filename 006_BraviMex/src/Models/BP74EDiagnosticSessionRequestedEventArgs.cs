using Common.Models;
using MetadataServices;
using System;



namespace BraviMex.Models
{
    /// <summary>
    /// Event Argument for raising the Session Requested event when the user selects an ECU to see the diagnostics
    /// </summary>
    internal class BP74EDiagnosticSessionRequestedEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="node"></param>
        public BP74EDiagnosticSessionRequestedEventArgs(BP74ENode node)
        {
            // Set once here; the private setter keeps the node fixed for every handler that
            // receives this event.
            this.Node = node;
        }
        /// <summary>
        /// The Node being selected
        /// </summary>
        public BP74ENode Node { get; private set; }
    }
}
