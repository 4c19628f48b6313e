#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;
using EltaNia.Models;
using MetadataServices.Metadata;
using BaseServices.Services;

#endregion

namespace CanY2Services.Services.Feature
{
    /// <summary>
    /// Customized CanY2 Feature Service.
    /// </summary>
    /// <seealso cref="BaseServices.Services.FeatureService" />
    public class CanY2FeatureService : FeatureService
    {
        #region Members

        private readonly string _className;

        #endregion

        /// <summary>
        /// Constructor - initializes a new instance of the <see cref="CanY2FeatureService" /> class.
        /// </summary>
        /// <param name="featureId">The feature identifier.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanY2FeatureService(string featureId, IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            // Full runtime type name, also used as the method name in the constructor's log lines.
            _className = GetType().FullName;
            var methodName = _className;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Log))
            {
                var methodArgs = new List<Argument> { new Argument { Name = "featureId", Value = featureId, Type = "String*" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, methodArgs));
            }

            // featureId is not passed to the base constructor; it is stored here after base
            // construction, so code running in the base constructor cannot see it.
            _featureType = featureId;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName));
        }
    }
}
