using System;
using System.Collections.Generic;
using Enums = CommServices.Services.Comms;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Clone returns object, so callers must cast the result back to VehicleSystem or
    /// IVehicleSystem.
    /// </summary>
    internal class VehicleSystem : IVehicleSystem, ICloneable
    {

        #region Constructors

        /// <summary>
        /// Create a new instance
        /// </summary>
        internal VehicleSystem()
        {
            // Every list starts empty rather than null, so callers and Clone can enumerate or copy
            // them without null checks. Clone relies on this, since the List copy constructor
            // throws on a null source; a list set to null later through a setter makes Clone
            // throw.
            this.Children = new List<IVehicleSystem>();
            this.Parents = new List<IVehicleSystem>();
            this.SubSystems = new List<IVehicleSystem>();
            // ParentSystemIds holds identifiers as strings and is filled independently of Parents,
            // so nothing here keeps the two lists the same length or in step.
            this.ParentSystemIds = new List<string>();
            this.SystemCategories = new List<string>();
        }

        #endregion

        #region Construction

        /// <summary>
        /// Get or set the unique identifier of the system
        /// </summary>
        public string Id
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get or set the title of the system
        /// </summary>
        public string Title
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get or set the description of the system
        /// </summary>
        public string Description
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get or set the product type
        /// </summary>
        public string ProductType
        {
            get;

            internal set;
        }

        
        /// <summary>
        /// Get or set the controller of the system
        /// </summary>
        public Enums.Controller Controller
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get or set the child systems
        /// </summary>
        public List<IVehicleSystem> Children
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get or set the parent systems
        /// </summary>
        public List<IVehicleSystem> Parents
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get a list of actively connected sub systems
        /// </summary>
        public List<IVehicleSystem> SubSystems
        {
            get;

            internal set;
        }

        /// <summary>
        /// Get or set list of parent system identitifers
        /// </summary>
        public List<string> ParentSystemIds
        {
            // Unlike the identity and relationship properties, this setter is public, so any
            // caller can replace the whole list, including with null.
            get;

            set;
        }

        /// <summary>
        /// Get or set system search categories
        /// </summary>
        internal List<string> SystemCategories
        {
            get;

            set;
        }

        /// <summary>
        /// Get or set the system type
        /// </summary>
        internal string SystemType
        {
            // SystemType and SystemCategories are internal, so they are reachable only through the
            // concrete class within this assembly; Clone still copies them.
            get;

            set;
        }

        /// <summary>
        /// Get or set the system service
        /// </summary>
        public ISystemService SystemService
        {
            get;

            set;
        }

        public bool IsSystemPrimary => ParentSystemIds.Count == 0;

        public int ConnectionPriority { get; set; }

        public bool IsActive() => SystemService?.CommService?.IsConnected == true;

        /// <summary>
        /// Get a value to indicate whether the system is hidden
        /// </summary>
        public bool IsHidden 
        {
            get;

            set;
        }


        /// <summary>
        /// Get a value to indicate whetherthe system supports the offline simulator
        /// </summary>
        public bool SupportsSimulator
        {
            get;

            set;
        }


        /// <summary>
        /// Get or set the connection mode to use for sub system connections
        /// </summary>
        public string SubSystemConnectionMode
        {
            get;

            set;
        }


        /// <summary>
        /// Get a value to indicate whether the system supports recovery
        /// </summary>
        public bool IsSystemRecoverySupported
        {
            get;

            set;
        }


        /// <summary>
        /// Get the system on which the recoverable actions would occur
        /// </summary>
        public string SystemRecoverableOn
        {
            get;

            set;
        }

        #endregion



        #region Methods

        /// <summary>
        /// Get a copy of the system
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // Shallow copy: the five lists are new instances, so adding to or removing from a list
            // on the copy leaves the source's lists unchanged. The IVehicleSystem entries
            // themselves and the SystemService reference are shared, so changes made through them
            // show on both objects.
            return new VehicleSystem()
            {
                Id = this.Id,
                Title  = this.Title,
                Description = this.Description,
                ProductType = this.ProductType,
                Controller = this.Controller,
                Children = new List<IVehicleSystem>(this.Children),
                Parents = new List<IVehicleSystem>(this.Parents),
                SubSystems = new List<IVehicleSystem>(this.SubSystems),
                SystemCategories = new List<string>(this.SystemCategories),
                ParentSystemIds = new List<string>(this.ParentSystemIds),
                SystemType = this.SystemType,
                SystemService = this.SystemService,
                IsHidden = this.IsHidden,
                SupportsSimulator = this.SupportsSimulator,
                SubSystemConnectionMode = this.SubSystemConnectionMode,
                IsSystemRecoverySupported = this.IsSystemRecoverySupported,
                SystemRecoverableOn = this.SystemRecoverableOn
            };
        }




        #endregion

    }
}
