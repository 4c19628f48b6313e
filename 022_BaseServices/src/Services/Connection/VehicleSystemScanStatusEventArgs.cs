/*
 * Carries one progress update of a vehicle system scan: a status, an error code and an optional
 * list of detected systems. All three are set once by the internal constructor through private
 * setters, so code outside the class cannot reassign them. The list reference is handed out as
 * stored, and it is null whenever the caller passed none.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using CommServices.Services;

namespace BaseServices.Services.Connection
{
    internal class VehicleSystemScanStatusEventArgs : IVehicleSystemScanStatusEventArgs
    {
        private VehicleSystemScanProgressStatus mStatus;
        private List<IVehicleSystem> mDetectedSystems;
        private CommsErrorCode mErrorCode;

        /// <summary>
        /// Omitting the error code reports NoErrors, so only failure updates need to pass one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal VehicleSystemScanStatusEventArgs(VehicleSystemScanProgressStatus status, CommsErrorCode errorCode = CommsErrorCode.NoErrors, List<IVehicleSystem> detectedSystems = null)
        {
            Status = status;
            DetectedSystems = detectedSystems;
            ErrorCode = errorCode;
        }

        public VehicleSystemScanProgressStatus Status
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mStatus; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mStatus = value; }
        }

        public List<IVehicleSystem> DetectedSystems
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mDetectedSystems; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mDetectedSystems = value; }
        }

        public CommsErrorCode ErrorCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mErrorCode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mErrorCode = value; }
        }
    }
}
