using System;
using System.Collections.Generic;
using CommServices.Services.Comms;
using Common;
using CommServices.Services.VCIs;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Interface for vehicle system
    /// </summary>
    public interface IVehicleSystem : ICloneable
    {
        /// <summary>
        /// The ID of the vehicle system.
        /// </summary>
        string Id { get; }

        /// <summary>
        /// The title of the vehicle system.
        /// </summary>
        string Title { get; }

        /// <summary>
        /// The description of the vehicle system.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Product type of the system.
        /// </summary>
        string ProductType { get; }

        /// <summary>
        /// The controller of the vehicle system.
        /// </summary>
        Controller Controller { get; }

        /// <summary>
        /// Service for the features of this system.
        /// </summary>
        ISystemService SystemService { get; }

        /// <summary>
        /// A primary system belongs under no other system.
        /// </summary>
        bool IsSystemPrimary { get; }

        /// <summary>
        /// Order in which the primary scan tries the systems, lowest first.
        /// </summary>
        int ConnectionPriority { get; }

        /// <summary>
        /// True while the system's communication is open.
        /// </summary>
        bool IsActive();

        /// <summary>
        /// Children, Parents and SubSystems link systems in the hierarchy.
        /// </summary>
        List<IVehicleSystem> Children { get; }
        /// <summary>
        /// Systems this one belongs under.
        /// </summary>
        List<IVehicleSystem> Parents { get; }
        /// <summary>
        /// Subsystems of this system.
        /// </summary>
        List<IVehicleSystem> SubSystems { get; }

        /// <summary>
        /// Hidden systems are not meant to be shown.
        /// </summary>
        bool IsHidden { get; }
        /// <summary>
        /// Whether TryRecoverSystemAsync applies to this system.
        /// </summary>
        bool IsSystemRecoverySupported { get; }
        /// <summary>
        /// Return if the system can not be communicated when not in boot manager mode
        /// </summary>
        String SystemRecoverableOn { get; }
    }
}
