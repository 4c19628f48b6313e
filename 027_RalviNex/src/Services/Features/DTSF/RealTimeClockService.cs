/*
 * Reads, checks and sets a real-time clock value stored under a single parameter ID, going through
 * the data service inherited from the base class. IsRTCEnable and GetRTCValue read the same raw
 * value and both accept it only below 4294967295. GetRTCValue turns the parameter's display value
 * into local time, or returns midnight 1 January 1985 when the value is missing or out of range.
 * WriteRTC does the reverse: it stores the number of seconds between that same 1985 date and the
 * UTC form of the given time. Every method logs its entry and exit under _className.
 */
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.DialogService;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;

namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// Real-time clock feature service; it has no state of its own beyond the log name.
    /// </summary>
    public class RealTimeClockService : OTISDTSFService
    {
        private string _className;
        public RealTimeClockService(string featureId, BaseServices.Services.IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {

            // Set once here and passed to every log call in this class.
            _className = "RealTimeClockService";
        }

        /// <summary>
        /// Returns true only when the stored raw value is nonzero and below 4294967295; any read or
        /// conversion failure yields false.
        /// </summary>
        public bool IsRTCEnable()
        {
            var methodName = "IsRTCEnable";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "MVMCConstants.CONST_METHOD_NAME_ENTERED", _className, methodName, null, null, null), LogLevel.DEBUG);
            bool isEnabled = false;
            try
            {
                // Reads with ReadWriteFlags.None, whereas GetRTCValue and WriteRTC use
                // ReadWriteFlags.Default.
                var rtcParameter = _dataService.Read(ConstantDIDParameters.RTCValueDID, ReadWriteFlags.None, true);
                // Negative raw values also pass this test, because it checks != 0 rather than > 0.
                if (Convert.ToDouble(rtcParameter.RawValue.Value) != 0 && Convert.ToDouble(rtcParameter.RawValue.Value) < 4294967295d)
                {
                    isEnabled = true;
                }
            }
            catch (Exception ex)
            {
                // A null parameter or RawValue throws here and is caught, so the method reports
                // false instead of throwing.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "MVMCConstants.CONST_EXCEPTION_RAISED", _className, methodName, null, null, ex), LogLevel.ERROR);
                isEnabled = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "MVMCConstants.CONST_METHOD_NAME_EXITED", _className, methodName, null, new ReturnValue() { Type = "Boolean", Value = isEnabled }, null), LogLevel.DEBUG);
            return isEnabled;
        }

        public DateTime GetRTCValue()
        {
            var methodName = "GetRTCValue";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "MVMCConstants.CONST_METHOD_NAME_ENTERED", _className, methodName, null, null, null), LogLevel.DEBUG);

            DateTime formattedRTCValue;
            // This method has no try/catch, so errors from Read or from the conversions reach the
            // caller.
            IParameter rtcParameter = _dataService.Read(ConstantDIDParameters.RTCValueDID, ReadWriteFlags.Default, true);
            if (rtcParameter != null && rtcParameter.RawValue != null)
            {
                if (Convert.ToDouble(rtcParameter.RawValue.Value) > 0 && Convert.ToDouble(rtcParameter.RawValue.Value) < 4294967295d)
                {
                    // Uses DisplayValue, not RawValue, as the date, and converts it to the
                    // machine's local time zone.
                    formattedRTCValue = Convert.ToDateTime(rtcParameter.DisplayValue).ToLocalTime();
                }
                else
                {
                    // Zero, negative or too-large raw values fall back to midnight 1 January 1985.
                    formattedRTCValue = new DateTime(1985, 1, 1, 0, 0, 0);
                }

            }
            else
            {
                formattedRTCValue = new DateTime(1985, 1, 1, 0, 0, 0);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "MVMCConstants.CONST_METHOD_NAME_EXITED", _className, methodName, null, new ReturnValue() { Type = "System.DateTime", Value = formattedRTCValue }, null), LogLevel.DEBUG);

            return formattedRTCValue;

        }

        public bool WriteRTC(DateTime value)
        {
            var methodName = "WriteRTC";
            // The argument list is built only when DEBUG logging is on.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var args = new List<Argument>()
                {
                    new Argument(){Name="value",Value=value,Type="System.DateTime"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "MVMCConstants.CONST_METHOD_NAME_ENTERED", _className, methodName, args, null, null), LogLevel.DEBUG);
            }

            bool isDateWritten = false;
            try
            {
                // Example: a value of 1985-01-02 00:00 UTC gives 86400 seconds. Times before 1985
                // give negative seconds, which are written unchanged.
                DateTime rtcDateTime = value.ToUniversalTime();
                DateTime startTime = new DateTime(1985, 1, 1, 0, 0, 0);
                var seconds = (rtcDateTime.Subtract(startTime)).TotalSeconds;


                var err = _dataService.Write(ConstantDIDParameters.RTCValueDID, seconds, ReadWriteFlags.Default);
                // The Write call returns an error string, and null or empty counts as success.
                if (string.IsNullOrEmpty(err))
                {
                    isDateWritten = true;
                    // Runs only after a successful write, with 30 and the key-cycle DIDs taken
                    // from the data service.
                    KeyCycleService.Instance.ShowKeyCycle((_dataService as BaseServices.Services.DataService).CommService, 30u, _dataService.GetKeyCycleTimeParameterDIDs());
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "MVMCConstants.CONST_EXCEPTION_RAISED", _className, methodName, null, null, ex), LogLevel.ERROR);
                isDateWritten = false;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "MVMCConstants.CONST_METHOD_NAME_EXITED", _className, methodName, null, new ReturnValue() { Type = "Boolean", Value = isDateWritten }, null), LogLevel.DEBUG);
            return isDateWritten;
        }
    }
}
