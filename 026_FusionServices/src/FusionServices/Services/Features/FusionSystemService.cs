/*
 * Sets up the Fusion system service by running the base setup and then installing Fusion's feature
 * factory and data service. The working directory is passed to the base twice and is also given to
 * the factory.
 */
using CommServices.Services.Comms;
using Common.Exceptions;
using BaseServices.Models;
using BaseServices.Services;
using FusionServices.Factory;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using GTIS5Services.Services.Features;

namespace FusionServices.Services.Features
{
    public class FusionSystemService : GTIS5SystemService
    {
        public FusionSystemService(ICommService commService, string workingDir, UnitGroup unitGroup)
            : base(commService, workingDir, workingDir, unitGroup)
        {
            // Assigned after the base constructor has run, so these fields hold the Fusion
            // versions from then on.
            _featureFactory = new FusionFeatureServiceFactory(workingDir);
            // The metadata service is taken from the comm service, so this data service uses the
            // same metadata as that connection.
            _dataService = new FusionDataService(_commService, _commService.MetadataService, unitGroup);
        }
    }
}
