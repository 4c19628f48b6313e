using MetadataServices.Services;
using System.Collections.Generic;
using Common.Models;
using Common;
using Applications.Core;

namespace BMSServices.Services
{
    /// <summary>
    /// BMSSystemMetadataService : Manages sub services for metadata.
    /// The idea is to limit the methods available on the metadata service as most feature services do not need and should not need access to the service.
    /// </summary>
    public class BMSSystemMetadataService
    {
        protected string _className;
        readonly WorkOrderDBService WorkOrderDBService;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="workingDir">The working directory to use to location database files.</param>
        /// /// <param name="metadataService">The reference to metadata services</param>
        public BMSSystemMetadataService(string workingDir, MetadataServices.Metadata.IMetadataService metadataService)
        {
            _className = GetType().Name;
            string methodName = _className;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.INFORMATION))
            {
                List<Argument> args = new List<Argument>()
                {
                    new Argument() { Name = "workingDir", Value = workingDir, Type = typeof(string).Name }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName, args), LogLevel.INFORMATION);
            }
            // One WorkOrderDBService is created per instance, and every caller of
            // GetWorkOrderDBService shares it.
            WorkOrderDBService = new WorkOrderDBService(workingDir);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.INFORMATION, string.Empty, _className, methodName), LogLevel.INFORMATION);
        }

        /// <summary>
        /// Returns a reference to the WorkOrderDBService
        /// </summary>
        public WorkOrderDBService GetWorkOrderDBService()
        {
            return WorkOrderDBService;
        }
    }
}
