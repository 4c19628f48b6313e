using System;
using System.Collections.Generic;

using EltaNia.Services.Comms;

using Applications.Core;

using Common;

using CommServices.Services;
using CommServices.Services.Comms;
using Common.Models;

namespace GTIS5Services.Services.Comms
{
    /// <summary>
    /// The GTIS5 UDS communication service.
    /// </summary>
    public class GTIS5CommService : ZenvivanUDSCommsService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GTIS5CommService"/> class.
        /// </summary>
        /// <param name="workingDir">Working directory.</param>
        /// <param name="commsConfigurations">Communication configurations.</param>
        public GTIS5CommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
        }

        #region Methods - Comms Control

        /// <summary>
        /// Calculate the key using the seed provided.
        /// </summary>
        /// <param name="accessLevel">Security access level.</param>
        /// <param name="publicKey">Public key.</param>
        /// <param name="seed">Seed given from the controller.</param>
        /// <returns>Calculated key.</returns>
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            string methodName = nameof(CalculateKey);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument(){Name="accessLevel", Value= accessLevel, Type = typeof(SecurityAccessLevel).FullName},
                    new Argument(){Name="publicKey", Value= publicKey, Type=typeof(string).FullName},
                    new Argument(){Name="seed", Value= seed, Type=typeof(byte[]).FullName},
                };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }
            // Selects which key calculation the base class uses; it must stay in step with the
            // seed sub-function chosen in EnableSecurity.
            int calcType;
            //Write calibration uses the authentication type 1, all other access levels use type 0.
            calcType = SecurityAccessLevel.WriteCalibration == accessLevel ? 1 : 0;

            return CalculateKey(accessLevel: calcType, publicKey: publicKey, seed: seed);
        }
        #endregion

        #region Methods - Comms Control
        /// <summary>
        /// Set the UDS Extended Diagnostic Session Status.
        /// </summary>
        /// <param name="timeoutMilliSeconds">The timeout value in milliseconds.</param>
        /// <returns>True if the session change is successful, otherwise False.</returns>
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            string methodName = nameof(GotoExtendedDiagnosticSession);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument(){Name="timeoutMilliSeconds", Value= timeoutMilliSeconds, Type = timeoutMilliSeconds.GetType().FullName},
                };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }

           // The session change is delegated to the base class. This override only adds entry and
           // exit logging.
           bool result = SetSession(sessionType: SessionType.Extended, timeoutMilliSeconds: timeoutMilliSeconds);

            MsgLogger.Instance.WriteLine(
                AppEventId.MethodExit,
                className: _className,
                methodName: methodName,
                returnValue: new ReturnValue() { Type = typeof(bool).FullName, Value = result },
                message: string.Empty,
                exception: null);

            return result;
        }

        /// <summary>
        /// Check all preprogramming conditions met.
        /// </summary>
        /// <param name="timeoutMilliseconds">Milli seconds to wait for response.</param>
        /// <returns>true if all conditions met else false.</returns>
        internal bool ArePreProgrammingConditionsMet(short timeoutMilliseconds = 2000)
        {
            bool preProgrammingCondtionsMet = false;

            //request id 31 01 02 03
            byte[] Header = { 0x31, 0x01, 0x02, 0x03 };
            // This sends a routine control start request; a positive reply begins with 0x71, which
            // is the service ID 0x31 plus 0x40.
            byte[] response = _controller.VCIChannel.ExecuteRawRequest(connectionID: _connectionID, requestBytes: Header, timeoutMilliseconds: timeoutMilliseconds);

            //expected response id 71
            if (response != null && response.Length>0 && response[0] == 0x71)
            {
                // Only the first byte is checked, so any positive reply counts, whatever routine
                // ID or status follows it.
                preProgrammingCondtionsMet = true;
            }

            return preProgrammingCondtionsMet;
        }
#endregion

        /// <summary>
        /// Switches the DTC setting of the controller on or off.
        /// </summary>
        /// <param name="enable">True to switch the DTC setting on, false to switch it off.</param>
        /// <param name="timeoutMilliseconds">Milli seconds to wait for response.</param>
        /// <returns>Always true.</returns>
        internal bool ControlDtcSetting(bool enable, short timeoutMilliseconds = 2000)
        {
            byte[] request = new byte[2];

            // Service 0x85 controls DTC setting. The second byte is sub-function 0x01 for on or
            // 0x02 for off, with bit 7 set (0x81 is 129, 0x82 is 130) to ask the controller not to
            // send a positive reply.
            request[0] = 0x85;
            request[1] = (byte)(enable ? 129 : 130);

            // The response is ignored, so the result is true even on timeout or a negative reply.
            _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, timeoutMilliseconds);
            return true;
        }

        /// <summary>
        /// Enables or disables the transmission of the controller's normal communication.
        /// </summary>
        /// <param name="enable">True to enable receiving and transmitting, false to disable transmitting.</param>
        /// <param name="timeoutMilliseconds">Milli seconds to wait for response.</param>
        /// <returns>Always true.</returns>
        internal bool SetCommunicationControl(bool enable, short timeoutMilliseconds = 2000)
        {
            byte[] request = new byte[3];

            // Service 0x28 is communication control, with bit 7 set to suppress the positive
            // reply. Sub-function 0 (128) enables receiving and transmitting, and 1 (129) enables
            // receiving only; the third byte selects normal communication messages.
            request[0] = 0x28;
            request[1] = (byte)(enable ? 128 : 129);
            request[2] = 1;

            // Just like the DTC setting request, the reply is not checked and true is always
            // returned.
            _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, timeoutMilliseconds);
            return true;
        }

        /// <summary>
        ///  Enable security for the given level of access.
        /// </summary>
        /// <param name="accessLevel">Security access level.</param>
        /// <param name="timeoutMilliSeconds">The timeout value in milliseconds.</param>
        /// <returns>True if enable is successful, otherwise False.</returns>
        public override bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            string methodName = nameof(EnableSecurity);
            List<Argument> arguments = new List<Argument>
            {
                new Argument(){Name="accessLevel", Value= accessLevel},
                new Argument(){Name="timeoutMilliSeconds", Value= timeoutMilliSeconds},
            };

            MsgLogger.Instance.WriteLine(
                            AppEventId.MethodEnter,
                            className: _className,
                            methodName: methodName,
                            arguments: arguments,
                            message: string.Empty,
                            exception: null);

            try
            {   
                // The public key is fetched before the seed request, so a failure here never
                // reaches the controller.
                string publicKey = GetPublicKey();
                byte subFunction;
                //For write calibration the seed sub function is 7, for all other access levels 0x61
                subFunction = accessLevel == SecurityAccessLevel.WriteCalibration ? (byte)0x07 : (byte)0x61;

                //request seed
                byte[] request = { 0x27, subFunction };
                // The seed sub-function must correspond to the key calculation type: 0x07 pairs
                // with type 1 for write calibration, and 0x61 pairs with type 0.
                byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, timeoutMilliSeconds);
                byte[] seed = ParseSEEDResponse(response);

                /*
                 * It is possible that controller is aleady security enabled, because some other client is already connected and got 
                 * security enabled. Skip the security access process in this case.
                 */

                if (!SecurityEnabledAlready(seed))
                {
                    byte[] key = CalculateKey(accessLevel, publicKey, seed);

                    //send key
                    request = BuildSendKeyRequest(accessLevel: accessLevel, key: key);
                    // The send-key request always uses a 2000 ms timeout, not the timeout passed
                    // by the caller.
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                    MsgLogger.Instance.WriteLine(
                        AppEventId.MethodExit,
                        className: _className,
                        methodName: methodName,
                        returnValue: new ReturnValue() { Value = response, Type = typeof(byte[]).FullName },
                        message: string.Empty,
                        exception: null);

                    return ParseSendKeyResponse(response);
                }
                // This is reached when the controller reports that security is already unlocked;
                // no key is sent and no exit entry is logged.
                return true;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(
                                   AppEventId.Exception,
                                   className: _className,
                                   methodName: methodName,
                                   message: "Exception at extracting getxftandxfl artifacts",
                                   exception: ex);
            }
            // Any exception, including one from parsing the seed, is logged and reported as
            // failure.
            return false;
        }

        /// <summary>
        /// Parses ReadDTC response and fills the in the internal list.
        /// </summary>
        /// <param name="payload">The payload to be parsed.</param>
        /// <returns>A list of DTCValue struct.</returns>
        protected override List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            string methodName = nameof(ParseReadDTCResponse);

            List<Argument> arguments = new List<Argument>
            {
                new Argument(){Name="payload", Value= payload},
            };

            MsgLogger.Instance.WriteLine(
                AppEventId.MethodEnter,
                className: _className,
                methodName: methodName,
                arguments: arguments,
                message: string.Empty,
                exception: null);

            List<DTCValue> dtcList = new List<DTCValue>();
            DTCValue dtc;

            // 0x59 is the positive reply to ReadDTCInformation (0x19 plus 0x40). The reply carries
            // three header bytes followed by records of four bytes each.
            if (payload != null && payload.Length > 0 && payload[0] == 0x59)
            {
                // Only whole four-byte records are read, and trailing bytes are dropped. For
                // example, a 12-byte payload yields two DTCs, at offsets 3 and 7.
                for (int c = 3; c + 4 <= payload.Length; c += 4)
                {
                    //SAE doc J1939-73 spec, Fig-7, page 50
                    //build 1 DTC out of 3 payload bytes
                    dtc = new DTCValue();

                    byte[] dtcBytes = ExtractBytes(payload: payload, bytePosition: c, byteCount: 3, isValueLittleEndian: false, adjustForHostEndianness: false);
                    //convert 4th byte to a value
                    byte[] status = ExtractBytes(payload: payload, bytePosition: c + 3, byteCount: 1, isValueLittleEndian: false, adjustForHostEndianness: false);

                    //get the SPN value from the upper 3 bits of the 3rd byte and the first 2 bytes
                    dtc.SPN = (uint)(((dtcBytes[2] >> 5) << 16) | (dtcBytes[1] << 8) | (dtcBytes[0]));

                    //get the FMI value by masking header 5 bits
                    dtc.FMI = (byte)(dtcBytes[2] & 31);

                    //convert the dtc value and make it unique across spn and fmi
                    dtc.Code = (long)ConvertTo<UInt64>(dtcBytes, 0, false);

                    int val = (int)ConvertTo<UInt64>(status, 0, false);
                    dtc.Status = SetDtcStatus(status: val);
                    dtcList.Add(dtc);
                }
            }
            else if (payload != null && payload.Length > 0 && payload[0] == 0x7F)
            {
                // A negative reply (0x7F) returns null rather than an empty list, so callers can
                // tell a rejected request from a controller that has no DTCs stored.
                dtcList = null;
            }
            else
            {
                // Null, empty or unexpected replies are logged and return an empty list.
                MsgLogger.Instance.WriteLine(
                    AppEventId.NotifyError,
                    className: _className,
                    methodName: methodName,
                    returnValue: new ReturnValue() { Type = typeof(List<DTCValue>).FullName, Value = dtcList },
                    message: $"Invalid response for UDS ReadDTC Request <SID:19><SubFunction: 02>",
                    exception: null);
            }


            MsgLogger.Instance.WriteLine(
                AppEventId.MethodExit,
                className: _className,
                methodName: methodName,
                returnValue: new ReturnValue() { Type = typeof(List<DTCValue>).FullName, Value = dtcList },
                message: string.Empty,
                exception: null);

            return dtcList;
        }
    }
}
