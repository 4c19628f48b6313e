using System;
using Common;

namespace EvsaNia.Common
{
    /// <summary>
    /// Post reflash event args.
    /// </summary>
    public sealed class PostReflashEventArgs : EventArgs
    {
        /// <summary>
        /// Getter for the previous run location.
        /// </summary>
        public RunLocation PreviousRunLocation { get; }

        /// <summary>
        /// Getter for the string name of the new system we detected.
        /// </summary>
        public string NewDetectedSystem { get; }

        /// <summary>
        /// Constructor for post reflash event arguements.
        /// </summary>
        /// <param name="runLocation">Run location where the efro was called from.</param>
        /// <param name="newSystem">Name of the new system detected after the reflash.</param>
        public PostReflashEventArgs(RunLocation runLocation, string newSystem)
        {
            // Both values are stored as given, with no null check.
            PreviousRunLocation = runLocation;
            NewDetectedSystem = newSystem;
        }
    }
}
