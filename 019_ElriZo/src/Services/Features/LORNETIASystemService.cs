/*
 * Sets up the LORNETIA system service on top of GTIS5SystemService. After the base constructor
 * runs, it swaps in the LORNETIA feature factory and data service, so feature lookups and data
 * reads use LORNETIA types. The constructor logs its arguments when debug logging is enabled and
 * writes a second log entry on exit.
 */
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using GTIS5Services.Services.Features;
using ElriZo.Factory;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ElriZo.Services.Features
{
    public class LORNETIASystemService : GTIS5SystemService
    {
        #region Fields

        private string _serviceName = nameof(LORNETIASystemService);

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LORNETIASystemService(ICommService commService, string workingDir, UnitGroup unitGroup)
            : base(commService, workingDir, workingDir, unitGroup)
        {
            string methodName = nameof(LORNETIASystemService);

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var arguments = new List<Argument>() {
                    new Argument(){ Name = "workingDir", Value = workingDir, Type = nameof(String) },
                    new Argument(){ Name = "unitGroup", Value = unitGroup, Type = nameof(UnitGroup) },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, msg: string.Empty, className: _serviceName, methodName: methodName, argList: arguments), Applications.Core.LogLevel.DEBUG);
            }

            // These assignments replace whatever the base constructor set. The data service is
            // built from the base's _commService and its MetadataService, so it must be created
            // after base construction.
            _featureFactory = new LORNETIAFeatureServiceFactory(workingDir);
            _dataService = new LORNETIADataService(_commService, _commService.MetadataService, unitGroup);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, msg: string.Empty, className: _serviceName, methodName: methodName), Applications.Core.LogLevel.DEBUG);
        }

        #endregion
    }
}
