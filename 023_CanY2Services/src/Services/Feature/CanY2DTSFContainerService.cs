#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;
using EltaNia.Services.DTSF;
using MetadataServices.Metadata;
using BaseServices.Services;

#endregion

namespace CanY2Services.Services.Feature
{
    /// <summary>
    /// Customized CanY2 DTSF Container Service for the CAN Y2 platform.
    /// </summary>
    /// <seealso cref="EltaNia.Services.DTSF.DTSFContainerService" />
    public class CanY2DTSFContainerService : DTSFContainerService
    {
        #region Members

        /// <summary>
        /// Full runtime type name used in this service's log lines.
        /// </summary>
        private readonly string _className;

        #endregion

        /// <summary>
        /// Constructor - initializes a new instance of the <see cref="CanY2DTSFContainerService"/> class.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanY2DTSFContainerService(string featureId, IDataService dataService,
            IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            _className = GetType().FullName;
        }

        /// <summary>
        /// Gets the service for the specified identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>The DTSF service.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDTSFService GetService(string id)
        {
            var methodName = "GetService";

            // The argument list is built only when Log level is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Log))
            {
                var methodArgs = new List<Argument> { new Argument { Name = "id", Value = id, Type = "String*" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, methodArgs));
            }

            // Only this exact id, compared ordinally and case-sensitively, gets the grid-binding
            // service; every other id gets a plain DTSFService. A new instance is created on every
            // call, so nothing is shared between calls.
            if (id == "PE_MA20G_F")
            {
                var special = new CanY2SpecialFeatureService(id, this._dataService, this._metadataService);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, returnValue: new ReturnValue() { Type = "CanY2SpecialFeatureService*", Value = special }));

                return special;
            }
            else
            {
                var service = new DTSFService(id, this._dataService, this._metadataService);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, returnValue: new ReturnValue() { Type = "DTSFService*", Value = service }));

                return service;
            }
        }
    }
}
