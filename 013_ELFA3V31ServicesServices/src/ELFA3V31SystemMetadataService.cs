/*
 * Holds a single work-order database service created from a directory path and hands that same
 * instance to callers. The constructor logs its start, with the directory as an argument, only
 * when high-verbose debug logging is on. It then builds the WorkOrderDBService and logs its end.
 * GetWorkOrderDBService does no work beyond logging and returns the stored instance, so every
 * caller shares one database service object.
 */
using EltaNia.Services.Metadata;
using CommServices.Services.Vehicle;
using MetadataServices.Metadata;
using MetadataServices.Services;
using System.Runtime.CompilerServices;
using Common;
using Applications.Core;
using Common.Models;
using System.Collections.Generic;

namespace ELFA3_V3_1Services.Services
{
    class ELFA3V31SystemMetadataService
    {
        protected string _className;

        /// <summary>
        /// Set once in the constructor and returned unchanged by every GetWorkOrderDBService call.
        /// </summary>
        private readonly WorkOrderDBService _workorderService;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ELFA3V31SystemMetadataService(string workingDir, IMetadataService metadataService)
        {
            _className = "ELFA3V31SystemMetadataService";
            string methodName = "ELFA3V31SystemMetadataService";
            // The argument list is built only when this level can be logged, which avoids the
            // allocation otherwise; the end message below goes to WriteLine without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.HighVerboseDebug))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument()
                {
                    Name = "workingDir",
                    Type = "string",
                    Value = workingDir
                });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName, arguments),
                    LogLevel.HighVerboseDebug);
            }

            // The directory given here decides which location the work-order database service is
            // built for.
            _workorderService = new WorkOrderDBService(workingDir);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName), LogLevel.HighVerboseDebug);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public WorkOrderDBService GetWorkOrderDBService()
        {
            string methodName = "GetWorkOrderDBService";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.Start, _className, methodName), LogLevel.HighVerboseDebug);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.HighVerboseDebug, Labels.End, _className, methodName), LogLevel.HighVerboseDebug);
            return _workorderService;
        }
    }
}
