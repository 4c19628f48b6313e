using System;

namespace Torlalor.UpdateManager.UpdateProcess
{
    /// <summary>
	/// Self update restart required event arguments (required by UpdateProcess)
	/// Defines event data associated with this event.
	/// </summary>
    public class SelfUpdateRestartRequiredStatusEventArgs : EventArgs
    {
        #region SelfUpdateRestartRequiredStatusEventArgs - Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="forceExit">if the Update Manager needs to be closed (true if a self update finished successfully)</param>
        public SelfUpdateRestartRequiredStatusEventArgs(bool forceExit)
        {
            // Settable after construction, so a handler may change whether the Update Manager must
            // close.
            ForceExit = forceExit;
        }

        #endregion

        #region SelfUpdateRestartRequiredStatusEventArgs - Public Properties

        /// <summary>
        /// Gets if the Update Manager needs to be closed (true if a self update finished successfully)
        /// </summary>
        public bool ForceExit { get; set; }

        #endregion
    }
}
