/*
 * Creates the feature service for one recognized feature identifier, handing the data and metadata
 * services to a new CCU1DTSFContainerService. The constructor initializes the runtime bootstrapper
 * and looks up the component name that every log message carries. Get writes an entry trace,
 * compares featureId with one string-table entry, and then either logs and returns the new service
 * or logs and throws an ArgumentException.
 */
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services;
using CCU1Services.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace FeatureFactories
{
    internal class ServiceFeatureFactory : BaseFeatureFactory
    {
        private string componentName;

        public ServiceFeatureFactory(string actionToEnforce) : base(actionToEnforce)
        {
            // Runs on every construction, before componentName is read from the string table.
            RuntimeBootstrap.Bootstrapper.Initialize();
            componentName = ResourceLookup.StringTable.GetString(2098);
        }

        public override IFeatureService Get(string featureId, IDataService dataService, IMetadataService metadataService)
        {
            string methodName = ResourceLookup.StringTable.GetString(2152);
            // The argument list is built only when trace logging is enabled, so its lookups are
            // skipped otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                List<Argument> parms = new List<Argument>
                {
                    new Argument { Name = ResourceLookup.StringTable.GetString(1024), Value = featureId, Type = ResourceLookup.StringTable.GetString(546) }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                    ResourceLookup.StringTable.GetString(96), 
                    componentName, 
                    methodName, parms, null, null), LogLevel.TRACE);
            }

            // C# string == is an ordinal, case-sensitive comparison, so an identifier differing
            // only in case takes the else branch.
            if (featureId == ResourceLookup.StringTable.GetString(2162))
            {
                CCU1DTSFContainerService ccu1DTSFContainerService = new CCU1DTSFContainerService(featureId, dataService, metadataService);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                    ResourceLookup.StringTable.GetString(272),
                    componentName,
                    methodName, null, 
                    new ReturnValue { Type = ResourceLookup.StringTable.GetString(2196), Value = ccu1DTSFContainerService }, null), LogLevel.TRACE);

                return ccu1DTSFContainerService;
            }
            else
            {
                // The message is the looked-up text followed directly by the rejected featureId.
                ArgumentException argumentException = new ArgumentException(ResourceLookup.StringTable.GetString(2230) + featureId);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE,
                    ResourceLookup.StringTable.GetString(2364),
                    componentName,
                    methodName, null, null, argumentException), LogLevel.TRACE);

                // The same exception instance that was logged is thrown to the caller.
                throw argumentException;
            }
        }
    }
}
