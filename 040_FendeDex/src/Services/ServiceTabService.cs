/*
 * Sends service-tab commands to a device through the data service given at construction. Each
 * command logs entry at trace level, writes one eight-byte payload with the same two leading
 * arguments, then logs exit. Only the first payload byte differs between commands, plus the second
 * byte for the toggle. The constructor passes its arguments to the base class and also records the
 * feature id as the feature type.
 */
using System;
using System.Collections.Generic;


using BaseServices.Services;
using MetadataServices.Metadata;
using Common;
using Applications.Core;
using Common.Models;
using FendeDex.Services.Feature;

namespace FendeDex.Services
{
   public class ServiceTabService : GalrotecFeatureService, IServiceTabService
    {
        /// <summary>
        /// Class name put into every trace message built here.
        /// </summary>
        private string _className = "ServiceTabService";

        public ServiceTabService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            string methodName = "ServiceTabService";
            // The argument list is only built when trace logging is enabled, so the constructor
            // allocates nothing extra otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "featureId", Value = featureId, Type = "string" });
                arguments.Add(new Argument { Name = "dataService", Value = dataService, Type = "IDataService" });
                arguments.Add(new Argument { Name = "metaDataService", Value = metadataService, Type = "IMetaDataService" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, arguments, null, null), LogLevel.Trace);
            }
            // Stores the feature id as the feature type as well as handing it to the base
            // constructor.
            _featureType = featureId;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, null, null, null), LogLevel.Trace);
        }

        /// <summary>
        ///  Toggle: skip freeze mode after shutdown
        /// </summary>
        /// <param name="toggleValue">New value for the toggle (true/false)</param>
        public void SkipFreezModeAfterShutdown(bool toggleValue)
        {
            string methodName = "SkipFreezModeAfterShutdown";
            List<Argument> arguments = new List<Argument>() { new Argument { Name = "toggleValue", Value = toggleValue, Type = "bool" } };
            // After this entry log, the toggle becomes the second payload byte: true gives 0x01
            // and false gives 0x00, with the last six bytes zero. The data service must be a
            // GalrotecDataService, since the as-cast result is used without a null check.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, arguments, null, null), LogLevel.Trace);

            (_dataService as GalrotecDataService).Write(0xF0, 0x01, new byte[] { 0x0D, (byte)(toggleValue ? 0x01 : 0x00), 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });

            // Reached only if Write returns without throwing.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, null, null, null), LogLevel.Trace);
        }


        /// <summary>
        /// Clicking "Reset latched alarms and faults"
        /// </summary>
        public void ResetLatchedAlarmsAndFault()
        {
            string methodName = "ResetLatchedAlarmsAndFault";
            // The payload sets its second and third bytes to 0x01 and the rest to zero. It differs
            // from the resettable reset only in its first byte.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, null, null, null), LogLevel.Trace);

            (_dataService as GalrotecDataService).Write(0xF0, 0x01, new byte[] { 0x0F, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, null, null, null), LogLevel.Trace);
        }


        /// <summary>
        /// Clicking "Reset resettable alarms and faults "
        /// </summary>
        public void ResetResettableAlarmsAndFaults()
        {
            string methodName = "ResetResettableAlarmsAndFaults";
            // Uses the same payload layout as the latched reset, so the two commands are told
            // apart by the first byte alone.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, null, null, null), LogLevel.Trace);

            (_dataService as GalrotecDataService).Write(0xF0, 0x01, new byte[] { 0x0E, 0x01, 0x01, 0x00, 0x00, 0x00, 0x00, 0x00 });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, RecordSource.Blended, _className, methodName, null, null, null), LogLevel.Trace);
        }

    }
}
