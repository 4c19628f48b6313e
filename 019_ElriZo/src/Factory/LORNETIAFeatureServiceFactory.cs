/*
 * Creates and caches feature services for the LORNETIA system, keyed by feature id. Get checks its
 * three arguments, then, while holding a lock on the cache, returns the service already stored for
 * that id or builds one of three known kinds, stores it and returns it. Because the cache is
 * checked first, the data and metadata services passed on later calls for the same id are ignored,
 * and the first call's services stay in use.
 */
using EltaNia.Services;
using BaseServices.Factory;
using BaseServices.Services;
using Common.Exceptions;
using MetadataServices.Metadata;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ElriZo.Factory
{
    public class LORNETIAFeatureServiceFactory : BaseFeatureFactory
    {
        #region Fields

        /// <summary>
        /// Cache shared by every Get call on this instance, guarded by locking the dictionary
        /// itself; it holds one service per feature id and nothing is ever removed.
        /// </summary>
        private Dictionary<string, IFeatureService> _featureServices = new Dictionary<string, IFeatureService>();
        private string _serviceName = nameof(LORNETIAFeatureServiceFactory);

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LORNETIAFeatureServiceFactory(string workingDir)
            : base(workingDir)
        {
        }

        #endregion

        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            if (string.IsNullOrEmpty(featureId))
            {
                throw new DiagnosticException(DiagnosticErrorCodes.BadArgument, "<featureId> cannot be null or empty");
            }

            if (dataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.BadArgument, "<dataService> cannot be null or empty");
            }

            if (metadataService == null)
            {
                throw new DiagnosticException(DiagnosticErrorCodes.BadArgument, "<metadataService> cannot be null or empty");
            }

            IFeatureService featureService = null;
            // Lookup and insertion happen in one locked block, so two threads asking for the same
            // new id cannot both create a service, which would make Add throw on the duplicate
            // key.
            lock (_featureServices)
            {
                if (!_featureServices.TryGetValue(featureId, out featureService))
                {
                    if (featureId == FeatureIds.DataPlate)
                    {
                        featureService = new DataplateService(dataService, metadataService);
                    }
                    else if (featureId == FeatureIds.DiagnosticTroubleCodes)
                    {
                        featureService = new DTCService(dataService, metadataService);
                    }
                    else if (featureId == AcceleraSpeedEcuCalibrationService.EcuCalibrationFeatureId)
                    {
                        // Only this service takes the working directory, which is inherited from
                        // the base factory.
                        featureService = new AcceleraSpeedEcuCalibrationService(_workingDirectory, dataService, metadataService);
                    }
                    else
                    {
                        // An unknown id throws inside the lock, so nothing is cached for it.
                        throw new DiagnosticException("Invalid feature id: " + featureId);
                    }

                    if (featureService != null)
                    {
                        _featureServices.Add(featureId, featureService);
                    }
                }
            }
            return featureService;
        }
        #endregion
    }
}
