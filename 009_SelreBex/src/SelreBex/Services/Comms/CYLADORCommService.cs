using EltaNia.Helper;
using EltaNia.Services.Comms;
using Applications.Core;
using CommServices.Helper;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Exceptions;
using Common.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SelreBex.Services.Comms
{
    /// <summary>
    /// Diagnostic communication service for the CYLADOR module
    /// </summary>
    public class CYLADORCommService : ZenvivanUDSCommsService
    {
        private string ClassName => GetType().Name;
        /// <summary>
        /// Holds the last raw response per DID or id. It is shared by reads and writes and kept
        /// until it is overwritten.
        /// </summary>
        private readonly Dictionary<string, byte[]> Byte_Dict;
        private string msourName = "";

        /// <summary>
        /// To initialize the Service
        /// </summary>
        /// <param name="workingDir">working Dir to check loggers, configurations</param>
        /// <param name="commsConfigurations"></param>
        public CYLADORCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            string CurrentMethodName = msourName;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            Byte_Dict = new Dictionary<string, byte[]>();

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Calculates the key for a given seed value.
        /// </summary>
        /// <remarks>If a valid key cannot be calculated or the ECM does not support key calculation using
        /// the specified method, an empty byte array is returned. This method does not throw exceptions for invalid
        /// input; callers should check for an empty result to determine failure.</remarks>
        /// <param name="accessLevel">The security access level for which the key is being calculated.</param>
        /// <param name="publicKey">The public key used in the key calculation. Optional method to use.</param>
        /// <param name="seed">The seed value used to generate the key. Optional method to use.</param>
        /// <returns>A byte array containing the calculated key. Returns an empty array if the key cannot be calculated.</returns>
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            SolmezaSecurityHelper securityHelper = new SolmezaSecurityHelper();
            byte[] key;

            // The 4 passed to the helper selects its algorithm, and the access level is passed as
            // its numeric value. On failure an empty array is returned rather than an exception
            // being thrown.
            if (securityHelper.ConvertSeedToKey(seed, (ushort)4, out key, (ushort)accessLevel))
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                  new Common.Models.ReturnValue() { Value = key, Type = TypeInformation.Get(key) }), LogLevel.DEBUG);
                return key;
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = new byte[] { }, Type = TypeInformation.Get(new byte[] { }) }), LogLevel.DEBUG);
            return new byte[] { };
        }

        /// <summary>
        /// Builds a group write request payload using the specified parameter values.
        /// </summary>
        /// <remarks>Only parameters that are specified in the values dictionary and have valid
        /// properties are included in the payload. If a parameter does not exist, it is skipped. The resulting
        /// payload begins with a fixed command byte and contains the converted value for each parameter.</remarks>
        /// <param name="values">A dictionary containing parameter names as keys and their corresponding parameter values as values. Each
        /// entry specifies a parameter to be written and its desired value.</param>
        /// <returns>A byte array representing the constructed group write request payload.</returns>
        protected override byte[] BuildGroupWriteRequest(Dictionary<string, ParameterValue> values)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            List<byte> returnList = new List<byte>() { 0x2E }; // this is the 2E request
            foreach (string id in values.Keys)
            {
                MetadataServices.Models.ParameterProperties param = GetProperties(id);
                // Ids without properties are left out of the payload without any error.
                if (param != null)
                {
                    // A "_" in the id marks a parameter packed into a shared DID, so the request
                    // is addressed with the DID from metadata. Otherwise the id itself is the hex
                    // DID.
                    if (id.Contains("_")) //DID unique parameter request
                    {
                        returnList.AddRange(StringToByteArray(param.DID));
                    }
                    else
                    {
                        returnList.AddRange(StringToByteArray(id));
                    }
                    ConvertParameterValueToBytes(values[id], param, ref returnList);
                }
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = returnList.ToArray(), Type = TypeInformation.Get(returnList.ToArray()) }), LogLevel.DEBUG);
            return returnList.ToArray();
        }

        /// <summary>
        /// Goto DiagnosticSession ExtendedSession
        /// </summary>
        /// <param name="timeoutMilliSeconds"></param>
        /// <returns></returns>
        public override bool GotoExtendedDiagnosticSession(Int16 timeoutMilliSeconds = 2000)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            bool retVal = false;

            // Security Access 

            if (SetSession(SessionType.Extended, timeoutMilliSeconds))
            {
                // Security access is requested only after the extended session has been entered,
                // because the unlock is done inside that session. A session failure returns false
                // without attempting it.
                retVal = EnableSecurity(SecurityAccessLevel.Security1, timeoutMilliSeconds);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = retVal, Type = TypeInformation.Get(retVal) }), LogLevel.DEBUG);
            return retVal;
        }

        /// <summary>
        /// Reads the value of a parameter by its identifier.
        /// </summary>
        /// <remarks>The method attempts to retrieve the parameter value from the ECU. If an error
        /// occurs during communication or parsing, the method logs the error and returns null.</remarks>
        /// <param name="id">The unique identifier of the parameter to read. This identifier must correspond to a valid parameter
        /// supported by the ECU.</param>
        /// <returns>A ParameterValue containing the value and metadata of the specified parameter, or null if the read
        /// operation fails.</returns>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);
            try
            {
                byte[] request = BuildSingleReadRequest(id, useCachedIfAvailable);

                byte[] response = null;
                if (request.Length > 1)
                {
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                else
                {
                    // A one-byte request means BuildSingleReadRequest found the DID in the cache,
                    // so the stored response is reused and nothing goes to the ECM. The key is the
                    // one it found: the parameter's DID, or the text before the first "_".
                    response = Byte_Dict[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf("_"))];
                }

                ParameterValue retVal = ParseSingleReadResponse(response, id);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                  new Common.Models.ReturnValue() { Value = retVal, Type = TypeInformation.Get(retVal) }), LogLevel.DEBUG);
                return retVal;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, ClassName, msourName, CurrentMethodName, null, null, ex), LogLevel.ERROR);
                MsgLogger.Instance.Log(ex, LogLevel.ERROR);
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);
            return null;
        }

        /// <summary>
        /// Builds a single read request payload for the specified parameter identifier.
        /// </summary>
        /// <param name="id">The parameter identifier for which to build the read request. Must correspond to a valid parameter known to
        /// the implementation.</param>
        /// <returns>A byte array containing the constructed single read request payload.</returns>
        private byte[] BuildSingleReadRequest(string id, bool useCachedIfAvailable = true)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            List<byte> readDIDRequestBytes = new List<byte>() { 0x22 };

            if (id.Contains("_"))
            {
                // The prefix before "_" is the fallback key; the metadata DID replaces it whenever
                // properties exist.
                var Key = id.Substring(0, id.IndexOf("_"));
                var ParameterObj = GetProperties(id);

                if (ParameterObj != null)
                {
                    Key = ParameterObj.DID;
                }

                // Only a packed id ("DID_name") can be served from the cache. The one-byte 0x22
                // result signals a cache hit to Read, which checks Length > 1.
                if (useCachedIfAvailable && Byte_Dict.ContainsKey(Key))
                {
                    MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                        new Common.Models.ReturnValue() { Value = readDIDRequestBytes.ToArray(), Type = TypeInformation.Get(readDIDRequestBytes.ToArray()) }), LogLevel.DEBUG);
                    return readDIDRequestBytes.ToArray();
                }
                else
                {
                    readDIDRequestBytes.AddRange(StringToByteArray(Key));
                }
            }
            else
            {
                readDIDRequestBytes.AddRange(StringToByteArray(GetProperties(id)?.DID ?? id));
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = readDIDRequestBytes.ToArray(), Type = TypeInformation.Get(readDIDRequestBytes.ToArray()) }), LogLevel.DEBUG);
            return readDIDRequestBytes.ToArray();
        }

        /// <summary>
        /// Parses a response from a single read request and returns the corresponding parameter value. Since cached values will return null if parameter did not exist previously. Safer the clear the cache when navigating screens.
        /// </summary>
        /// <remarks>If the response data indicates a negative response or an invalid payload, the
        /// method returns null. The returned value is derived using the metadata properties associated with the
        /// specified identifier, including any data conversion, scaling, or masking required by the protocol.</remarks>
        /// <param name="payload">The byte array containing the response data received from the ECU. This payload must conform to the expected
        /// structure for the specified parameter identifier.</param>
        /// <param name="id">The unique identifier of the parameter to retrieve. This identifier must correspond to a valid parameter known
        /// to the ECU.</param>
        /// <returns>A ParameterValue instance containing the parsed value and metadata for the specified parameter, or null if
        /// the response is invalid or the parameter cannot be parsed.</returns>
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            ParameterProperties parameterProperties = GetProperties(id);
            if (parameterProperties != null)
            {
                // Every response is stored, positive or negative, replacing any earlier entry, so
                // a failed read overwrites good cached data for that DID.
                if (id.Contains("_"))
                {
                    // DID packed parameter.  Cache the response under its DID.
                    if (!Byte_Dict.ContainsKey(parameterProperties.DID))
                    {
                        Byte_Dict.Add(parameterProperties.DID, payload);
                    }
                    else
                    {
                        Byte_Dict.Remove(parameterProperties.DID);
                        Byte_Dict.Add(parameterProperties.DID, payload);
                    }
                }
                else
                {
                    // Not DID packed parameter.  Cache the response under its id.
                    if (Byte_Dict.ContainsKey(id))
                    {
                        Byte_Dict.Remove(id);
                        Byte_Dict.Add(id, payload);
                    }
                    else
                    {
                        Byte_Dict.Add(id, payload);
                    }
                }

                List<byte> Response = payload.ToList<byte>();

                if ((payload != null) &&
                    (payload.Length > 0) &&
                    (payload[0] == (int)ZenvivanUDSCommand.PositiveResponse + (int)ZenvivanUDSCommand.ReadDataById))
                {
                    // The value starts after the 0x62 SID and the two DID bytes.
                    int ResponseOffset = 3; //0x62 0xXX 0xXX
                    ParameterValue parameterValue = base.BuildParameterValue(parameterProperties, ref ResponseOffset, Response);
                    MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                        new Common.Models.ReturnValue() { Value = parameterValue, Type = TypeInformation.Get(parameterValue) }), LogLevel.DEBUG);
                    return parameterValue;
                }
            }
            else
            {
                // An id without properties still has its raw payload cached, keyed by the id.
                Byte_Dict_Count(id, payload);
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);
            return null;
        }
        /// <summary>
        /// Stores the payload under id, replacing any existing entry.
        /// </summary>
        private void Byte_Dict_Count(string id, byte[] payload)
        {
            if (!Byte_Dict.ContainsKey(id))
            {
                Byte_Dict.Add(id, payload);
            }
            else
            {
                Byte_Dict.Remove(id);
                Byte_Dict.Add(id, payload);
            }

        }

        /// <summary>
        /// Builds a request message to write a single parameter value to the target device.
        /// </summary>
        /// <param name="id">The identifier of the parameter to write. Must correspond to a valid parameter on the target device.</param>
        /// <param name="value">The value to assign to the specified parameter. The value must be compatible with the parameter's expected
        /// data type and range.</param>
        /// <returns>A byte array containing the constructed single write request message.</returns>
        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            ParameterProperties parameterProperties = GetProperties(id);

            List<byte> returnList = new List<byte>() { 0x2E }; // this is the 2E request
            if (id.Contains("_"))
            {
                returnList.AddRange(StringToByteArray(parameterProperties.DID));

                //Get the ALREADY STORED DID data and update that with the new Value for that parameter
                byte[] data = new byte[Byte_Dict[parameterProperties.DID].Length];
                Byte_Dict[parameterProperties.DID].CopyTo(data, 0);

                // 46 is 0x2E. Overwriting the 0x62 response SID turns the cached record into a
                // write request while keeping the two DID bytes that follow.
                data[0] = 46;  // replace the response SID with the 2E request SID

                List<byte> NewValue = new List<byte> { };
                ConvertParameterValueToBytes(value, parameterProperties, ref NewValue);

                // The first 24 bits are the response header (SID plus the two DID bytes), so
                // StartBit is relative to the data after it. For example StartBit 5 writes at bit
                // 29 of the copied buffer.
                var writeRequest = ByteArrayHelper.WriteBytes(data, (parameterProperties.StartBit + 24), parameterProperties.BitLength, NewValue.ToArray());
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                    new Common.Models.ReturnValue() { Value = writeRequest, Type = TypeInformation.Get(writeRequest) }), LogLevel.DEBUG);

                return writeRequest;
            }
            else
            {
                returnList.AddRange(StringToByteArray(id));
            }

            ConvertParameterValueToBytes(value, parameterProperties, ref returnList);
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = returnList.ToArray(), Type = TypeInformation.Get(returnList.ToArray()) }), LogLevel.DEBUG);
            return returnList.ToArray();
        }


        /// <summary>
        /// Writes the specified parameter values to the target device and returns the identifiers of the parameters
        /// that were not written.
        /// </summary>
        /// <remarks>If an error occurs when writing to a device, the method continues attempting to
        /// write the remaining parameters and returns the identifiers of those that failed. Negative responses from the device (such as unsupported
        /// parameters or write errors) are handled internally and include the corresponding parameter identifiers in the result. If no parameters are written, an
        /// exception may be thrown. The ECU is not guaranteed to react to write requests until after a call to ECU Reset</remarks>
        /// <param name="values">A dictionary containing parameter identifiers as keys and their corresponding values to be written. Each key
        /// represents a writable parameter, and the value specifies the new value to assign.</param>
        /// <returns>A list of parameter identifiers (keys from the input dictionary) for which the values were not
        /// written.</returns>
        /// <exception cref="DiagnosticException">Thrown if there was an exception writing to device.  (Does not include unsupported or invalid parameters.)</exception>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);
            try
            {
                List<string> returnList = new List<string>();

                foreach (string id in values.Keys)
                {
                    byte[] request = BuildSingleWriteRequest(id, values[id]);
                    byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);

                    var parameter = ParseSingleWriteResponse(response, id);

                    if (parameter != null)
                    {
                        returnList.Add(id);
                    }

                    // The write is followed by a fresh read that skips the cache, so the cached
                    // record for the DID reflects what the ECM now holds before the next packed
                    // write of the same DID is built.
                    Read(id, false); //Read back the parameter value since device won't send us a response if it accepted our write.

                    // Only a three-byte 0x7F 0x2E RequestOutOfRange reply aborts the remaining
                    // writes; other negative replies just leave the id out of the result.
                    if (response != null && response.Length == 3 && response[0] == (byte)ZenvivanUDSCommand.NegativeResponse
                       && response[1] == (byte)ZenvivanUDSCommand.WriteDataById && response[2] == (byte)ZenvivanUDSNegativeCode.RequestOutOfRange)
                    {
                        MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.ERROR, ClassName, msourName, CurrentMethodName, null,
                            new Common.Models.ReturnValue() { Value = returnList.ToArray(), Type = TypeInformation.Get(returnList.ToArray()) }), LogLevel.DEBUG);

                        throw new DiagnosticException(DiagnosticErrorCodes.WriteError,
                            string.Format(@"ECM responded with error code {0} (Request Out of Range).  One or more of the write parameters may be out of acceptable range for this operating mode.", response[2]));
                    }

                }

                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                    new Common.Models.ReturnValue() { Value = returnList.ToArray(), Type = TypeInformation.Get(returnList.ToArray()) }), LogLevel.DEBUG);
                return returnList;
            }
            catch (DiagnosticException ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.ERROR, ClassName, msourName, CurrentMethodName, null, null, ex), LogLevel.ERROR);

                // Only WriteError is rethrown. Any other failure falls through to report every
                // requested key as failed, including ids that were written.
                if (ex.ErrorCode == (int)DiagnosticErrorCodes.WriteError)
                {
                    throw ex;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.ERROR, ClassName, msourName, CurrentMethodName, null, null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                    new Common.Models.ReturnValue() { Value = values.Keys.ToList(), Type = TypeInformation.Get(values.Keys.ToList()) }), LogLevel.DEBUG);
            // After a swallowed exception every requested key is reported as failed.
            return values.Keys.ToList();
        }

        /// <summary>
        /// Parses a response message containing diagnostic trouble codes (DTCs) and converts it into a list of DTCValue
        /// objects.
        /// </summary>
        /// <remarks>If the response message does not start with the expected command byte, or if a
        /// negative response is received, the method returns null or an empty list, respectively. This method assumes
        /// that each DTC entry occupies four bytes in the payload and that the payload contains only complete DTC
        /// entries.</remarks>
        /// <param name="payload">The byte array containing the raw response data from a DTC read operation. The array must begin with the
        /// expected response command byte and contain DTC information in the expected format.</param>
        /// <returns>A list of DTCValue objects parsed from the response payload. Returns an empty list if the payload is
        /// empty or contains only a header. Returns null if the response indicates a negative result.</returns>
        protected override List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null, null), LogLevel.DEBUG);

            List<DTCValue> dtcList = new List<DTCValue>();
            //The response buffer should have 4 bytes per DTC depending on number of DTCs to be read.
            if ((payload != null) && (payload.Length > 0) && (payload[0] == (byte)ZenvivanUDSCommand.PositiveResponse + (byte)ZenvivanUDSCommand.ReadDTCInformation))
            {
                //Parse the DTCs starting after the header response data byte.  There are four bytes per DTC.
                uint spn;
                // This repeats the check made on the enclosing if, so it is always true here.
                if (payload != null && payload.Length > 0)// The first byte is the Response SID;therefore skip the first byte;
                {
                    // Entries start at index 3, after the SID and two header bytes, and are four
                    // bytes each (three DTC bytes and one status byte). A trailing partial entry
                    // is ignored; for example a 13-byte payload yields two DTCs, at indexes 3 and
                    // 7.
                    for (int i = 3; (i + 4) <= payload.Length; i += 4)//start after Command and number of Dtc 
                    {
                        byte[] escam_dtc = ExtractBytes(payload, i, 2, false, false);
                        byte[] status = ExtractBytes(payload, i + 3, 1, false, false);
                        byte[] pid_dtc = ExtractBytes(payload, i, 3, false, false);

                        // spn holds the three DTC bytes of the entry; fmi is the low five bits of
                        // the third. For bytes 0x12 0x34 0x56, spn is 0x123456 and fmi is 0x16.
                        spn = payload[i];
                        spn = (spn << 8);
                        spn += payload[i + 1];
                        spn = (spn << 8);
                        spn += payload[i + 2];

                        uint fmi = spn & (31);

                        uint pid = 0;
                        // The top three bits of the third byte become bits 16 to 18, the second
                        // byte stays in bits 8 to 15 and the first byte moves to bits 0 to 7. For
                        // spn 0x123456 the result is ((0x40 << 11) + 0x3400 + 0x12) = 0x23412.
                        pid += ((spn & 224) << 11);
                        pid += spn & (65280);
                        pid += ((spn & 16711680) >> 16);

                        DTCValue dtcValue = new DTCValue();
                        dtcValue.Code = (long)ConvertTo<ulong>(escam_dtc, 0, false);
                        dtcValue.Status = (int)ConvertTo<ulong>(status, 0, false);
                        dtcValue.PCode = (long)ConvertTo<ulong>(pid_dtc, 0, false);
                        dtcValue.SPN = pid;
                        dtcValue.FMI = (byte)fmi;

                        dtcList.Add(dtcValue);
                    }
                }



            }
            else if ((payload != null) && (payload.Length > 0) && (payload[0] == (byte)ZenvivanUDSCommand.NegativeResponse))
            {
                // A null return marks a negative response. A payload that is empty or has any
                // other first byte gives an empty list.
                dtcList = null;
            }

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = dtcList, Type = TypeInformation.Get(dtcList) }), LogLevel.DEBUG);
            return dtcList;
        }

        /// <summary>
        ///  buils the Request for reading freeze frame data
        /// </summary>
        /// <param name="dTCValue"></param>
        /// <param name="occurenceCounter"></param>
        /// <returns></returns>
        protected override byte[] BuildReadFFRequest(DTCValue dTCValue, byte occurenceCounter = 255)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            List<Argument> inputArgs = new List<Argument>();
            inputArgs.Add(new Argument { Name = "DTCValue", Value = dTCValue });
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, inputArgs, null), LogLevel.DEBUG);

            List<byte> request = new List<byte>(); //0x19 0x06

            request.Add((byte)ZenvivanUDSCommand.ReadDTCInformation);
            request.Add((byte)PIDServiceCommand.ReadDTC_With_SnapshotRecordIDInformation);
            // Only the lower 24 bits of PCode are sent, most significant byte first, matching the
            // three bytes read into PCode in ParseReadDTCResponse.
            request.Add((byte)((dTCValue.PCode >> 16) & 0xFF));
            request.Add((byte)((dTCValue.PCode >> 8) & 0xFF));
            request.Add((byte)(dTCValue.PCode & 0xFF));
            // The record number is always 0xFF; the occurenceCounter argument is not used.
            request.Add(0xFF);//should be having occurrence counter

            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                new Common.Models.ReturnValue() { Value = request, Type = TypeInformation.Get(request) }), LogLevel.DEBUG);
            return request.ToArray();
        }

        /// <summary>
        /// The extended data record (count and lamps) is asked for by the DTC's three bytes, PCode,
        /// as the freeze frame is; Code holds only its first two.
        /// </summary>
        protected override byte[] BuildDTCExtendedDataRecordRequest(DTCValue dTCValue)
        {
            return base.BuildDTCExtendedDataRecordRequest(new DTCValue { Code = dTCValue.PCode });
        }

        /// <summary>
        /// Parses the response bytes from a Read Freeze Frame (UDS service 0x19) request and returns a
        /// dictionary keyed by the snapshot (freeze frame record) identifier containing the list of parameter values
        /// found in that snapshot.
        /// </summary>
        /// <param name="response">The raw response payload received from the ECU for the Read Freeze Frame request. The payload must be a
        /// positive response packet starting with the DTC byte and include the snapshot data according to the expected
        /// format.</param>
        /// <returns>
        /// A dictionary where the key is the snapshot identifier (always 1, the first UDS snapshot record) and the value is a list of ParameterValue objects
        /// representing the decoded parameters in that snapshot. Returns null for a negative response and an empty
        /// dictionary if the response cannot be parsed.
        /// </returns>
        protected override Dictionary<int, List<ParameterValue>> ParseReadFFResponse(byte[] response)
        {
            string CurrentMethodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            List<Argument> inputArgs = new List<Argument>();
            inputArgs.Add(new Argument { Name = "SnapShotResponse", Value = response });
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, inputArgs, null), LogLevel.DEBUG);

            Dictionary<int, List<ParameterValue>> freezeFrame = new Dictionary<int, List<ParameterValue>>();

            try
            {
                // Parameters are looked up by the ids "1" to "117". Ids with no properties are
                // skipped, and a failure on one id is logged without stopping the others.
                int freezeFrame_data_length = 117;
                int Next_Byte;
                // Offset in bytes to the start of the snapshot data inside the response, added to
                // each parameter's position.
                Next_Byte = 7;

                if ((response != null) && (response.Length > 0) && response[0] == (byte)ZenvivanUDSCommand.PositiveResponse + (byte)ZenvivanUDSCommand.ReadDTCInformation)
                {
                    List<ParameterValue> returnList = new List<ParameterValue>();
                    for (int i = 1; i <= freezeFrame_data_length; i++)
                    {
                        try
                        {
                            //Get parameter
                            ParameterProperties parameterProperties_FF = GetProperties(i.ToString());
                            int startByte = 0;
                            int byteOffset = 0;
                            int bitOffset = 0;
                            if (parameterProperties_FF != null)
                            {
                                // The DID is expected to be "startByte_byteOffset". Bit position =
                                // (7 + startByte + byteOffset) * 8 + StartBit; for example "2_3"
                                // with StartBit 4 gives bit 100.
                                string[] DIDArray = parameterProperties_FF.DID?.Split('_');
                                // A DID without "_" makes DIDArray[1] throw, and that parameter is
                                // skipped by the catch around it.
                                Int32.TryParse(DIDArray[0], out startByte);
                                Int32.TryParse(DIDArray[1], out byteOffset);
                                bitOffset = parameterProperties_FF.StartBit;

                                byte[] dataBytes;
                                switch (i)
                                {
                                    // Ids 48, 64 and 42 use ExtractBytesBFixed, which numbers bits
                                    // MSB-first within each byte. Every other id uses ExtractBits.
                                    case 48:
                                        dataBytes = ExtractBytesBFixed(response, (Next_Byte + startByte + byteOffset) * 8 + bitOffset, parameterProperties_FF.BitLength, false);
                                        break;
                                    case 64:
                                        dataBytes = ExtractBytesBFixed(response, (Next_Byte + startByte + byteOffset) * 8 + bitOffset, parameterProperties_FF.BitLength, false);
                                        break;
                                    case 42:
                                        dataBytes = ExtractBytesBFixed(response, (Next_Byte + startByte + byteOffset) * 8 + bitOffset, parameterProperties_FF.BitLength, false);
                                        break;
                                    default:
                                        dataBytes = ExtractBits(response, (Next_Byte + startByte + byteOffset) * 8 + bitOffset, parameterProperties_FF.BitLength, false);
                                        break;
                                }

                                ulong rawValue = ConvertTo<ulong>(dataBytes, 0, false);

                                if (parameterProperties_FF.Mask != 0)
                                {
                                    rawValue &= (ulong)parameterProperties_FF.Mask;
                                }
                                // engValue = (raw * multiplier + offset) / denominator; a zero
                                // denominator skips the division. For example raw 200, multiplier
                                // 0.5, offset -40 and denominator 1 give 60.
                                double engValue = (rawValue * parameterProperties_FF.ScalarMultiplier) + parameterProperties_FF.Offset;
                                if (parameterProperties_FF.Denominator != 0)
                                {
                                    engValue /= parameterProperties_FF.Denominator;
                                }

                                ParameterValue value = new ParameterValue(null);
                                value.Id = parameterProperties_FF.Id;
                                value.Type = parameterProperties_FF.DataType;
                                value.Value = engValue;

                                if (parameterProperties_FF.DataType == ValueDataType.String)
                                {
                                    // The bytes are reversed before decoding so the text comes out
                                    // in reading order.
                                    Array.Reverse(dataBytes);
                                    value.Value = System.Text.Encoding.UTF8.GetString(dataBytes);
                                }

                                returnList.Add(value);
                            }
                        }
                        catch (Exception ex)
                        {
                            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.ERROR, ClassName + i.ToString(), msourName, CurrentMethodName, null, null, ex), LogLevel.ERROR);
                        }
                    }

                    // All parameters go into the single snapshot record 1 (UDS record numbers start at 1).
                    freezeFrame.Add(1, returnList);
                    MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.DEBUG, ClassName, msourName, CurrentMethodName, null,
                        new Common.Models.ReturnValue() { Value = freezeFrame, Type = TypeInformation.Get(freezeFrame) }), LogLevel.DEBUG);
                    return freezeFrame;
                }
                else if ((response != null) && (response.Length > 0) && (response[0] == (byte)ZenvivanUDSCommand.NegativeResponse))
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.ERROR, ClassName, msourName, CurrentMethodName, null, null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(LogLevel.ERROR, ClassName, msourName, CurrentMethodName, null, null), LogLevel.ERROR);
            // An empty dictionary here means the response was missing, was not recognised, or
            // parsing failed. Only an explicit negative response gives null.
            return new Dictionary<int, List<ParameterValue>>();
        }

        /// <summary>
        /// Used in extracting requested parameters from the byte array.
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="startBit"></param>
        /// <param name="bitLength"></param>
        /// <param name="leastSignificantBitFirst"></param>
        /// <returns></returns>
        private byte[] ExtractBytesBFixed(byte[] bytes, int startBit, int bitLength, bool leastSignificantBitFirst)
        {
            // The bit range must lie fully inside the array; otherwise ArgumentException is
            // thrown.
            if (bytes == null || startBit < 0 || bitLength <= 0 || startBit + bitLength > bytes.Length * 8)
                throw new ArgumentException();

            List<bool> bits = new List<bool>();
            for (int i = 0; i < bytes.Length; i++)
            {
                List<bool> vb = new List<bool>();
                for (int j = 0; j < 8; j++)
                {
                    vb.Add((bytes[i] & (1 << j)) != 0);
                }
                // Each byte is unpacked MSB-first, so bit index 0 is the top bit of bytes[0].
                vb.Reverse();
                bits.AddRange(vb);
            }
            if (leastSignificantBitFirst)
            {
                bits.Reverse();
            }
            // Extract only the requested range
            bool[] extracted = new bool[bitLength];
            var bits_revers = bits.GetRange(startBit, bitLength);
            // The reversal puts the last bit of the range first, so result bit 0 is the least
            // significant. For example bits 4 to 11 of 0xAB 0xCD give 0xBC.
            bits_revers.Reverse();
            extracted = bits_revers.ToArray();
            // Convert bool array to byte array (LSB first per byte)
            int outlen = (bitLength + 7) / 8;
            byte[] result = new byte[outlen];
            for (int i = 0; i < bitLength; i++)
            {
                if (extracted[i])
                {
                    result[i / 8] |= (byte)(1 << (i % 8));
                }
            }
            return result;
        }
    }
}
