using CommServices.Services.Comms;
using CommServices.Services.Gateways;
using MetadataServices.Models;
using System.Collections.Generic;

namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Maps a gateway service type key to its comms gateway service.
    /// </summary>
    public class CommsGatewayRegistry
    {
        #region Fields
        /// <summary>
        /// Dictionary of CommsGatewayService against its commsgateway type
        /// </summary>
        private readonly Dictionary<string, ICommsGatewayService> commsGatewayServices;
        #endregion

        #region Constructors
        public CommsGatewayRegistry()
        {
            this.commsGatewayServices = new Dictionary<string, ICommsGatewayService>();
        }
        #endregion

        public IVehicleSystem PrimarySystem { get; set; }

        #region Methods
        /// <summary>
        /// Adds or updates the communication service of some type
        /// </summary>
        /// <param name="gatewayServiceType">The comms service type</param>
        /// <param name="commsGatewayService">The corresponding comms service</param>
        public void AddOrUpdateGatewayService(string gatewayServiceType, ICommsGatewayService commsGatewayService)
        {
            // Adding a key that already exists overwrites the earlier service instead of throwing.
            if (this.commsGatewayServices.ContainsKey(gatewayServiceType))
            {
                this.commsGatewayServices[gatewayServiceType] = commsGatewayService;
            }
            else
            {
                this.commsGatewayServices.Add(gatewayServiceType, commsGatewayService);
            }
        }

        /// <summary>
        /// Gets the corresponding CommsGatewayService instance of the given 
        /// CommunicationGatewayType
        /// </summary>
        /// <param name="gatewayServiceType">The CommunicationGatewayType to lookup</param>
        /// <returns>The instance of the CommsGatewayService</returns>
        public ICommsGatewayService GetGatewayService(string gatewayServiceType)
        {
            // A stored null service is treated the same as a missing key.
            if (commsGatewayServices.TryGetValue(gatewayServiceType, out var commsGatewayService) && commsGatewayService != null)
            {
                // The gateway system name is looked up programmatically, so it must be assigned
                // after the system is identified but before it is downloaded and initialized.
                // Value should be the system title.
                commsGatewayService.GatewaySystemName = PrimarySystem?.Title;
                return commsGatewayService;
            }

            return null;
        }

        /// <summary>
        /// Gets the dctionary of all comms gateway services
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, ICommsGatewayService> GetAllGatewayServices()
        {
            // The live dictionary is returned, so changes made by the caller alter this registry.
            return this.commsGatewayServices;
        }

        /// <summary>
        /// Gets the CommsGatewayService corresponding to the CommunicationGateway
        /// that leads to a specific Controller.
        /// </summary>
        /// <param name="controller">The controller for which the CommsGatewayService
        /// should be returned.</param>
        /// <returns>The CommsGatewayService that is required to communicate with
        /// the controller.</returns>
        public ICommsGatewayService GetCommsGatewayService(Controller controller)
        {
            if (controller?.CommunicationGateways != null && PrimarySystem != null)
            {
                // Only the first category of the primary system is matched, and PrimarySystem must
                // be a VehicleSystem.
                var systemcategory = (PrimarySystem as VehicleSystem).SystemCategories[0];

                foreach (CommunicationGateway commGtWay in controller.CommunicationGateways)
                {
                    // The first gateway whose type matches wins; its Value is the registry key.
                    if (commGtWay.Type.Equals(systemcategory))
                    {
                        return GetGatewayService(commGtWay.Value);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The communication service that talks to the vehicle through the given gateway.
        /// </summary>
        public ICommService GetGatewayCommService(ICommsGatewayService commsGatewayService)
        {
            return commsGatewayService?.VehicleCommService;
        }
        #endregion
    }
}
