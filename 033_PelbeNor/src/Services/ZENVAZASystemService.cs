/*
 * Builds the system service for this product line. It passes the comm service to the base
 * SystemService and then installs product-specific collaborators. These are a feature-service
 * factory rooted at the working directory and a data service that shares the comm service and its
 * metadata service. The constructor is the only member, so all other behaviour comes from the base
 * class.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.Generic;
using Common;
using Common.Models;
using Applications.Core;
using BaseServices.Models;
using CommServices.Services.Comms;
using BaseServices.Services;
using PelbeNor.Factory;

namespace PelbeNor.Services
{
    public class ZENVAZASystemService : SystemService
    {
        private string _className;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ZENVAZASystemService(ICommService commService, string workingDir, UnitGroup unitGroup)
            : base(commService)
        {
            string methodName = "public ZENVAZASystemService(ICommService commService, string workingDir, UnitGroup unitGroup)";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_TRACE))
            {
                List<Argument> inputArgs = new List<Argument>();
                inputArgs.Add(new Argument { Name = "workingDir", Value = workingDir, Type = "string" });
                inputArgs.Add(new Argument { Name = "unitGroup", Value = unitGroup, Type = "UnitGroup" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Enter", _className, methodName, inputArgs, null, null), LogLevel.L6_TRACE);
            }
            // From here on, trace messages carry the full constructor signature as their class
            // name.
            _className = methodName;
            // workingDir is used only here, to root the feature factory.
            _featureFactory = new ZENVAZAFeatureServiceFactory(workingDir);
            // Reads the inherited _commService rather than the parameter; the base constructor
            // runs before this body.
            _dataService = new ZENVAZADataService(_commService, _commService.MetadataService, unitGroup);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_TRACE, "Exit", _className, methodName, null, null, null), LogLevel.L6_TRACE);
        }
    }
}
