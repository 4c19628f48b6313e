/*
 * Holds one progress snapshot built by ConnectionProgressHandler: the status reached, the progress
 * value and its maximum, the vehicle system being connected, the channel being scanned and an
 * optional connection result. Every setter is private, so values come only from the internal
 * constructor.
 */
using CommServices.Services.VCIs;
using System.Runtime.CompilerServices;

namespace BaseServices.Services.Connection
{
    internal class ConnectionStatusEventArgs : IConnectionStatusEventArgs
    {
        public ConnectionProgressStatus Status { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Counted in units where each channel spans 100, so the fraction done is ProgressValue /
        /// ProgressMaximumValue, e.g. 135 / 300 = 45%.
        /// </summary>
        public double ProgressValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Channel count times 100; 0 when there are no channels.
        /// </summary>
        public double ProgressMaximumValue { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        public IVehicleSystem ScanningForVehicleSystem { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Null if no channel was set before the status was raised.
        /// </summary>
        public IVCIChannel ScanningOnVCIChannel { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        /// <summary>
        /// Null unless the caller passed a result.
        /// </summary>
        public ISystemConnectionResult SystemConnectionResult { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ConnectionStatusEventArgs(ConnectionProgressStatus status, double progressValue, double progressMaximumValue,
                                           IVehicleSystem scanningForVehicleSystem, IVCIChannel scanningOnVCIChannel, ISystemConnectionResult systemConnectionResult = null)
        {
            Status = status;
            ProgressValue = progressValue;
            ProgressMaximumValue = progressMaximumValue;
            ScanningForVehicleSystem = scanningForVehicleSystem;
            ScanningOnVCIChannel = scanningOnVCIChannel;
            SystemConnectionResult = systemConnectionResult;
        }
    }
}
