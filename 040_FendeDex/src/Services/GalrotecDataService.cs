/*
 * Adapts the generic data service to a Galrotec link, where each public method follows the same
 * pattern: log entry (with arguments when debug logging is on), hand the work to the comm service
 * given at construction, then log exit. The dictionary Write builds a metadata-backed Parameter
 * for each value, keeps only those that pass validation, and sends them in one batch. The raw CAN
 * Read and Write cast the comm service to IRawCANCommService, while the single parameter write and
 * the periodic message cast it to GalrotecCommService. The thread name captured at construction
 * tags every log line.
 */
using FendeDex.Factory;
using FendeDex.Services.Comms;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Common;
using Common.Models;
using System.Runtime.CompilerServices;

namespace FendeDex.Services
{
    public class GalrotecDataService: DataService
    {
        /// <summary>
        /// Holds the name of the thread that constructed the service, not the thread that later
        /// calls it; an unnamed creating thread leaves this null.
        /// </summary>
        private String _threadName;


        /// <summary>
        /// NoInlining keeps each logged method in its own stack frame, so
        /// MethodInfo.GetCurrentMethod() names this type rather than a caller that absorbed it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GalrotecDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup) : base(service, metadataService, unitGroup)
        {
            
            
            // Captured once here; a service built on one thread and used from another still logs
            // the creator's thread name.
            _threadName = Thread.CurrentThread.Name;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            var currentMethodName = Conversions.CurrentMethodName();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);

            base.Initialize(subSystemCommServices);
            // Set only after the base initialization returns, so if base.Initialize throws, the
            // service stays marked uninitialized.
            IsInitialized = true;

            // The exit message has the same content as the entry message; only the order of lines
            // in the log tells them apart.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(uint canIdentifier, byte messageType, byte[] messageData)
        {
            // Requires CommService to implement IRawCANCommService. The uint identifier is cast to
            // int in an unchecked context, so identifiers above int.MaxValue wrap negative, for
            // example 0x80000000 becomes -2147483648.
            var currentMethodName = Conversions.CurrentMethodName();

            // The guard skips building the argument list when debug output is off; the exit log
            // further down is not guarded.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> logArguments = new List<Argument>
                {
                    new Argument() { Name = "canIdentifier", Value = canIdentifier, Type = "UINT" },
                    new Argument() { Name = "messageType", Value = messageType, Type = "BYTE" },
                    new Argument() { Name = "messageData", Value = messageData, Type = "BYTE" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName, argList: logArguments), Applications.Core.LogLevel.Debug);
            }

            (CommService as CommServices.Services.RawCAN.IRawCANCommService).Write((int)canIdentifier, messageType, messageData);

            // Reached only if the raw CAN write returns without throwing; an exception skips this
            // exit log.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);
        }

         [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            // Sends only the values that validate; the result comes straight from
            // CommService.Write for the filtered set, not for the input.
            var currentMethodName = Conversions.CurrentMethodName();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> logArguments = new List<Argument>
                {
                    new Argument() { Name = "values", Value = values, Type = "Dictionary<string, object>" },
                    new Argument() { Name = "flags", Value = flags, Type = "ReadWriteFlags" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName, argList: logArguments), Applications.Core.LogLevel.Debug);
            }

            // Keys come from a dictionary, so they are unique, and the Add below cannot hit a
            // duplicate key.
            Dictionary<string, ParameterValue> parametersForSending = new Dictionary<string, ParameterValue>();
            foreach (KeyValuePair<string, object> entry in values)
            {
                // The value is built empty and then given the caller's object, so validation sees
                // the unconverted value under its parameter id.
                ParameterValue rawValue = new ParameterValue((byte[])null) { Id = entry.Key, Value = entry.Value };
                // The metadata properties for the id give validation its limits and type.
                Parameter parameter = new Parameter(GetProperties(rawValue.Id))
                {
                    RawValue = rawValue
                };
                // Entries whose validation returns null are silently left out, with no log entry.
                // An empty input dictionary reaches CommService.Write with an empty batch.
                if(ValidateParameterValue(parameter) != null)
                {
                    parametersForSending.Add(entry.Key, rawValue);
                }
            }

            List<String> updatedIdentifiersList = CommService.Write(parametersForSending);

            // The returned identifier list is logged as the method's return value before it is
            // handed back.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName,
                returnValue: new ReturnValue() { Value = updatedIdentifiersList, Type = "List<string>"}), Applications.Core.LogLevel.Debug);

            return updatedIdentifiersList;
        }

        /// <summary>
        /// Writes one parameter directly through GalrotecCommService, bypassing the validation that
        /// the dictionary overload applies. Any other comm service makes the cast null and the call
        /// throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void WriteFCCConfigurationParameter(String id, object values)
        {
            // Unlike the dictionary Write, nothing here builds metadata properties or checks the
            // value before the comm service receives it.
            var currentMethodName = Conversions.CurrentMethodName();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> logArguments = new List<Argument>
                {
                    new Argument() { Name = "id", Value = id, Type = "String" },
                    new Argument() { Name = "values", Value = values, Type = "Dictionary<string, object>" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName, argList: logArguments), Applications.Core.LogLevel.Debug);
            }

            (CommService as FendeDex.Services.Comms.GalrotecCommService).WriteParameter(id, values);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(uint canIdentifier, byte messageType, byte[] messageData)
        {
            // Requires CommService to implement IRawCANCommService; the identifier goes through
            // the same uint-to-int cast as in the raw Write.
            var currentMethodName = Conversions.CurrentMethodName();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> logArguments = new List<Argument>
                {
                    new Argument() { Name = "canIdentifier", Value = canIdentifier, Type = "UINT" },
                    new Argument() { Name = "messageType", Value = messageType, Type = "BYTE" },
                    new Argument() { Name = "messageData", Value = messageData, Type = "BYTE" },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName, argList: logArguments), Applications.Core.LogLevel.Debug);
            }

            (CommService as CommServices.Services.RawCAN.IRawCANCommService).Read((int)canIdentifier, messageType, messageData);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);
        }

        /// <summary>
        /// Sends a periodic message by id and value. This needs CommService to be a
        /// GalrotecCommService, or the call throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SendPeriodicMessage(String id, double value)
        {
            // The id and value are logged as given; any scaling or encoding happens inside the
            // comm service.
            var currentMethodName = Conversions.CurrentMethodName();

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Debug))
            {
                List<Argument> logArguments = new List<Argument>
                {
                    new Argument() { Name = "id", Value = id, Type = "String" },
                    new Argument() { Name = "value", Value = value, Type = "double" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName, argList: logArguments), Applications.Core.LogLevel.Debug);
            }

            (CommService as FendeDex.Services.Comms.GalrotecCommService).SendPeriodicMessage(id, value);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.Debug, MethodInfo.GetCurrentMethod().DeclaringType.Name, _threadName, currentMethodName), Applications.Core.LogLevel.Debug);
        }

        /// <summary>
        /// Parameters carry the Galrotec properties (mux), which the FCC configuration reads use.
        /// </summary>
        protected override MetadataServices.Models.ParameterProperties ReadProperties(string paramId)
            => MetadataService.SystemMetadata.GetParameterProperties<FendeDex.Models.GalrotecParameterProperties>(paramId);
    }
}
