/*
 * Creates one WorkOrderDBService over the given directory when constructed and returns that same
 * instance on every call to its accessor, logging entry and exit around both steps.
 */
using Applications.Core;
using Common;
using Common.Models;
using Common.Util;
using MetadataServices.Metadata;
using MetadataServices.Services;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GEN45Services.Services
{
    internal class GEN45SystemMetadataService
    {
        #region Private Fields

        /// <summary>
        /// Sanitized class name used in log messages; it is taken from typeof, so a subclass would
        /// still log this type's name.
        /// </summary>
        protected string _className;
        /// <summary>
        /// Set only in the constructor.
        /// </summary>
        private readonly WorkOrderDBService _workOrderDBService;

        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public GEN45SystemMetadataService(string workingDir, IMetadataService metadataService)
        {
            _className = typeof(GEN45SystemMetadataService).Name.SanitizeValue(); ;
            string methodName = MethodBase.GetCurrentMethod().Name;
            // workingDir.GetType() runs only under debug logging, so outside it a null workingDir
            // goes straight on to WorkOrderDBService below.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> logMsgArguments = new List<Argument>
                {
                    new Argument { Name = "workingDir", Value = workingDir, Type = $"{workingDir.GetType().Name}" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, logMsgArguments));
            }
            _workOrderDBService = new WorkOrderDBService(workingDir);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName));
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// No new instance is made per call; all callers share the one built in the constructor.
        /// </summary>
        public WorkOrderDBService GetWorkOrderDBService()
        {
            string methodName = MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName));
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName));
            return _workOrderDBService;
        }

        #endregion
    }
}
