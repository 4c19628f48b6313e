/*
 * Resolves DTSF services by id for this unit. One fixed id gets a new DtsfEvccIdFeature built from
 * the container's own data and metadata services. Every other id is handed to the base container
 * unchanged. Both paths log the returned object at debug level before returning it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EltaNia.Services.DTSF;
using Applications.Core;
using BaseServices.Services;
using Common;
using Dtsf.EvccId;
using MetadataServices.Metadata;
using Common.Models;

namespace CCU1Services.Services
{
    public class CCU1DTSFContainerService : DTSFContainerService
    {
        private string _className = nameof(CCU1DTSFContainerService);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CCU1DTSFContainerService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override IDTSFService GetService(string id)
        {
            const string funcName = nameof(GetService);

            // The argument list is built only when debug logging is enabled, so otherwise the
            // lookup allocates nothing extra for logging.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DBG))
            {
                List<Argument> arguments = new List<Argument>();

                arguments.Add(new Argument { Name = "Id", Value = id, Type = "string" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Attempting to get service", _className, funcName, arguments, null, null), LogLevel.DBG);
            }

            // This is an exact, case-sensitive match. A new feature object is created on every
            // call with this id, and nothing here caches it.
            if (id == "DTSF_DatalogFileIDServiceImpl")
            {
                var retVal = new DtsfEvccIdFeature(id, this._dataService, this._metadataService);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Successfully generated FileId Service", _className, funcName, null, new ReturnValue() { Type = "IDTSFService", Value = retVal }, null), LogLevel.DBG);

                return retVal;
            }
            else
            {
                // Any other id, null included, goes to the base lookup, and its result is returned
                // as it is.
                var retVal = base.GetService(id);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DBG, "Successfully generated generic Service", _className, funcName, null, new ReturnValue() { Type = "IDTSFService", Value = retVal }, null), LogLevel.DBG);

                return retVal;
            }
        }
    }
}
