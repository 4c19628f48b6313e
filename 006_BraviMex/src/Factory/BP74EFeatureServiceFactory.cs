using System.Collections.Generic;
using BaseServices.Factory;
using BaseServices.Services;
using BraviMex.Services.Feature;
using MetadataServices.Metadata;

namespace BraviMex.Factory
{
	/// <summary>
	/// Maps a feature id to the service that handles it.
	/// </summary>
	class BP74EFeatureServiceFactory : BaseFeatureFactory
	{
		// Holds the services that have been registered
		private readonly Dictionary<string, IFeatureService> registeredServices;


		public BP74EFeatureServiceFactory(string workingDir) : base(workingDir)
		{
			// Create the dynamic feature service
			this.registeredServices = new Dictionary<string, IFeatureService>();
		}// Constructor


		/// <summary>
		/// A service already registered under the id is returned before any new one is built. Ids
		/// match case-sensitively, both in the dictionary and in the switch.
		/// </summary>
		public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
		{

			// Check if the service has already been registered
			if (registeredServices.ContainsKey(featureId))
			{
				// Return the existing service rather than creating it again
				return registeredServices[featureId];
			}

			// Switch based on the service id incoming
			switch (featureId)
			{
				// Each case builds a new instance on every call.
				case "BP74E_DL3DTC_SVC":
					// Return the BP74EDL3DTCService
					return new BP74EDL3DTCService(featureId, dataService, metadataService);

				case "BP74E_DL5INFO_SVC":
					// Return the DL5LIBINFOService
					return new DL5LIBINFOService(featureId, dataService, metadataService);

				// Firmware update and bootloader update are separate ids with separate services.
				case "BP74E_FWUpdate_SVC":
					// Return the service
					return new BP74EFWUpdateService(featureId, dataService, metadataService);

				case "BP74E_BLUpdate_SVC":
					// Return the service
					return new BP74EBLUpdateService(featureId, dataService, metadataService);

				case "BP74E_LOGGRAPH_SVC":
					// Return the BP74ELogGraphService
					return new BP74ELogGraphService(featureId, dataService, metadataService);

				// Unknown ids get the generic feature service rather than an error.
				default:
					// Return the BP74EFeatureService
					return new BP74EFeatureService(featureId, dataService, metadataService);
			}

		}// Method Get

	}// Class BP74EFeatureServiceFactory
}// Namespace BraviMex.Factory
