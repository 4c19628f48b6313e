/*
 * Builds the system service for this unit. The base is given the comm service, then a feature
 * factory for the working directory and a CCU1DataService are set up. The data service takes the
 * comm service's metadata service and the given unit group.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using FeatureFactories;

namespace CCU1Services.Services
{
    public class CCU1SystemService : SystemService
    {
        private string _className;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CCU1SystemService(ICommService commService, string workingDir, UnitGroup unitGroup) : base(commService)
        {
            // The constructor's own name serves as funcName in both log messages.
            string funcName = nameof(CCU1SystemService);

            if(MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                List<Argument> arguments = new List<Argument>();

                arguments.Add(new Argument { Name = "workingDir", Value = workingDir, Type = "string" });
                arguments.Add(new Argument { Name = "unitGroup", Value = unitGroup, Type = "UnitGroup" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Attempting to create system service", _className, funcName, arguments, null, null), LogLevel.DBG);
            }

            _className = nameof(CCU1SystemService);

            _featureFactory = new ServiceFeatureFactory(workingDir);
            // Reads _commService, the inherited field, rather than the commService argument. Its
            // MetadataService supplies the data service's metadata.
            _dataService = new CCU1DataService(_commService, _commService.MetadataService, unitGroup);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Successfully created system service", _className, funcName, null, null, null), LogLevel.DBG);
        }
    }
}
