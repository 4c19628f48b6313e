using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BaseServices.Services.ECUFlashing.ECUFlashServices;
using BaseServices.Services.SystemRecovery;
using BaseServices.SystemRecovery;
using CommServices.Services;
using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using CommServices.Services.VCIs;
using Common;
using Common.Models;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// The interface that defines the service for connecting to the controller.
    /// </summary>
    public interface IConnectionService
    {
        /// <summary>
        /// Event which is raised when the status of the connection changed.
        /// </summary>
        event EventHandler<IConnectionStatusEventArgs> ConnectionStatusUpdate;

        /// <summary>
        /// Event which is raised when connection service finds new Systems attached to @p VehicleCommunicationInterface
        /// </summary>
        event EventHandler<IVehicleSystemScanStatusEventArgs> VehicleSystemScanStatusChanged;

        /// <summary>
        /// Event which is raised when the connection status have chnged.
        /// </summary>
        event EventHandler<IConnectionEventArgs> ConnectionStatusChanged;

        /// <summary>
        /// Raised as recovery progresses in TryRecoverSystemAsync.
        /// </summary>
        event EventHandler<IRecoveryStatusEventArgs> RecoveryStatusUpdated;

        /// <summary>
        /// Get the attached vehicle communication interfaces
        /// </summary>
        /// <returns> An array of List<IVehicleCommunicationInterface></returns>
        List<IVehicleCommunicationInterface> GetInstalledVCIs();

        /// <summary>
        /// Sets the active VCI to the supplied one. This should be invoked after GetInstalledVCIs api is invoked. The connection service automatically chooses the VCI with the first priority
        /// if this method is not called, or if new VCI is attached or any other VCI was detached.
        /// </summary>
        /// <param name="vehicleCommunicationInterface"></param>
        void SetActiveVCI(IVehicleCommunicationInterface vehicleCommunicationInterface);

        /// <summary>
        /// Gets list of vehicle systems, which are following/designed for given commType. 
        /// Note: Listed systems may/maynot be connected. Use ScanSystemIdentifier API to determine connected systems
        /// </summary>
        /// <param name="commType"></param>
        /// <returns></returns>
        List<IVehicleSystem> GetAllSupportedSystems(CommType commType);

        /// <summary>
        /// Scans entire CommInterface to determine connected systems
        /// </summary>
        Task ScanVehicleSystemAsync(CommType commType, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Connects the given Vehicle System. It also triggers Identification for the system. 
        /// we can rely on the ISystemConnectionResult.isSuccess flag to determine if the system got connected successfully. Event is not reliable because of 
        /// multiple yield return ( await ) operations
        /// </summary>
        /// <param name="system"></param>
        /// <returns>Successfully connected system link</returns>
        Task<ISystemConnectionResult> ConnectSystemAsync(IVehicleSystem system, bool connectThroughGateway, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Attempts to recover the system. This will either request boot manager or reflash the system to recover it
        /// </summary>
        /// <param name="system"></param>
        /// <returns></returns>
        Task<ISystemRecoveryResult> TryRecoverSystemAsync(IVehicleSystem system, CancellationToken cancellationToken = default);

        /// <summary>
        /// Disconnects the given system, if it is already connected.
        /// </summary>
        /// <param name="vehicleSystem"></param>
        void DisconnectSystem(IVehicleSystem vehicleSystem);

        /// <summary>
        /// Gets the offline feature service (if already loaded). This will be failed, if called before ConnectSystemAsync api is invoked.
        /// </summary>
        /// <param name="featureId"></param>
        /// <returns></returns>
        IFeatureService GetOfflineFeatureService(String featureId);

        /// <summary>
        /// Gets the flash service which is associated with currently connected system. The function will attempt to create new instance 
        /// if offline feature service is not yet initialized (when system is NOT in connected state). 
        /// Throws exception if failed to create offline feature service.
        /// </summary>
        /// <param name="system"></param>
        /// <returns></returns>
        Task<IECUFlashService> GetFlashService(IVehicleSystem system, bool connectThroughGateway, CancellationToken cancellationToken = default(CancellationToken));

        /// <summary>
        /// Is the connection service connected to any Vehicle system.
        /// </summary>
        /// <returns></returns>
        bool IsConnectionActive();

        /// <summary>
        /// Adds or Updates new comms gateway service.
        /// </summary>
        /// <param name="gatewayServiceType"></param>
        /// <param name="commsGatewayService"></param>
        void AddOrUpdateGatewayService(string gatewayServiceType, ICommsGatewayService commsGatewayService);

    }

    /// <summary>
    /// The event arguments sent to the subscriber of IConnectionService.ConnectionStatusChanged event.
    /// </summary>
    public interface IConnectionStatusEventArgs
    {
        /// <summary>
        /// Current stage of scanning, identifying or connecting.
        /// </summary>
        ConnectionProgressStatus Status { get; }

        /// <summary>
        /// Progress runs from 0 to ProgressMaximumValue.
        /// </summary>
        double ProgressValue { get; }

        /// <summary>
        /// Upper bound for ProgressValue.
        /// </summary>
        double ProgressMaximumValue { get; }

        /// <summary>
        /// System being scanned for at the time of the event.
        /// </summary>
        IVehicleSystem ScanningForVehicleSystem { get; }

        /// <summary>
        /// Channel on which the scan is running.
        /// </summary>
        IVCIChannel ScanningOnVCIChannel { get; }

        /// <summary>
        /// Connection result once the connection stage has finished.
        /// </summary>
        ISystemConnectionResult SystemConnectionResult { get; }
    }

    /// <summary>
    /// Stages move from initialization through scanning and identification to connection.
    /// </summary>
    public enum ConnectionProgressStatus
    {
        /// <summary>
        /// Stage before the service is initialized.
        /// </summary>
        NotInitialized,
        /// <summary>
        /// Stage after initialization.
        /// </summary>
        Initialized,

        /// <summary>
        /// Stage while scanning for systems.
        /// </summary>
        Scanning,

        /// <summary>
        /// Stage while identifying a system.
        /// </summary>
        Identifying,
        /// <summary>
        /// Identification succeeded.
        /// </summary>
        Identified,
        /// <summary>
        /// Identification failed.
        /// </summary>
        IdentificationFailed,

        /// <summary>
        /// Stage while connecting.
        /// </summary>
        Connecting,
        /// <summary>
        /// Connection succeeded.
        /// </summary>
        Connected,
        /// <summary>
        /// Connection failed.
        /// </summary>
        FailedToConnect,
        /// <summary>
        /// Connection request was aborted.
        /// </summary>
        ConnectionRequestAborted,
        // Other names the parts use for the values above.
        CancelRequested = ConnectionRequestAborted, SystemFound = Identifying, ConnectionFailed = FailedToConnect, ScanningForResponse = Scanning, VehicleSystemIdentificationFailed = IdentificationFailed, VehicleSystemIdentified = Identified,
    }
}
