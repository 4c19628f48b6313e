/*
 * Assembles the system's services from one comm service. These are a feature factory for the
 * working directory, a system metadata service for the base directory, and a data service that
 * shares the comm service and its metadata service.
 */
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using NexusServices.Factory;

namespace NexusServices.Services
{
    public class NexusSystemService : SystemService
    {
        private string _className;

        /// <summary>
        /// Relies on _commService being available once the base constructor returns, since the
        /// metadata and data services both read _commService.MetadataService.
        /// </summary>
        public NexusSystemService(ICommService commService, string workingDir, string baseDir, UnitGroup unitGroup) : base(commService)
        {
            _className = "NexusSystemService";

            string methodName = "NexusSystemService";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                System.Collections.Generic.List<Common.Models.Argument> arguments = new System.Collections.Generic.List<Common.Models.Argument>();
                arguments.Add(new Common.Models.Argument { Name = "workingDir", Value = workingDir, Type = "string" });
                arguments.Add(new Common.Models.Argument { Name = "baseDir", Value = baseDir, Type = "string" });
                arguments.Add(new Common.Models.Argument { Name = "unitGroup", Value = unitGroup, Type = "UnitGroup" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, methodName, arguments, null, null), LogLevel.VERBOSE);
            }

            // The factory caches one service per feature id, so features obtained through it
            // persist for this system service's lifetime.
            _featureFactory = new NexusFeatureServiceFactory(workingDir);

            NexusSystemMetadataService systemMetadataService = new NexusSystemMetadataService(baseDir, _commService.MetadataService);

            // The data service uses the same comm service as the base class, so its reads go
            // through the same connection.
            _dataService = new NexusDataService(_commService, _commService.MetadataService, unitGroup, systemMetadataService);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, null, null), LogLevel.VERBOSE);
        }

    }
}
