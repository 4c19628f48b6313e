/*
 * Returns a feature service for a requested id. Two specific ids each get a new monitor service
 * built over this container's data and metadata services, and every other id is handed to the base
 * container's lookup. The incoming id is traced only when trace logging is enabled, while each of
 * the three branches passes the service it returns to the logger at trace level.
 */
using EltaNia.Services.DTSF;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;

namespace DtsfContainers
{
    internal class ServiceRouter : DTSFContainerService
    {
        /// <summary>The feature id the special features container is asked for by.</summary>
        public const string MODULEID = EltaNia.Models.Constants.Features.SpecialFeatures;

        /// <summary>
        /// Set once in the constructor and passed as the source class name in every log message
        /// written here.
        /// </summary>
        private string className;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ServiceRouter(string specFilename, IDataService dataService, IMetadataService metadataService)
            : base(specFilename, dataService, metadataService)
        {
            className = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3456);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override IDTSFService GetService(string id)
        {
            string methodName = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3510);
            IDTSFService service;
            // The argument list is built only when trace output is enabled, so untraced calls skip
            // those allocations.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.TRACE))
            {
                var arguments = new System.Collections.Generic.List<Argument>();
                arguments.Add(new Argument() { Name = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3534), Value = id, Type = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3542) });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(180), className, methodName, arguments), Applications.Core.LogLevel.TRACE);
            }

            // Plain string equality, so the match is ordinal and case-sensitive; a null id matches
            // neither special id and goes to the base lookup.
            if (id == TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3584))
            {
                // A new service instance is created on each call; nothing is cached between
                // requests for the same id.
                service = new DtsfFeatureMonitor.DtsfMonitorFeatureService(id, _dataService, _metadataService);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(260), className, methodName, null, new ReturnValue { Type = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3668), Value = service }), Applications.Core.LogLevel.TRACE);
                return service;
            }
            else if (id == TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3624))
            {
                service = new DtsfSectionMonitor.DtsfSectionFeatureService(id, _dataService, _metadataService);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(260), className, methodName, null, new ReturnValue { Type = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3668), Value = service }), Applications.Core.LogLevel.TRACE);
                return service;
            }
            else
            {
                // Ids not handled here fall back to the base container, and whatever it returns is
                // logged and returned unchanged.
                service = base.GetService(id);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(260), className, methodName, null, new ReturnValue { Type = TLdSULBflgLbarABRa.StringResources.A4aBAHggCe(3668), Value = service }), Applications.Core.LogLevel.TRACE);
                return service;
            }
        }
    }
}
