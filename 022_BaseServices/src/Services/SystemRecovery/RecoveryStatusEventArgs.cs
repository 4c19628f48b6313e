using BaseServices.SystemRecovery;
using CommServices.Services.VCIs;

namespace BaseServices.Services.SystemRecovery
{
    /// <summary>
    /// Both properties may be null: the service raises these args before any recovery attempt has
    /// run, and with a null channel when the controller is missing.
    /// </summary>
    internal class RecoveryStatusEventArgs : IRecoveryStatusEventArgs
    {
        #region Fields
		
		#endregion

		#region Properties
		
        /// <summary>
        /// Gets the recovering on vci channel.
        /// </summary>
        public IVCIChannel RecoveringOnVCIChannel { get; private set; }

        /// <summary>
        /// Gets the system recovery result.
        /// </summary>
        public ISystemRecoveryResult SystemRecoveryResult { get; private set; }

		#endregion

		#region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="RecoveryStatusEventArgs" /> class.
        /// </summary>
        /// <param name="recoveringOnVCIChannel">The vci channel used for recovery.</param>
        /// <param name="systemRecoveryResult">The system recovery result.</param>
        internal RecoveryStatusEventArgs(IVCIChannel recoveringOnVCIChannel = null, ISystemRecoveryResult systemRecoveryResult = null)
        {
            // Stored as given, with no null check, so subscribers must handle a missing channel.
            RecoveringOnVCIChannel = recoveringOnVCIChannel;
            SystemRecoveryResult = systemRecoveryResult;
        }

		#endregion
    }
}
