/*
 * Holds no state beyond its class name. Its constructor only writes verbose entry and exit log
 * lines, with the working directory as the single logged argument.
 */
using Applications.Core;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System.Collections.Generic;

namespace NexusServices.Services
{
    public class NexusSystemMetadataService
    {
        /// <summary>
        /// Protected so that derived classes can change the name used in log messages.
        /// </summary>
        protected string _className = "NexusSystemMetadataService";

        public NexusSystemMetadataService(string workingDir, IMetadataService metadataService)
        {
            string methodName = "NexusSystemMetadataService";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "workingDir", Value = workingDir, Type = "string" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, methodName, arguments, null, null), LogLevel.VERBOSE);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, null, null), LogLevel.VERBOSE);
        }
    }
}
