/*
 * Declares the contracts of the connection layer: a status enum, event-argument shapes for
 * connection progress and per-system scan progress, a fault record, and two interfaces that
 * separate event listening from connection control. ConnectionService implements both interfaces,
 * so one object serves listeners and callers alike.
 */
using System.Collections.Generic;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Models;
using MetadataServices.Services.ApplicationMetadataServices;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// The values run from 0 to 4 in declaration order. Unknown's explicit 4 matches its position,
    /// so inserting a member before it would give two names the value 4.
    /// </summary>
    public enum ConnectionStatus
    {
        Connected,
        Failed,
        Disconnected,
        InProgress,
        // The state is not known.
        Unknown = 4,
    }

    public interface IConnectionStatusEventArgs
    {
        /// <summary>
        /// Status and ActiveMode are the only settable members of this shape; the rest are
        /// read-only.
        /// </summary>
        ConnectionStatus Status { get; set; }
        List<SupportedProductProperties> SupportedProductPropertiesList { get; }
        APIMetadata ApplicationMetadata { get; }
        string ActiveMode { get; set; }
        string ActiveCommType { get; }
        List<IVehicleCommunicationInterface> InstalledVCIs { get; }
        List<IVehicleSystem> SupportedSystems { get; }
        List<IVehicleSystem> InstalledSystems { get; }
    }

    public interface IVehicleSystemScanStatusEventArgs
    {
        string SystemId { get; }
        VehicleSystemScanStatus Status { get; }
        int PercentComplete { get; }
        /// <summary>
        /// Nullable, so a status update may carry no fault count.
        /// </summary>
        int? NumberOfFaults { get; }
        /// <summary>
        /// The only settable member of this shape.
        /// </summary>
        string StatusUpdateString { get; set; }
    }

    public interface ISystemFault
    {
        string Id { get; }
        string Description { get; }
        List<string> INITIAL_DTCs { get; }
        List<string> CONFIRMED_DTCs { get; }
    }

    // Used by application listeners to get event updates during the core
    // system connthat includes getting SPPs(SupportedProductProperties)
    // as well as building the systems(modules) on the SPP.
    public interface IConnectionEvents
    {
        event System.EventHandler<IConnectionStatusEventArgs>
            ConnectionStatusUpdate;

        event System.EventHandler<IVehicleSystemScanStatusEventArgs>
            VehicleSystemScanStatusChanged;
    }

    // This is used by whoever needs to establish a connection.
    public interface IConnectionService
    {
        /// <summary>
        /// This is the only event exposed to connection callers; the progress and scan events are
        /// declared on IConnectionEvents.
        /// </summary>
        event System.EventHandler<IConnectionEventArgs>
            ConnectionStatusChanged;

        void SetActiveVCI(
            IVehicleCommunicationInterface vehicleCommunicationInterface);

        List<IVehicleCommunicationInterface> GetInstalledVCIs();
        
        bool IsConnectionActive();

        /// <summary>
        /// ConnectionService implements this by delegating the id to its offline feature factory.
        /// </summary>
        IFeatureService GetOfflineFeatureService(
            string featureId);
    }
}
