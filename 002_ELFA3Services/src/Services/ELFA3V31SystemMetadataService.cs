/*
 * Creates one work order database service for a working directory and hands it out through a
 * getter, writing debug entry and exit log messages in both the constructor and the getter. The
 * instance is built once, in the constructor, so every caller of the getter shares it.
 */
using System;
using System.Collections.Generic;
using Common;
using Common.Models;
using Common.Exceptions;
using MetadataServices.Services;
using MetadataServices.Metadata;

namespace ELFA3Services.Services
{
    /// <summary>
    /// System metadata service for ELFA3 Diagnostics
    /// </summary>
    internal partial class ELFA3V31SystemMetadataService
    {
        protected string _className;
        private readonly WorkOrderDBService _workOrderDBService;

        public ELFA3V31SystemMetadataService(string workingDir, IMetadataService metadataService)
        {
            _className = nameof(ELFA3V31SystemMetadataService);
            var methodName = nameof(ELFA3V31SystemMetadataService);

            // The argument list for the entry message is built only when debug messages can be
            // logged, so the work is skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = "workingDir", Value = workingDir, Type = "string" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodEntry, _className, methodName, arguments));
            }

            _workOrderDBService = new WorkOrderDBService(workingDir);
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodExit, _className, methodName));
        }

        /// <summary>
        /// Gets the work order database service.
        /// </summary>
        /// <returns>The work order database service.</returns>
        public WorkOrderDBService GetWorkOrderDBService()
        {
            var methodName = nameof(GetWorkOrderDBService);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodEntry, _className, methodName), Applications.Core.LogLevel.DEBUG);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, _methodExit, _className, methodName), Applications.Core.LogLevel.DEBUG);

            // Each call returns the instance created in the constructor; no new service is made
            // here.
            return _workOrderDBService;
        }
    }
}
