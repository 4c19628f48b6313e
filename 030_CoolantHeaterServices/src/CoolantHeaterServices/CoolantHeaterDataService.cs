/*
 * Extends the UDS data service for coolant heaters by listening to J1939 traffic and tracking each
 * heater's work state. Initialize runs the base setup, then attaches ReadMessages to the J1939
 * comm service stored under the Key_J1939_CommService entry; StartMonitoring and StoptMonitoring
 * start and stop that service's asynchronous reading. Each received message with PGN 0x621 updates
 * DetectedHeaters, keyed by source address, and raises HeaterWorkStateChanged on a separate task.
 * The diagnostic session and DTC clearing go through the coolant heater comm service.
 */
using EltaNia.Services;
using BaseServices.Models;
using BaseServices.Services;
using Common.Models;
using Common;
using CommServices.Models;
using CommServices.Services.Comms;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EltaNia.Models.Feature.DTSF;
using MetadataServices.Metadata;
using CommServices.Services.VCIs;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using CommServices.Services.J1939;
using CoolantHeaterServices.Models;
using CoolantHeaterServices.Services.Comms;
using Applications.Core;




namespace CoolantHeaterServices
{
    public class CoolantHeaterDataService : UDSDataService, ICoolantHeaterDataService
    {
        private string _className = "CoolantHeaterDataService";
        /// <summary>
        /// Maps a heater's source address, as uppercase hex text, to its latest work state;
        /// ReadMessages adds or overwrites entries here.
        /// </summary>
        public Dictionary<string, int> DetectedHeaters { get; set; }
        public event EventHandler<CoolentHeaterMeassageEventArgs> HeaterWorkStateChanged;

        public CoolantHeaterDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        { HeaterWorkStateChanged += CoolantHeaterDataService_HeaterWorkStateChanged;
            this.DetectedHeaters = new Dictionary<string, int>();
                    }

        private void CoolantHeaterDataService_HeaterWorkStateChanged(object sender, CoolentHeaterMeassageEventArgs e)
        {
            return;
        }
       public override void Initialize(Dictionary<string,ICommService> subSystemCommServices = null)
        {
            var functionName = nameof(Initialize);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName), LogLevel.Trace);
            }

             // IsInitialized reads false while the base setup runs and stays false if that setup
             // throws; it turns true only after base initialization returns.
             IsInitialized = false;
            base.Initialize(subSystemCommServices);
            IsInitialized = true;

            // The as cast gives null when the service under this key is another type, and then no
            // message handler is attached.
            var commSer = _subSystemCommServices["Key_J1939_CommService"] as CoolantHeaterJ1939CommService;
            if (commSer != null)
            {
                // Removing before adding keeps exactly one subscription when Initialize is called
                // more than once.
                commSer.MessageReceived -= ReadMessages;
                commSer.MessageReceived += ReadMessages;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", _className, functionName), LogLevel.Trace);
        }
        private void ReadMessages(object s, J1939Message msg)
        {
          

            if (msg != null)
            {
                J1939Message j1939Msg = (J1939Message)msg;
                int state = 0;
                // The PGN is compared as uppercase hex text, so only PGN 0x621 (1569 decimal)
                // matches; all other messages are ignored.
                if ("621" == j1939Msg.PGN.ToString("X"))
                {
                    // State remains 0 when the service under the J1939 key is not a
                    // J1939CommService; otherwise it is extracted from the message data in
                    // big-endian order.
                    if (_subSystemCommServices["Key_J1939_CommService"] is CommServices.Services.J1939.J1939CommService commSer)
                    {
                        state = commSer.ExtractBitsAsInt32(((CommServices.Services.VCIs.CANMessageEx)j1939Msg).Data, 56, 3, ByteOrder.BigEndian);
                    }
                    CoolentHeaterMeassageEventArgs eventArgs = new CoolentHeaterMeassageEventArgs()
                    {
                        SourceAddress = j1939Msg.SourceAddress.ToString("X"),
                        State = state
                    };
                    // New source addresses are added and known ones overwritten. Either way the
                    // event fires once per matching message, even when the state is unchanged, and
                    // it runs on a separate task rather than inside the receive callback.
                    if (!DetectedHeaters.ContainsKey(eventArgs.SourceAddress))
                    {
                        DetectedHeaters.Add(eventArgs.SourceAddress, state);
                        Task.Factory.StartNew(() => HeaterWorkStateChanged(this, eventArgs));
                    }
                    else if (DetectedHeaters.ContainsKey(eventArgs.SourceAddress))
                    {
                        DetectedHeaters[eventArgs.SourceAddress] = state;
                        Task.Factory.StartNew(() => HeaterWorkStateChanged(this, eventArgs));
                    }
                }
            }
        }

        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            var functionName = nameof(GotoExtendedDiagnosticSession);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName), LogLevel.Trace);
            return (CommService as CoolantHeaterCommService).GotoExtendedDiagnosticSession(timeoutMilliSeconds);
        }

        public override bool ClearDTCs()
        {
           var functionName = nameof(ClearDTCs);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName), LogLevel.Trace);

            // Returns false without contacting the device when CommService is not a
            // CoolantHeaterCommService; otherwise the UDS ClearDTCs result is returned.
            if (CommService is CoolantHeaterCommService commService)
            {
                return ((UDSCommService)commService).ClearDTCs();
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName, returnValue: new ReturnValue { Type = "Bool", Value = "false" }), LogLevel.Trace);
                return false;
            }
        }

        public void StartMonitoring()
        {
           var functionName = nameof(StartMonitoring);
            // Any exception, including one from a missing or differently typed J1939 service, is
            // logged at Error level and not rethrown, so callers get no failure result.
            try
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName), LogLevel.Trace);
                (_subSystemCommServices["Key_J1939_CommService"] as CoolantHeaterJ1939CommService).StartAsyncReading();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", _className, functionName), LogLevel.Trace);
            }
            catch(Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", _className, functionName, exception: ex ), LogLevel.Error);

            }
        }
        public void StoptMonitoring()
        {
           var functionName = nameof(StoptMonitoring);
            // Mirrors StartMonitoring: a failure to stop reading is logged and swallowed.
            try
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entering", _className, functionName), LogLevel.Trace);
                (_subSystemCommServices["Key_J1939_CommService"] as CoolantHeaterJ1939CommService).StopAsyncReading();
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting", _className, functionName), LogLevel.Trace);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", _className, functionName, exception: ex), LogLevel.Error);

            }
        }
       }

}
