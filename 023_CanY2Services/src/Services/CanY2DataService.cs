#region Using Directives

using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using BaseServices.Services;
using BaseServices.Models;
using System.Collections.Generic;

#endregion

namespace CanY2Services.Services
{
    /// <summary>
    /// Customized CanY2 Data Service to modify the version.
    /// </summary>
    public class CanY2DataService : DataService
    {
        #region Members

        /// <summary>
        /// Full runtime type name, taken once so every log line names the concrete class, including
        /// any subclass.
        /// </summary>
        private readonly string _className;

        #endregion

        /// <summary>
        /// Constructor - initializes a new instance of the <see cref="CanY2DataService"/> class.
        /// Initializes a new instance of the <see cref="CanY2DataService"/> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="metadataService">The metadata service.</param>
        /// <param name="unitGroup">The unit group.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanY2DataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup) : base(service, metadataService, unitGroup)
        {
            _className = GetType().FullName;
        }

        /// <summary>
        /// Initializes the specified subsystemCommServices.
        /// Initializes the specified sub system comm services.
        /// </summary>
        /// <param name="subSystemCommServices">The subsystem comm services.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            var methodName = "VscdDataService.Initialize";

            // Entry and exit write the same message, so the pair brackets the base initialization
            // in the log.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName));

            // Base initialization runs first and IsInitialized is set only after it returns, so an
            // exception from the base leaves the flag unset.
            base.Initialize(subSystemCommServices);
            IsInitialized = true;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName));
        }
    }
}
