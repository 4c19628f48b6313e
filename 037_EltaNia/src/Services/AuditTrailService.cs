namespace EltaNia.Services
{
    using BaseServices.Models;
    using BaseServices.Services;
    using MetadataServices.Metadata;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// Class AuditTrailService.
    /// Implements the <see cref="IAuditTrailService"/>
    /// </summary>
    /// <seealso cref="BaseServices.Services.FeatureService" />
    /// <seealso cref="IAuditTrailService" />
    public class AuditTrailService : FeatureService, IAuditTrailService
    {
        public const string FEATURETYPE = "AuditTrailDashboardViewModel";
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditTrailService"/> class.
        /// </summary>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AuditTrailService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // The feature type is set after the base constructor runs, so anything in the base
            // constructor does not see this value.
            _featureType = NexDocConstants.FeatureType_AuditTrail;
        }

        /// <summary>
        /// Reads this instance.
        /// </summary>
        /// <returns>IParameter.</returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IParameter Read()
        {
            // Always throws here; a subclass has to override this before it can be called.
            throw new NotImplementedException(NexDocConstants.Msg_SubClassedMethodOnly);
        }
        /// <summary>
        /// Gets the audit trail items.
        /// </summary>
        /// <returns>List&lt;AuditTrailItem&gt;.</returns>
        /// <exception cref="NotImplementedException"></exception>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual List<AuditTrailItem> getAuditTrailItems()
        {
            // Always throws here. Callers that hold only the base type get NotImplementedException
            // unless a subclass overrides this.
            throw new NotImplementedException(NexDocConstants.Msg_SubClassedMethodOnly);
        }


    }

    
}
