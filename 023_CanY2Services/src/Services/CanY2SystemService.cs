#region Using Directives

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Applications.Core;
using Common;
using Common.Models;
using CanY2Services.Factory;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;

#endregion

namespace CanY2Services.Services
{
    /// <summary>
    /// Customized CanY2 System Service as a catalyst for the creation of the System.
    /// </summary>
    public class CanY2SystemService : SystemService
    {
        #region Members

        private readonly string _className;

        #endregion

        /// <summary>
        /// Constructor - initializes a new instance of the <see cref="CanY2SystemService"/> class.
        /// Initializes a new instance of the <see cref="CanY2SystemService"/> class.
        /// This is synonymous with legacy instantiation of the System for the CAN Y2 application.
        /// </summary>
        /// <param name="commService">The comm service.</param>
        /// <param name="workingDir">The working directory.</param>
        /// <param name="unitGroup">The unit group.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CanY2SystemService(ICommService commService, string workingDir, UnitGroup unitGroup) : base(commService)
        {
            // Full runtime type name, also used as the method name in the constructor's log lines.
            _className = GetType().FullName;
            var methodName = _className;
            // The argument list is built only when Log level is enabled, so nothing is allocated
            // for it otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Log))
            {
                var methodArgs = new List<Argument> { new Argument { Name = "workingDir", Value = workingDir, Type = "String*" }, new Argument { Name = "unitGroup", Value = unitGroup, Type = "UnitGroup*" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName, methodArgs));
            }

            // Both fields are assigned after the base constructor has run, so whatever it stored
            // there is replaced. The data service is built from _commService, which relies on
            // base(commService) having set it first.
            _featureFactory = new CanY2FeatureServiceFactory(workingDir);
            _dataService = new CanY2DataService(_commService, _commService.MetadataService, unitGroup);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Log, null, _className, methodName));
        }
    }
}
