using System.Collections.Generic;
using CommServices.Services;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// The event arguments sent to the subscriber of IVehicleSystemScanStatus.StatusChanged event.
    /// </summary>

    public interface IVehicleSystemScanStatusEventArgs
    {
        /// <summary>
        /// Current scan stage.
        /// </summary>
        VehicleSystemScanProgressStatus Status { get; }
       
        /// <summary>
        /// Systems detected so far in the scan.
        /// </summary>
        List<IVehicleSystem> DetectedSystems { get; }

        /// <summary>
        /// Comms error code of the scan.
        /// </summary>
        CommsErrorCode ErrorCode { get; }
    }

    /// <summary>
    /// Whole-vehicle scan stages come first, then individual-system scan stages, then end states.
    /// </summary>
    public enum VehicleSystemScanProgressStatus
    {
        /// <summary>
        /// No scan is running.
        /// </summary>
        NotScanning,
        
        /// <summary>
        /// A whole-vehicle scan has started.
        /// </summary>
        ScanningVehicleSystemStarted,
        /// <summary>
        /// A whole-vehicle scan is running.
        /// </summary>
        ScanningVehicleSystemInProgress,
        /// <summary>
        /// A system was detected.
        /// </summary>
        VehicleSystemDetected,
        /// <summary>
        /// A system was found in boot state, which may call for recovery.
        /// </summary>
        VehicleSystemDetectedInBootState,
        /// <summary>
        /// No system was detected.
        /// </summary>
        NoVehicleSystemDetected,

        /// <summary>
        /// A scan of one system has started.
        /// </summary>
        ScanningIndividualSystemStarted,
        /// <summary>
        /// A scan of one system is running.
        /// </summary>
        ScanningIndividualSystemInProgress,
        /// <summary>
        /// The individual system was detected.
        /// </summary>
        IndividualVehicleSystemDetected,
        /// <summary>
        /// The individual system was not detected.
        /// </summary>
        NoIndividualSystemDetected,

        /// <summary>
        /// Spelling is as defined; callers refer to these names.
        /// </summary>
        ScannigAborted,
        /// <summary>
        /// The scan finished.
        /// </summary>
        ScannigFinished,
        /// <summary>
        /// The scan failed.
        /// </summary>
        ScanningFailed,
        // States the parts report that none of the above stands for.
        CloudConnectionFailed = 13, CloudConnectionInProgress = 14, CloudConnectionSucceeded = 15, IndividualSystemScanCompletedInProgressFalse = 16, IndividualSystemScanCompletedInProgressTrue = 17, ModuleConnectionFailed = 18,
        // Other names the parts use for the values above.
        NoIndividualSystemFound = NoIndividualSystemDetected, NoSystemFound = NoVehicleSystemDetected, RequestAborted = ScannigAborted, ScanningVehicleSystemStarts = ScanningVehicleSystemStarted, None = NotScanning, SystemScanCompleted = ScannigFinished,
    }
}
