namespace CommServices.Services.Comms
{
    using System.Collections.Generic;
    using System.Linq;
    using Applications.Core;
    using Common;
    using Common.Exceptions;
    using Common.Models;
    using CommServices.Models;
    using MetadataServices.Metadata;
    using MetadataServices.Models;
    using System;
    using System.Reflection;
    using System.Text.RegularExpressions;
    using System.Threading;

    /// <summary>
    /// Implements ICommService interface for UDS standard.
    /// </summary>
    public abstract partial class UDSCommService : CommService, IUDSCommService
    {
        #region Fields

        /// <summary>
        /// Instance of the tool.
        /// </summary>
        protected byte[] _toolInstance;

        /// <summary>
        /// ID of the tool.
        /// </summary>
        protected byte[] _toolID;

        /// <summary>
        /// App version of the tool.
        /// </summary>
        protected byte[] _toolAppVersion;
        #endregion

        #region Public and Protected Methods
        /// <summary>
        /// Gets Security public key.
        /// </summary>
        /// <returns>Security public key</returns>
        protected abstract string GetPublicKey();

        /// <summary>
        /// Calculates the Key based on seed.
        /// </summary>
        /// <param name="accessLevel">Varient of UDS protocol to use.</param>
        /// <param name="publicKey">The public key provided for algorithm.</param>
        /// <param name="seed">Seed received from receiver.</param>
        /// <returns>Key value.</returns>
        protected abstract byte[] CalculateKey(int accessLevel, string publicKey, byte[] seed);

        /// <summary>
        /// Calculates the Key for the security level; by default the level's code goes to the
        /// integer variant.
        /// </summary>
        protected virtual byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            return CalculateKey((int)accessLevel, publicKey, seed);
        }

        #endregion Public and Protected methods
        #region Constructors and Destructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UDSCommService"/> class.
        /// </summary>
        /// <param name="workingDir">Working directory contatining the VCI interface files.</param>
        /// <param name="commsConfigurations">Communications Configuration combinations object.</param>
        protected UDSCommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, commsConfigurations)
        {
            // This holds the runtime type name of the Assembly object, not of this class.
            _className = Assembly.GetExecutingAssembly().GetType().Name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UDSCommService"/> class.
        /// </summary>
        /// <param name="workingDir">Working directory contatining the VCI interface files.</param>
        /// <param name="metadataService">A reference to the IMetadataService instance.</param>
        /// <param name="commsConfigurations">Communications Configuration combinations object.</param>
        protected UDSCommService(string workingDir, IMetadataService metadataService, List<ICommsConfiguration> commsConfigurations = null) : base(workingDir, metadataService, commsConfigurations)
        {
            _className = Assembly.GetExecutingAssembly().GetType().Name;
        }

        /// <summary>
        /// Sets tool details.
        /// </summary>
        /// <param name="toolInstance">Instance of the tool.</param>
        /// <param name="toolID">ID of the tool.</param>
        /// <param name="toolAppVersion">App version of the tool.</param>
        public virtual void SetToolDetails(byte[] toolInstance, byte[] toolID, byte[] toolAppVersion)
        {
            var methodName = "SetToolDetails";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = nameof(toolInstance), Value = toolInstance, Type = "Byte[]" },
                    new Argument { Name = nameof(toolID), Value = toolID, Type = "Byte[]" },
                    new Argument { Name = nameof(toolAppVersion), Value = toolAppVersion, Type = "Byte[]" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            _toolInstance = toolInstance;
            _toolID = toolID;
            _toolAppVersion = toolAppVersion;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName), LogLevel.TRACE);
        }

        /// <summary>
        /// Sets the diagnostic session.
        /// </summary>
        /// <param name="sessionType">Type of session.</param>
        /// <param name="timeoutMilliSeconds">Timeout milli seconds.</param>
        /// <param name="retryAttemptsCountOnFailure">Retry attempts count on failure.</param>
        /// <param name="retryDelayTimeMilliSeconds">Retry delay time milli seconds.</param>
        /// <returns>true if success, false otherwise</returns>
        public bool SetSession(SessionType sessionType, short timeoutMilliSeconds = 2000, uint retryAttemptsCountOnFailure = 0, short retryDelayTimeMilliSeconds = 1000)
        {
            var methodName = nameof(SetSession);

            var arguments = new List<Argument>
            {
                new Argument { Name = "Session Type", Value = sessionType },
                new Argument { Name = "Timeout Milli Seconds", Value = timeoutMilliSeconds },
                new Argument { Name = "Retry Attempts Count On Failure", Value = retryAttemptsCountOnFailure },
                new Argument { Name = "Retry Delay Time Milli Seconds", Value = retryDelayTimeMilliSeconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            try
            {
                byte[] setSessionRequest = GetSetSessionRequest(sessionType);

                byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, setSessionRequest, timeoutMilliSeconds);

                bool isSuccess = GetSetSessionResponse(response);

                // Every retry is a full recursive SetSession call with no retries of its own, so
                // the total number of attempts is at most 1 + retryAttemptsCountOnFailure. Note
                // that retries run even when the first attempt already succeeded.
                for (uint retryCount = 0; retryCount < retryAttemptsCountOnFailure; retryCount++)
                {
                    Thread.Sleep(retryDelayTimeMilliSeconds);
                    isSuccess = SetSession(sessionType, timeoutMilliSeconds, 0, 1000);

                    // The failure is logged only after the last retry, and it is logged whatever
                    // isSuccess holds.
                    if (retryCount == retryAttemptsCountOnFailure - 1)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, methodName, null, new ReturnValue { Value = isSuccess, Type = "Boolean" }), LogLevel.CRITICAL);
                    }

                    if (isSuccess)
                    {
                        break;
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = isSuccess, Type = "Boolean" }), LogLevel.CRITICAL);
                return isSuccess;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
                return false;
            }
        }

        /// <summary>
        /// Enables security mode for the provided level.
        /// </summary>
        /// <param name="accessLevel">The level to be enabled.</param>
        /// <param name="timeoutMilliSeconds">The timeout in milli seconds.</param>
        /// <returns>true if success, false otherwise</returns>
        public virtual bool EnableSecurity(SecurityAccessLevel accessLevel, short timeoutMilliSeconds = 2000)
        {
            var methodName = "EnableSecurity";

            List<Argument> arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "Security Access Level", Value = accessLevel });
            arguments.Add(new Argument { Name = "Timeout Milli Seconds", Value = timeoutMilliSeconds });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            try
            {
                // GetPublicKey and CalculateKey are left to subclasses, so the key algorithm
                // depends on the concrete unit type.
                string publicKey = GetPublicKey();
                byte[] seedRequest = BuildSEEDRequest(accessLevel);

                byte[] seedResponse = _controller.VCIChannel.ExecuteRawRequest(_connectionID, seedRequest, timeoutMilliSeconds);
                byte[] seed = ParseSEEDResponse(seedResponse);

                // A seed of four zero bytes means the level is already unlocked, so no key is
                // calculated or sent.
                if (!SecurityEnabledAlready(seed))
                {
                    byte[] key = CalculateKey(accessLevel, publicKey, seed);

                    var requestPayload = BuildSendKeyRequest(accessLevel, key);

                    var sendKeyResponse = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = sendKeyResponse, Type = "Byte[]" }), LogLevel.TRACE);

                    return ParseSendKeyResponse(sendKeyResponse);
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            return false;
        }

        /// <summary>
        /// Read DTCs using the status mask.
        /// </summary>
        /// <param name="statusMask">The status of the DTC.</param>
        /// <returns>List of DTCs.</returns>
        public List<DTCValue> ReadDTCs(byte statusMask)
        {
            var methodName = "ReadDTCs";

            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "Status Mask", Value = statusMask });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            List<DTCValue> dtcs = new List<DTCValue>();

            try
            {
                var requestPayload = BuildReadDTCRequest(statusMask);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = response, Type = "Byte[]" }), LogLevel.TRACE);

                dtcs = ParseReadDTCResponse(response);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "List<DTCValue>", Value = dtcs }), LogLevel.TRACE);
            return dtcs;
        }

        /// <summary>
        /// Clear DTCs.
        /// </summary>
        /// <returns>true if success, false otherwise</returns>
        public virtual bool ClearDTCs()
        {
            var methodName = "ClearDTCs";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName), LogLevel.TRACE);

            bool isSuccess = false;

            try
            {
                var requestPayload = GetClearDTCsRequest();

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = response, Type = "Byte[]" }), LogLevel.TRACE);

                isSuccess = ParseClearDTCsResponse(response);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = isSuccess, Type = "Boolean" }), LogLevel.TRACE);
            return isSuccess;
        }

        /// <summary>
        /// Read freeze frame data for a given DTC and Occurence counter
        /// </summary>
        /// <param name="dTCValue">The DTC</param>
        /// <param name="occurenceCounter">The occurence counter</param>
        /// <returns>Freeze Frame Data</returns>
        public Dictionary<int, List<ParameterValue>> ReadFreezeFrameData(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            var methodName = "ReadFreezeFrameData";

            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "DTC", Value = dTCValue });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            Dictionary<int, List<ParameterValue>> values = null;

            try
            {
                var requestPayload = BuildReadFFRequest(dTCValue, occurenceCounter);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                values = ParseReadFFResponse(response);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = values, Type = "Dictionary<int, List<ParameterValue>>" }), LogLevel.TRACE);
            return values;
        }


        /// <summary>
        /// Get DTC counter for given DTC
        /// </summary>
        /// <param name="dTCValue" > The DTC </param>
        /// <returns>Count</returns>
        public virtual long ReadDTCCount(DTCValue dTCValue)
        {
            var methodName = "ReadDTCCount";

            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "DTC", Value = dTCValue });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            long count = 0;
            try
            {
                var requestPayload = BuildDTCCountRequest(dTCValue);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                count = ParseReadDTCCountResponse(response);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = count, Type = "Long" }), LogLevel.TRACE);
            return count;
        }

        /// <summary>
        /// Build request for Get DTC count
        /// </summary>
        /// <param name="dTCValue">DTC for which count is requested</param>
        /// <returns>Request</returns>
        protected virtual byte[] BuildDTCCountRequest(DTCValue dTCValue)
        {
            // The 24-bit DTC code is sent big-endian. For example, Code 0x123456 becomes 12 34 56.
            return (new List<byte> { Request.ReadDtcInfo, 0x06,
            (byte)((dTCValue.Code >> 16) & 0xFF),
            (byte)((dTCValue.Code >> 8) & 0xFF),
            (byte)((dTCValue.Code) & 0xFF),
            0x01 }).ToArray();
        }

        /// <summary>
        /// Parse response for Get DTC Count
        /// </summary>
        /// <param name="response">response</param>
        /// <returns>Count</returns>
        protected virtual long ParseReadDTCCountResponse(byte[] response)
        {
            var methodName = "ParseReadDTCCountResponse";
            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "response", Value = response });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            // The 2-byte occurrence count is read at offset 7, at the same position in the
            // response to either ReadDtcInfo 0x06 request.
            int startIndex = 0x07;

            var data = ExtractBytes(response, startIndex, 2, false, false);
            var occurenceDataLength = (long)ConvertTo<ulong>(data, 0, false);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = occurenceDataLength, Type = "Long" }), LogLevel.TRACE);
            return occurenceDataLength;
        }

        /// <summary>
        /// Parse response for freeze frame data.
        /// </summary>
        /// <param name="response">response</param>
        /// <returns>Freeze frame data per record number.</returns>
        protected virtual Dictionary<int, List<ParameterValue>> ParseReadFFResponse(byte[] response)
        {
            var methodName = "ParseReadFFResponse";
            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "response", Value = response });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            if (response != null && response.Length > 0 && response[0] == Response.Positive + Request.ReadDtcInfo)
            {
                int parameterCount;
                int position = 6;
                int recordNumber;
                int didLength = 2;
                int parameterPosition = 0;
                var freezeFrames = new Dictionary<int, List<ParameterValue>>();
                bool hasMoreRecords = true;

                while (hasMoreRecords)
                {
                    // Each record starts with a record-number byte and a parameter-count byte.
                    // Parsing starts at offset 6, after the response header and the echoed DTC and
                    // status bytes.
                    recordNumber = response[position];
                    var parameters = new List<ParameterValue>();

                    try
                    {
                        // An out-of-range read of the count byte is caught here and treated as a
                        // record with no parameters, so a truncated tail still produces an entry.
                        parameterCount = response[position + 1];
                        position += 2;
                    }
                    catch
                    {
                        parameterCount = 0;
                    }

                    for (int index = 0; index < parameterCount; index++)
                    {
                        var didBytes = ExtractBytes(response, position, 2, false, false);
                        var did = (long)ConvertTo<ulong>(didBytes, 0, false);
                        var properties = GetPropertiesForFreezeFrameParameters(did.ToString("X4"));
                        // Each parameter is a 2-byte DID followed by BitLength / 8 data bytes. For
                        // example, a 16-bit parameter takes 2 + 2 = 4 bytes, and position moves
                        // forward by that amount.
                        var byteLength = properties.BitLength / 8;
                        var data = ExtractBytes(response, position + didLength, byteLength, properties.ByteOrder == ByteOrder.LittleEndian, false);
                        var parameterValue = BuildParameterValue(properties, ref parameterPosition, data.ToList());
                        parameters.Add(parameterValue);
                        // BuildParameterValue advances parameterPosition inside the extracted data
                        // slice, so it is reset for each parameter and position itself is moved
                        // forward by hand.
                        parameterPosition = 0;
                        position += 2;
                        position += byteLength;
                    }

                    // Dictionary.Add throws if a record number repeats, and the throw escapes to
                    // the caller's catch.
                    freezeFrames.Add(recordNumber, parameters);

                    // The loop stops once fewer than 4 bytes remain, which is too few for another
                    // record header plus one DID. A remainder of 1 to 3 bytes is ignored.
                    if (position + 4 > response.Length)
                    {
                        hasMoreRecords = false;
                    }
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = freezeFrames, Type = "Dictionary<int, List<ParameterValue>>" }), LogLevel.TRACE);
                return freezeFrames;
            }

            // A negative response gives null, while an unrecognised response gives an empty
            // dictionary. Callers can use this to tell "unit refused" apart from "unexpected
            // reply".
            if (response != null && response.Length > 0 && response[0] == Response.Negative)
            {
                return null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, methodName, null, null, null), LogLevel.CRITICAL);
            return new Dictionary<int, List<ParameterValue>>();
        }

        /// <summary>
        /// Build request for freeze frame data.
        /// </summary>
        /// <param name="dTCValue">DTC for which the freeze frame is requested</param>
        /// <param name="occurenceCounter">The occurence counter</param>
        /// <returns>Request</returns>
        protected virtual byte[] BuildReadFFRequest(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            return (new List<byte> { Request.ReadDtcInfo, 0x04,
            (byte)((dTCValue.Code >> 16) & 0xFF),
            (byte)((dTCValue.Code >> 8) & 0xFF),
            (byte)((dTCValue.Code) & 0xFF),
            occurenceCounter }).ToArray();
        }

        /// <summary>
        /// Reads the given parameters.
        /// </summary>
        /// <param name="ids">List of parameter IDs.</param>
        /// <returns>List of read values.</returns>
        public override List<ParameterValue> Read(List<string> ids)
        {
            var methodName = "Read";
            var values = new List<ParameterValue>();

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "ids", Value = ids, Type = "List<string>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            try
            {
                var requestPayload = BuildGroupReadRequest(ids);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                values = ParseGroupReadResponse(response, ids);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "List<ParameterValue>", Value = values }), LogLevel.TRACE);
            return values;
        }

        /// <summary>
        /// Reads a single parameter.
        /// </summary>
        /// <param name="id">Id of the parameter(ex: AA13, AA13_AL39M).</param>
        /// <param name="useCachedIfAvailable">Whether a cached value may be used.</param>
        /// <returns>The read value.</returns>
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            var methodName = "Read";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "id", Value = id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            ParameterValue value = null;

            try
            {
                var requestPayload = BuildSingleReadRequest(id);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                value = ParseSingleReadResponse(response, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "ParameterValue", Value = value }), LogLevel.TRACE);
            return value;
        }

        /// <summary>
        /// Reads a single parameter and returns the read result.
        /// </summary>
        /// <param name="id">Id of the parameter(ex: AA13, AA13_AL39M).</param>
        /// <param name="useCachedIfAvailable">Whether a cached value may be used.</param>
        /// <returns>The read result.</returns>
        public override IParameterReadResult ReadEx(string id, bool useCachedIfAvailable = true)
        {
            var methodName = "ReadEx";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "id", Value = id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            IParameterReadResult result = null;

            try
            {
                var requestPayload = BuildSingleReadRequest(id);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                result = ParseSingleReadResponseEx(response, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "ParameterValue", Value = result }), LogLevel.TRACE);
            return result;
        }

        /// <summary>
        /// Checks whether the given parameter can be read successfully.
        /// </summary>
        /// <param name="id">Id of the parameter(ex: AA13, AA13_AL39M).</param>
        /// <param name="useCachedIfAvailable">Whether a cached value may be used.</param>
        /// <returns>true if success, false otherwise</returns>
        public override bool CheckParameterReadSuccess(string id, bool useCachedIfAvailable = true)
        {
            var methodName = "CheckParameterReadSuccess";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "id", Value = id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            bool isSuccess = false;

            try
            {
                var requestPayload = BuildSingleReadRequest(id);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                if (response != null && response.Length > 0 && response[0] == Response.Positive + Request.ReadDataByIdentifier)
                {
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "Boolean", Value = isSuccess }), LogLevel.TRACE);
            return isSuccess;
        }

        /// <summary>
        /// Writes the given parameter values.
        /// </summary>
        /// <param name="values">Dictionary of IDs and related parameter values.</param>
        /// <returns>List of IDs that failed to be written.</returns>
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            var methodName = "Write";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "values", Value = values, Type = "Dictionary<string, ParameterValue>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            // Every id counts as failed until a positive response says otherwise, so an exception
            // reports them all as failed.
            var failedIds = values.Keys.ToList();

            try
            {
                var requestPayload = BuildGroupWriteRequest(values);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                failedIds = ParseGroupWriteResponse(response, values.Keys.ToList());
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "List<string>", Value = failedIds }), LogLevel.TRACE);
            return failedIds;
        }

        /// <summary>
        /// Writes the given parameter values and returns the result per parameter.
        /// </summary>
        /// <param name="values">Dictionary of IDs and related parameter values.</param>
        /// <returns>List of write results.</returns>
        public override List<IParameterOperationResult> WriteEx(Dictionary<string, ParameterValue> values)
        {
            var methodName = "Write";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "values", Value = values, Type = "Dictionary<string, ParameterValue>" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            var results = new List<IParameterOperationResult>();

            try
            {
                var requestPayload = BuildGroupWriteRequest(values);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                results = ParseGroupWriteResponseEx(response, values.Keys.ToList());
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "List<IParameterOperationResult>", Value = results }), LogLevel.TRACE);
            return results;
        }

        /// <summary>
        /// Writes a single parameter value.
        /// </summary>
        /// <param name="id">Id of the parameter(ex: AA13, AA13_AL39M).</param>
        /// <param name="value">The value to be written.</param>
        /// <returns>The ID if the write failed, null otherwise.</returns>
        public override string Write(string id, ParameterValue value)
        {
            var methodName = "Write";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "id", Value = id, Type = "String" });
                arguments.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            // The id counts as failed until a positive response says otherwise.
            string failedId = id;

            try
            {
                var requestPayload = BuildSingleWriteRequest(id, value);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                failedId = ParseSingleWriteResponse(response, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "String", Value = failedId }), LogLevel.TRACE);
            return failedId;
        }

        /// <summary>
        /// Writes a single parameter value and returns the result.
        /// </summary>
        /// <param name="id">Id of the parameter(ex: AA13, AA13_AL39M).</param>
        /// <param name="value">The value to be written.</param>
        /// <returns>The write result.</returns>
        public override IParameterOperationResult WriteEx(string id, ParameterValue value)
        {
            var methodName = "Write";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "id", Value = id, Type = "String" });
                arguments.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            IParameterOperationResult result = null;

            try
            {
                var requestPayload = BuildSingleWriteRequest(id, value);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                result = ParseSingleWriteResponseEx(response, id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "IParameterOperationResult", Value = result }), LogLevel.TRACE);
            return result;
        }

        /// <summary>
        /// Parse response for supported Lamp color
        /// </summary>
        /// <param name="response">response</param>
        /// <returns>Lamp color</returns>
        protected virtual CommServices.Models.LampColor ParseSupportedLampColorResponse(byte[] response)
        {

           if(response !=null && response.Length > 6)
            {
                var supportedLamps = ExtractBytes(response, 10, 1, false, true);

                // Bits 0 to 3 of the supported-lamps byte are tested from lowest to highest, so
                // the lowest set bit decides the colour. If no bit is set, MIL is returned.
                if((supportedLamps[0] & 0x01)!=0)
                {
                    return CommServices.Models.LampColor.MIL;
                }
                else if ((supportedLamps[0] & 0x02) != 0)
                {
                    return CommServices.Models.LampColor.Red;
                }
                else if ((supportedLamps[0] & 0x04) != 0)
                {
                    return CommServices.Models.LampColor.Amber;
                }
                else if((supportedLamps[0] & 0x08) != 0)
                {
                    return CommServices.Models.LampColor.Reserved;
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, "ParseLampColorResponse", null, null, null), LogLevel.TRACE);
            }
            return CommServices.Models.LampColor.MIL;

        }

        /// <summary>
        /// Parse response for Lamp color
        /// </summary>
        /// <param name="response">response</param>
        /// <returns>Lamp color</returns>
        protected virtual long ParseLampColorResponse(byte[] response)
        {
            // The guard allows a length of 7, but the extraction reads offsets 10 and 12. What
            // happens on a shorter reply depends on ExtractBytes.
            if (response == null || response.Length <= 6)
            {
                return 0;
            }

            var supportedLamps = ExtractBytes(response, 10, 1, false, true); ////Get the supported Lamps
            var lampStatus = ExtractBytes(response, 12, 1, false, true); ////Get the status of the lamps

            // The first lamp marked as supported in supportedLamps decides the result. The method returns 1
            // only if that same bit is set in the status byte lampStatus.
            for (int bitposition = 0; bitposition < 4; bitposition++)
            {
                if ((supportedLamps[0] & (0x01 << bitposition)) != 0)
                {
                    return (lampStatus[0] & (0x01 << bitposition)) != 0 ? 1 : 0;
                }
            }

            return 0;
        }

        /// <summary>
        /// Parse response for Single Read.
        /// </summary>
        /// <param name="payload">Response Payload.</param>
        /// <param name="id">Id of the parameter(ex: AA13, AA13_AL39M).</param>
        /// <returns>The single value read <see cref="ParameterValue"/>.</returns>
        protected virtual ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            var parameter = GetProperties(id);
            if (parameter != null)
            {
                // ToList runs before the null check, so a null payload throws here rather than
                // falling through to the logged failure.
                var payloadLWM = payload.ToList();
                if (payload != null && payload.Length > 0 && payload[0] == Response.Positive + Request.ReadDataByIdentifier)
                {
                    // The data starts at offset 3, after the service id and the 2-byte DID echo.
                    var position = 3;

                    return BuildParameterValue(parameter, ref position, payloadLWM);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, "ParseSingleReadResponse", null, null, null), LogLevel.CRITICAL);
            return null;
        }

        /// <summary>
        /// Parses the response to a ReadDataByIdentifier request for several DIDs: each value
        /// follows its 2-byte DID echo, in the order of the request.
        /// </summary>
        protected virtual List<ParameterValue> ParseGroupReadResponse(byte[] payload, List<string> ids)
        {
            var values = new List<ParameterValue>();
            if (payload != null && payload.Length > 0 && payload[0] == Response.Positive + Request.ReadDataByIdentifier)
            {
                var payloadList = payload.ToList();
                var position = 1;
                foreach (var id in ids)
                {
                    position += 2;
                    values.Add(BuildParameterValue(GetProperties(id), ref position, payloadList));
                }
            }

            return values;
        }

        /// <summary>
        /// Parses the response to a single ReadDataByIdentifier request; a negative response
        /// carries its code at byte 2.
        /// </summary>
        protected virtual IParameterReadResult ParseSingleReadResponseEx(byte[] payload, string id)
        {
            if (payload != null && payload.Length > 2 && payload[0] == Response.Negative)
            {
                return new ParameterReadResult(id, Common.Status.FAILED, payload[2], null);
            }

            var value = ParseSingleReadResponse(payload, id);
            return new ParameterReadResult(id, value != null ? Common.Status.OK : Common.Status.FAILED, 0, value);
        }

        /// <summary>
        /// Builds the group read request payload.
        /// </summary>
        /// <param name="ids">List of request IDs.</param>
        /// <returns>Request payload.</returns>
        protected byte[] BuildGroupReadRequest(List<string> ids)
        {
            var request = new List<byte> { Request.ReadDataByIdentifier };
            foreach (var id in ids)
            {
                // An id containing "_" is a named parameter whose DID comes from metadata.
                // Otherwise the id itself is taken as the hex DID.
                if (id.Contains("_") || id.Any(c => !Uri.IsHexDigit(c)))
                {
                    var parameter = GetProperties(id);
                    request.AddRange(StringToByteArray(parameter.DID));
                }
                else
                {
                    request.AddRange(StringToByteArray(id));
                }
            }

            return request.ToArray();
        }

        /// <summary>
        /// Builds the single read request payload.
        /// </summary>
        /// <param name="id">Id of the request(ex: AA13, AA13_AL39M).</param>
        /// <returns>Request payload.</returns>
        protected byte[] BuildSingleReadRequest(string id)
        {
            var request = new List<byte> { Request.ReadDataByIdentifier };
            if (id.Contains("_") || id.Any(c => !Uri.IsHexDigit(c)))
            {
                var parameter = GetProperties(id);
                request.AddRange(StringToByteArray(parameter.DID));
            }
            else
            {
                request.AddRange(StringToByteArray(id));
            }

            return request.ToArray();
        }

        /// <summary>
        /// Converts the byte stream to long value.
        /// </summary>
        /// <param name="payload">The byte array stream.</param>
        /// <returns>The long value.</returns>
        protected long ConvertToLong(byte[] payload)
        {
            long value = 0;
            foreach (var p in payload)
            {
                // Bytes are taken big-endian. More than 8 bytes overflow long, and the high bytes
                // are lost.
                value <<= 8;
                value += p;
            }

            return value;
        }

        /// <summary>
        /// Converts the hex value to byte array.
        /// </summary>
        /// <param name="hex">The string hex value.</param>
        /// <returns>The byte array.</returns>
        protected byte[] StringToByteArray(string hex)
        {
            // The string is taken two hex characters per byte. For example, "AA13" becomes AA 13.
            // An odd-length string throws on the last Substring call.
            return Enumerable.Range(0, hex.Length)
                             .Where(x => x % 2 == 0)
                             .Select(x => Convert.ToByte(hex.Substring(x, 2), 16))
                             .ToArray();
        }

        /// <summary>
        /// Converts the parameter value to byte array based on the provided metadata.
        /// </summary>
        /// <param name="parameterValue">The value to be converted.</param>
        /// <param name="properties">The section properties.</param>
        /// <param name="isLittleEndian">Is data in Little endian format or Big endian format.</param>
        /// <param name="valueToWriteBytes">Byte array to store values corresponsing to the items of ParameterValue items.</param>
        protected void ConvertParameterValueToBytes(ParameterValue parameterValue, ParameterProperties properties, ref List<byte> valueToWriteBytes, bool isLittleEndian = true)
        {
            byte[] valueAsBytes = null;
            object value = parameterValue.Value;
            switch (parameterValue.Type)
            {
                case ValueDataType.Long:
                case ValueDataType.LongInverted:
                case ValueDataType.LongInverted2:
                case ValueDataType.LongIntel:
                case ValueDataType.LongMotorola:
                // The signed kinds a read decodes (BuildParameterValue) are written back the same way.
                case ValueDataType.SIGNED: case ValueDataType.ENUMERATED: case ValueDataType.MATH_ALIAS: case ValueDataType.ENUMERATION:
                    {
                        double doubleValue;
                        bool success = double.TryParse(parameterValue.Value.ToString(), out doubleValue);
                        if (success)
                        {
                            // The engineering value is turned back into a raw count before
                            // encoding. For example, with Offset 40 and ScalarMultiplier 0.5, a
                            // value of 90 becomes (90 - 40) / 0.5 = 100. A value that does not
                            // parse as a double is passed on unscaled.
                            value = (doubleValue - properties.Offset) / properties.ScalarMultiplier;
                        }

                        valueAsBytes = ValueToByteArray(value, typeof(long), 0, properties.BitLength, isLittleEndian);
                        break;
                    }

                case ValueDataType.ULong:
                case ValueDataType.ULongInverted:
                case ValueDataType.ULongInverted2:
                case ValueDataType.ULongIntel:
                case ValueDataType.ULongMotorola:
                // The unsigned kinds a read decodes (BuildParameterValue) are written back the same way.
                case ValueDataType.UNSIGNED: case ValueDataType.DISCRETE: case ValueDataType.RATIONAL: case ValueDataType.MAPPED: case ValueDataType.ID_REFERENCE: case ValueDataType.BOOLEAN:
                    {
                        double doubleValue;
                        bool success = double.TryParse(parameterValue.Value.ToString(), out doubleValue);
                        if (success)
                        {
                            value = (doubleValue - properties.Offset) / properties.ScalarMultiplier;
                        }

                        valueAsBytes = ValueToByteArray(value, typeof(ulong), 0, properties.BitLength, isLittleEndian);
                        break;
                    }

                case ValueDataType.String:
                    {
                        valueAsBytes = ValueToByteArray(parameterValue.Value, typeof(string), 0, properties.BitLength, isLittleEndian);
                        break;
                    }

                case ValueDataType.Array:
                case ValueDataType.Structure:
                    {
                        if (parameterValue.Elements != null && parameterValue.Elements.Count > 0)
                        {
                            for (var index = 0; index < parameterValue.Elements.Count; index++)
                            {
                                var element = parameterValue.Elements[index];
                                // Element metadata is looked up again by the parent Id and matched
                                // by index, so the metadata element list must be in the same order
                                // as parameterValue.Elements and at least as long.
                                var elementProperties = GetProperties(parameterValue.Id).Elements[index];
                                ConvertParameterValueToBytes(element, elementProperties, ref valueToWriteBytes, isLittleEndian);
                            }
                        }

                        break;
                    }

                case ValueDataType.BYTE_FIELD:
                case ValueDataType.BYTE_ARRAY:
                    {
                        // Written as the read gives it: the bytes, or their hex text ("0AFF", or a template's "0A-FF").
                        valueAsBytes = value as byte[] ?? StringToByteArray(Convert.ToString(value).Replace("-", ""));
                        break;
                    }

                case ValueDataType.Float:
                    {
                        // As for the integer types, the read's scale and offset are undone before encoding.
                        if (double.TryParse(parameterValue.Value.ToString(), out double doubleValue))
                        {
                            value = (doubleValue - properties.Offset) / properties.ScalarMultiplier;
                        }

                        valueAsBytes = ValueToByteArray(value, typeof(float), 0, properties.BitLength, isLittleEndian);
                        break;
                    }
            }

            if(valueAsBytes!=null)
            {
                // The value goes out in the byte order its read takes (a byte field's hex text is in wire order).
                if (properties.ByteOrder == ByteOrder.LITTLE_ENDIAN && parameterValue.Type != ValueDataType.String && parameterValue.Type != ValueDataType.BYTE_FIELD)
                {
                    Array.Reverse(valueAsBytes);
                }
                // Only the scalar, byte and string branches set valueAsBytes; Array and Structure append
                // their elements straight into valueToWriteBytes through the recursive call, so
                // nothing more is added for them here.
                valueToWriteBytes.AddRange(valueAsBytes);
            }
            
        }
        

        /// <summary>
        /// For backward compability.
        /// Converts the parameter value into byte array in big endian format.
        /// </summary>
        /// <param name="parameterValue">The value to be converted.</param>
        /// <returns>Byte array.</returns>
        protected byte[] ConvertToBytes(ParameterValue parameterValue)
        {
            var currentData = new List<byte>();
            if (parameterValue != null)
            {
                switch (parameterValue.Type)
                {
                    case ValueDataType.Long:
                    case ValueDataType.LongInverted:
                    case ValueDataType.LongInverted2:
                    case ValueDataType.LongIntel:
                    case ValueDataType.LongMotorola:
                    case ValueDataType.ULong:
                    case ValueDataType.ULongInverted:
                    case ValueDataType.ULongInverted2:
                    case ValueDataType.ULongIntel:
                    case ValueDataType.ULongMotorola:
                    case ValueDataType.Float:
                        {
                            double doubleValue;
                            var success = double.TryParse(parameterValue.Value.ToString(), out doubleValue);
                            if (success)
                            {
                                // BitConverter.GetBytes(double) always yields 8 bytes in host byte
                                // order whatever the declared type, so this legacy encoding does
                                // not match the metadata-driven ConvertParameterValueToBytes.
                                currentData.AddRange(BitConverter.GetBytes(doubleValue));
                            }

                            break;
                        }
                    case ValueDataType.Array:
                    case ValueDataType.Structure:
                        {
                            if (parameterValue.Elements != null &&
                                parameterValue.Elements.Count > 0)
                            {
                                foreach (var element in parameterValue.Elements)
                                {
                                    currentData.AddRange(ConvertToBytes(element));
                                }
                            }

                            break;
                        }
                }
            }

            return currentData.ToArray();
        }

        /// <summary>
        /// Executes the provided routine.
        /// </summary>
        /// <param name="properties">The routine properties.</param>
        /// <param name="args">The routine arguments.</param>
        /// <returns>The <see cref="RoutineResponse"/>.</returns>
        protected RoutineResponse ExecuteRoutine(RoutineProperties properties, Dictionary<string, ParameterValue> args)
        {
            var methodName = "ExecuteRoutine";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "Routine Properties.Id", Value = properties?.Id, Type = "String" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            var requestPayload = BuildRoutineRequest(properties, args);

            var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);
            var routineResponse = ParseRoutineResponse(properties, response);
            Applications.Core.LogLevel level = LogLevel.TRACE;
            if (routineResponse == null)
            {
                level = LogLevel.CRITICAL;
            }
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(level, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "RoutineResponse", Value = routineResponse }), level);

            return routineResponse;
        }

        /// <summary>
        /// Parse the response for the provided routine ID.
        /// </summary>
        /// <param name="properties">Routine properties.</param>
        /// <param name="response">The raw response for the executed service.</param>
        /// <returns>Instance of <see cref="RoutineResponse"/>.</returns>
        private RoutineResponse ParseRoutineResponse(RoutineProperties properties, byte[] response)
        {
            var methodName = "ParseRoutineResponse";
            var args = new List<Argument>()
            {
                new Argument { Name = nameof(properties.Id), Value = properties?.Id },
                new Argument { Name = "Response Payload", Value = response }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, args), LogLevel.TRACE);

            RoutineResponse routineResponse = new RoutineResponse();
            // No answer (an empty reply, as the channel gives it) or a reply neither positive nor
            // negative returns a default, failed RoutineResponse.
            if (response?.Length > 0 && response[0] == Response.Positive + Request.Routine)
            {
                routineResponse.IsSuccesful = true;
                routineResponse.ReturnCode = 0;

                if (properties?.OutputArgs?.Count > 0)
                {
                    routineResponse.OutputArg = GetOutputArgsFromResponse(properties, response);
                }
            }
            else if (response?.Length > 0 && response[0] == Response.Negative)
            {
                routineResponse.IsSuccesful = false;
                // In a negative response, byte 2 holds the negative response code.
                routineResponse.ReturnCode = response[2];
                routineResponse.OutputArg = null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "RoutineResponse", Value = routineResponse }), LogLevel.TRACE);
            return routineResponse;
        }

        /// <summary>
        /// Gets the output arguments from routine response.
        /// </summary>
        /// <param name="properties">The routine metadata properties.</param>
        /// <param name="responsePayload">The routine response payload.</param>
        /// <returns>List of output parameters.</returns>
        private List<ParameterValue> GetOutputArgsFromResponse(RoutineProperties properties, byte[] responsePayload)
        {
            var methodName = "GetOutputArgsFromResponse";
            var args = new List<Argument>();
            args.Add(new Argument { Name = "Properties.Id", Value = properties?.Id });
            args.Add(new Argument { Name = "responsePayload", Value = responsePayload });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, args), LogLevel.TRACE);

            var outParameters = new List<ParameterValue>();
            if (properties != null)
            {
                var responseDataList = responsePayload.ToList();
                if (responsePayload != null && responsePayload.Length > 0 && responsePayload[0] == Response.Positive + Request.Routine)
                {
                    // Output arguments are read in BytePosition order, and counter carries the
                    // running offset across all of them, including nested structures and arrays.
                    var outputArg = properties.OutputArgs.OrderBy(item => item.BytePosition).ToList();
                    var counter = 0;
                    foreach (var arg in outputArg)
                    {
                        // Coded-value arguments such as status bytes are skipped by their byte
                        // length, so the offsets of the output arguments that follow stay correct.
                        if (Enum.IsDefined(typeof(RoutineArgType), arg.Type) && arg.Type == RoutineArgType.CodedValue) /*Adding this condition to avoid extracting the status bytes as pasrt of output argument*/
                        {
                            counter = counter + (arg.BitLength / 8);
                        }
                        else
                        {
                            var param = BuildOutputArgParameterValue(arg.Properties, ref counter, responseDataList);
                            outParameters.Add(param);
                        }
                    }
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "List<ParameterValue>", Value = outParameters }), LogLevel.TRACE);
            return outParameters;
        }

        /// <summary>
        /// Build Output parameter based on data type.
        /// </summary>
        /// <param name="routineArgProperty">Properties of an output argument.</param>
        /// <param name="counter">The counter to keep track of the processed bytes.</param>
        /// <param name="payload">The response payload.</param>
        /// <returns>Instance of <see cref="ParameterValue"/>.</returns>
        /// <exception cref="DiagnosticException">If value data type is not supported.</exception>
        protected virtual ParameterValue BuildOutputArgParameterValue(RoutineArgProperties routineArgProperty, ref int counter, List<byte> payload)
        {
            switch (routineArgProperty.DataType)
            {
                case ValueDataType.Long:
                case ValueDataType.LongInverted:
                case ValueDataType.LongInverted2:
                case ValueDataType.LongIntel:
                case ValueDataType.LongMotorola:
                case ValueDataType.ULong:
                case ValueDataType.ULongInverted:
                case ValueDataType.ULongInverted2:
                case ValueDataType.ULongIntel:
                case ValueDataType.ULongMotorola:
                case ValueDataType.Float:
                    {
                        return BuildNumericOutArgParameterValue(routineArgProperty, ref counter, payload);
                    }

                case ValueDataType.Structure:
                    {
                        return BuildStructureOutArgParameterValue(routineArgProperty, ref counter, payload);
                    }

                case ValueDataType.Array:
                    {
                        return BuildArrayOutArgParameterValue(routineArgProperty, ref counter, payload);
                    }

                case ValueDataType.String:
                    {
                        return BuildStringOutArgParameterValue(routineArgProperty, ref counter, payload);
                    }

                default:
                    throw new DiagnosticException
                    {
                        ErrorCode = 1,
                        ErrorDesc = string.Format("{0} DataType of the Output Argument", routineArgProperty.DataType)
                    };
            }
        }

        /// <summary>
        /// Build String Output parameter based on data type.
        /// </summary>
        /// <param name="routineArgProperty">Properties of an output argument.</param>
        /// <param name="counter">The counter to keep track of the processed bytes.</param>
        /// <param name="payload">The response payload.</param>
        /// <returns>Instance of <see cref="ParameterValue"/>.</returns>
        private ParameterValue BuildStringOutArgParameterValue(RoutineArgProperties routineArgProperty, ref int counter, List<byte> payload)
        {
            if (routineArgProperty == null)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, "BuildStringOutArgParameterValue", null, null, null), LogLevel.CRITICAL);
                return null;
            }

            var outputArg = new ParameterValue(null);
            outputArg.Id = routineArgProperty.Id;
            outputArg.Type = routineArgProperty.DataType;
            var counterValue = routineArgProperty.BitLength / 8;
            var stringValue = ConvertToString(payload.ToArray(), counter, BitConverter.IsLittleEndian, counterValue);
            counter = counter + counterValue;
            outputArg.Value = stringValue;
            return outputArg;
        }

        /// <summary>
        /// Build Array Output parameter based on data type.
        /// </summary>
        /// <param name="routineArgProperty">Properties of an output argument.</param>
        /// <param name="counter">The counter to keep track of the processed bytes.</param>
        /// <param name="payload">The response payload.</param>
        /// <returns>Instance of <see cref="ParameterValue"/>.</returns>
        /// <exception cref="DiagnosticException">If value data type is not supported.</exception>
        private ParameterValue BuildArrayOutArgParameterValue(RoutineArgProperties routineArgProperty, ref int counter, List<byte> payload)
        {
            var outputArg = new ParameterValue(null);
            outputArg.Id = routineArgProperty.Id;
            outputArg.Type = routineArgProperty.DataType;
            outputArg.Elements = new List<ParameterValue>();

            if (routineArgProperty.Args != null && routineArgProperty.Args.Count > 0)
            {
                // An array begins with a 2-byte big-endian element count. Every element is then
                // decoded with the single definition in Args[0].
                var count = payload.GetRange(counter, 2).ToArray();
                var loopCount = Convert.ToInt32(ConvertTo<ulong>(count, 0, false));
                counter = counter + 2;

                var arrayArgsProperties = routineArgProperty.Args[0];
                for (var index = 0; index < loopCount; index++)
                {
                    outputArg.Elements.Add(BuildOutputArgParameterValue(arrayArgsProperties.Properties, ref counter, payload));
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, "Routine Array Argument Definition is not found.", null, null), LogLevel.CRITICAL);
            }

            return outputArg;
        }

        /// <summary>
        /// Build Structure Output parameter based on data type.
        /// </summary>
        /// <param name="routineArgProperty">Properties of an output argument.</param>
        /// <param name="counter">The counter to keep track of the processed bytes.</param>
        /// <param name="payload">The response payload.</param>
        /// <returns>Instance of <see cref="ParameterValue"/>.</returns>
        /// <exception cref="DiagnosticException">If value data type is not supported.</exception>
        private ParameterValue BuildStructureOutArgParameterValue(RoutineArgProperties routineArgProperty, ref int counter, List<byte> payload)
        {
            var outputArg = new ParameterValue(null);
            outputArg.Id = routineArgProperty.Id;
            outputArg.Type = routineArgProperty.DataType;
            outputArg.Elements = new List<ParameterValue>();

            if (routineArgProperty.Args != null && routineArgProperty.Args.Count > 0)
            {
                foreach (var subProperty in routineArgProperty.Args)
                {
                    outputArg.Elements.Add(BuildOutputArgParameterValue(subProperty.Properties, ref counter, payload));
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, "Routine Structural Argument Definition is not found.", null, null), LogLevel.CRITICAL);
            }

            return outputArg;
        }

        #region Utilities

        /// <summary>
        /// Build numeric Output parameter based on data type.
        /// </summary>
        /// <param name="routineArgProperty">Properties of an output argument.</param>
        /// <param name="counter">The counter to keep track of the processed bytes.</param>
        /// <param name="payload">The response payload.</param>
        /// <returns>Instance of <see cref="ParameterValue"/>.</returns>
        private ParameterValue BuildNumericOutArgParameterValue(RoutineArgProperties routineArgProperty, ref int counter, List<byte> payload)
        {
            var outputArg = new ParameterValue(null);
            outputArg.Id = routineArgProperty.Id;
            outputArg.Type = routineArgProperty.DataType;
            var count = routineArgProperty.BitLength / 8;
            var value = payload.GetRange(counter, count).ToArray();
            // The raw value is multiplied by Scalar, but no offset is applied.
            var longValue = ConvertTo<ulong>(value, 0, false) * routineArgProperty.Scalar;
            counter = counter + count;
            outputArg.Value = longValue;
            return outputArg;
        }
        #endregion

        /// <summary>
        /// Builds the routine request payload for the given properties and the argument values.
        /// </summary>
        /// <param name="properties">The routine properties.</param>
        /// <param name="args">The arguments.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        public byte[] BuildRoutineRequest(RoutineProperties properties, Dictionary<string, ParameterValue> args)
        {
            var request = new List<byte>();

            if (properties.InputArgs == null)
            {
                return request.ToArray();
            }

            // Input arguments are serialised in BytePosition order, so the request layout follows
            // the metadata and not the dictionary's order.
            foreach (var arg in properties.InputArgs.OrderBy(item => item.BytePosition).ToList())
            {
                request.AddRange(RoutineArgsToBytes(arg, args));
            }

            return request.ToArray();
        }

        /// <summary>
        /// Converts the given argument to byte array.
        /// </summary>
        /// <param name="arg">The argument properties.</param>
        /// <param name="args">List of parameter values.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        private byte[] RoutineArgsToBytes(RoutineArg arg, Dictionary<string, ParameterValue> args)
        {
            if (arg.Type == RoutineArgType.CodedValue)
            {
                return IntToBytes(arg.CodedValue, arg.BitLength);
            }
            else
            {
                return ConvertRoutineArgToBytes(arg, args);
            }
        }

        /// <summary>
        /// Converts to byte array based on the data type.
        /// </summary>
        /// <param name="arg">The argument properties.</param>
        /// <param name="args">List of parameter values.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        private byte[] ConvertRoutineArgToBytes(RoutineArg arg, Dictionary<string, ParameterValue> args)
        {
            switch (arg.Properties.DataType)
            {
                case ValueDataType.String:
                    return CreateStringValueToBytes(arg, args);
                case ValueDataType.Structure:
                    return CreateStructureValueToBytes(arg, args);
                default:
                    return CreateNumericValueToBytes(arg, args);

            }
        }

        /// <summary>
        /// Converts the numeric value to bytes.
        /// </summary>
        /// <param name="arg">The argument properties.</param>
        /// <param name="args">List of parameter values.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        private byte[] CreateNumericValueToBytes(RoutineArg arg, Dictionary<string, ParameterValue> args)
        {
            ParameterValue parameterValue;
            if (args.TryGetValue(arg.Name, out parameterValue))
            {
                return ValueToByteArray(parameterValue.Value, typeof(ulong), 0, arg.Properties.BitLength, BitConverter.IsLittleEndian);
            }

            // A missing argument contributes zero bytes, and every later argument then shifts
            // earlier in the request.
            return new byte[] { };
        }

        /// <summary>
        /// Converts the string value to bytes.
        /// </summary>
        /// <param name="arg">The argument properties.</param>
        /// <param name="args">List of parameter values.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        private byte[] CreateStringValueToBytes(RoutineArg arg, Dictionary<string, ParameterValue> args)
        {
            ParameterValue value;
            if (args.TryGetValue(arg.Name, out value))
            {
                return ValueToByteArray(value.Value, typeof(string), 0, arg.Properties.BitLength, BitConverter.IsLittleEndian);
            }

            return new byte[] { };
        }

        /// <summary>
        /// Converts the structure value to bytes.
        /// </summary>
        /// <param name="arg">The argument properties.</param>
        /// <param name="args">List of parameter values.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        private byte[] CreateStructureValueToBytes(RoutineArg arg, Dictionary<string, ParameterValue> args)
        {
            var bytes = new List<byte>();
            var argDict = new Dictionary<string, ParameterValue>();
            // The indexer throws KeyNotFoundException if the structure argument is missing.
            // Duplicate element Ids throw from Add.
            foreach (var x in args[arg.Name].Elements)
            {
                argDict.Add(x.Id, x);
            }

            foreach (var subArg in arg.Properties.Args.OrderBy(item => item.BytePosition).ToList())
            {
                bytes.AddRange(RoutineArgsToBytes(subArg, argDict));
            }

            return bytes.ToArray();
        }

        /// <summary>
        /// Converts the given integer value to a fixed length byte array.
        /// </summary>
        /// <param name="value">The integer value.</param>
        /// <param name="lengthInBits">The length in bits.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        private byte[] IntToBytes(long value, int lengthInBits)
        {
            // Only whole bytes are written, and the result is big-endian. For example, value
            // 0x1234 with 24 bits becomes 00 12 34.
            var dataBytes = new byte[lengthInBits / 8];
            for (var j = 0; j < lengthInBits / 8; j++)
            {
                dataBytes[j] = (byte)((value >> (8 * j)) & 0xFF);
            }

            Array.Reverse(dataBytes);

            return dataBytes;
        }

        /// <summary>
        /// Builds the group write request based on the given dictionary.
        /// </summary>
        /// <param name="values">Dictionary of IDs and related parameter values.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        protected virtual byte[] BuildGroupWriteRequest(Dictionary<string, ParameterValue> values)
        {
            var request = new List<byte> { Request.WriteDataByIdentifier };
            foreach (var data in values.Keys)
            {
                var parameter = GetProperties(data);
                if (data.Contains("_") || data.Any(c => !Uri.IsHexDigit(c)))
                {
                    request.AddRange(StringToByteArray(parameter.DID));
                }
                else
                {
                    request.AddRange(StringToByteArray(data));
                }

                ConvertParameterValueToBytes(values[data], parameter, ref request);
            }

            return request.ToArray();
        }

        /// <summary>
        /// Builds the single write request.
        /// </summary>
        /// <param name="id">Id of the request(ex: AA13, AA13_AL39M).</param>
        /// <param name="value">Instance of <see cref="ParameterValue"/>.</param>
        /// <returns>Instance of <see cref="byte"/>.</returns>
        protected virtual byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            var parameter = GetProperties(id);
            var request = new List<byte> { Request.WriteDataByIdentifier };
            if (id.Contains("_") || id.Any(c => !Uri.IsHexDigit(c)))
            {
                request.AddRange(StringToByteArray(parameter.DID));
            }
            else
            {
                request.AddRange(StringToByteArray(id));
            }

            ConvertParameterValueToBytes(value, parameter, ref request);
            return request.ToArray();
        }

        /// <summary>
        /// Build request for routine.
        /// </summary>
        /// <param name="properties">Routine properties.</param>
        /// <param name="args">Routine input values.</param>
        /// <returns>Request for the routine.</returns>
        protected byte[] BuildInputOutputControlByIdRequest(RoutineProperties properties, Dictionary<string, ParameterValue> args)
        {
            var request = new List<byte>();

            if (properties.InputArgs == null)
            {
                return request.ToArray();
            }

            foreach (var arg in properties.InputArgs.OrderBy(item => item.BytePosition).ToList())
            {
                request.AddRange(RoutineArgsToBytes(arg, args));
            }

            return request.ToArray();
        }

        /// <summary>
        /// Executes the input/output control service.
        /// </summary>
        /// <param name="properties">The routine properties.</param>
        /// <param name="args">The routine arguments.</param>
        /// <returns>The input/output information.</returns>
        protected string ExecuteInputOutputControlById(RoutineProperties properties, Dictionary<string, ParameterValue> args)
        {
            try
            {
                var requestPayload = BuildInputOutputControlByIdRequest(properties, args);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                return ParseInputOutputResponse(response, properties.Id);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, "ExecuteInputOutputControlById", null, null, ex), LogLevel.CRITICAL);
            }

            return properties?.Id;
        }

        /// <summary>
        /// Parses response for ExecuteInputOutputControlById.
        /// </summary>
        /// <param name="payload">Response payload.</param>
        /// <param name="id">ID of the information.</param>
        /// <returns>ID of the information.</returns>
        protected virtual string ParseInputOutputResponse(byte[] payload, string id)
        {
            if (payload != null && payload.Length > 0 && payload[0] == (Response.Positive + Request.InputOutputControlById))
            {
                return null;
            }

            return id;
        }

        /// <summary>
        /// Parse response for Group Write.
        /// </summary>
        /// <param name="payload">The response value.</param>
        /// <param name="ids">The write request IDs.</param>
        /// <returns>List of IDs that failed to be written.</returns>
        protected virtual List<string> ParseGroupWriteResponse(byte[] payload, List<string> ids)
        {
            if (payload != null && payload.Length > 0 && payload[0] == (Response.Positive + Request.WriteDataByIdentifier))
            {
                return new List<string>();
            }

            return ids;
        }

        /// <summary>
        /// Parse response for Group Write.
        /// </summary>
        /// <param name="payload">The response value.</param>
        /// <param name="ids">The write request IDs.</param>
        /// <returns>List containing ParameterValue item's ID and corresponding Status</returns>
        protected virtual List<IParameterOperationResult> ParseGroupWriteResponseEx(byte[] payload, List<string> ids)
        {
            List<IParameterOperationResult> results = new List<IParameterOperationResult>();
            if (payload != null && payload.Length > 0 && payload[0] == (Response.Positive + Request.WriteDataByIdentifier))
            {
                foreach (var id in ids)
                {
                    results.Add(new ParameterWriteResult(id, Common.Status.OK, 0));
                }

                return results;
            }

            foreach (var id in ids)
            {
                // Byte 2 is taken as the negative response code, as for a single write. A null or
                // short reply throws, and WriteEx then returns its empty list.
                results.Add(new ParameterWriteResult(id, Common.Status.FAILED, payload[2]));
            }

            return results;
        }

        /// <summary>
        /// Parse response for Single Write.
        /// </summary>
        /// <param name="payload">The response value.</param>
        /// <param name="id">The write request ID.</param>
        /// <returns>The ID if the write failed, null otherwise.</returns>
        protected virtual string ParseSingleWriteResponse(byte[] payload, string id)
        {
            if (payload != null && payload.Length > 0 && payload[0] == (Response.Positive + Request.WriteDataByIdentifier))
            {
                return null;
            }

            return id;
        }

        /// <summary>
        /// Parse response for Single Write.
        /// </summary>
        /// <param name="payload">The response value.</param>
        /// <param name="id">The write request ID.</param>
        /// <returns>ParameterValue item's ID and corresponding Status</returns>
        protected virtual IParameterOperationResult ParseSingleWriteResponseEx(byte[] payload, string id)
        {
            if (payload != null && payload.Length > 0 && payload[0] == (Response.Positive + Request.WriteDataByIdentifier))
            {
                return new ParameterWriteResult(id, Common.Status.OK, 0);
            }

            // Byte 2 is taken as the negative response code. A null or short reply throws.
            return new ParameterWriteResult(id, Common.Status.FAILED, payload[2]);
        }

        /// <summary>
        /// Checks if the diagnostic session is enabled.
        /// </summary>
        /// <param name="response">The response data.</param>
        /// <returns>true if success, false otherwise</returns>
        private bool GetSetSessionResponse(byte[] response)
        {
            if (response != null && response.Length > 0 && response[0] == Response.Positive + Request.DiagnosticSessionControl)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the security is already been enabled.
        /// </summary>
        /// <param name="seed">Seed value.</param>
        /// <returns>true if success, false otherwise</returns>
        protected bool SecurityEnabledAlready(byte[] seed)
        {
            if (seed != null && seed.Length >= 4 && seed[0] == 0x00 && seed[1] == 0x00 && seed[2] == 0x00 && seed[3] == 0x00)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the request for send key.
        /// </summary>
        /// <param name="accessLevel">Security level to be enabled.</param>
        /// <param name="key">Key for the given seed.</param>
        /// <returns>Request for send key.</returns>
        protected byte[] BuildSendKeyRequest(SecurityAccessLevel accessLevel, byte[] key)
        {
            // The send-key sub-function is the request-seed level plus one, per the protocol's
            // odd/even pairing. For example, level 0x01 sends its key with 0x02.
            var request = new List<byte> { Request.SecurityAccess, (byte)((byte)accessLevel + 1) };
            request.AddRange(key);

            return request.ToArray();
        }

        /// <summary>
        /// Parses the response for send key.
        /// </summary>
        /// <param name="response">The send key response.</param>
        /// <returns>true if success, false otherwise</returns>
        protected bool ParseSendKeyResponse(byte[] response)
        {
            if (response != null && response.Length > 0 && response[0] == Response.Positive + Request.SecurityAccess)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the request for SEED.
        /// </summary>
        /// <param name="accessLevel">Security level to be enabled.</param>
        /// <returns>Request for SEED.</returns>
        protected byte[] BuildSEEDRequest(SecurityAccessLevel accessLevel)
        {
            return new List<byte> { Request.SecurityAccess, (byte)accessLevel }.ToArray();
        }

        /// <summary>
        /// Parses the SEED response.
        /// </summary>
        /// <param name="response">The SEED response.</param>
        /// <returns>The seed bytes, empty if the response is not positive.</returns>
        protected byte[] ParseSEEDResponse(byte[] response)
        {
            if (response != null && response.Length > 0 && response[0] == Response.Positive + Request.SecurityAccess)
            {
                // Bytes 0 and 1 are the service id and the level echo, and everything after them
                // is the seed. A non-positive reply yields an empty seed, which is not treated as
                // already unlocked.
                return response.ToList().GetRange(2, (response.Length - 2)).ToArray();
            }

            return new byte[0];
        }

        /// <summary>
        /// Builds the set session request.
        /// </summary>
        /// <param name="sessionType">The diagnostic session.</param>
        /// <returns>byte array</returns>
        private byte[] GetSetSessionRequest(SessionType sessionType)
        {
            var request = new List<byte>() { Request.DiagnosticSessionControl };
            switch (sessionType)
            {
                case SessionType.Extended:
                    // Session sub-functions are 0x01 default, 0x02 programming and 0x03 extended.
                    // Any unknown SessionType falls back to default.
                    request.Add(0x03);
                    break;
                case SessionType.Programming:
                    request.Add(0x02);
                    break;
                case SessionType.Default:
                default:
                    request.Add(0x01);
                    break;
            }

            return request.ToArray();
        }

        /// <summary>
        /// Checks if the clear DTC was successful.
        /// </summary>
        /// <param name="response">The response data.</param>
        /// <returns>true if success, false otherwise</returns>
        private bool ParseClearDTCsResponse(byte[] response)
        {
            if (response != null && response.Length > 0 && response[0] == Response.Positive + Request.Dtc)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the clear DTCs request.
        /// </summary>
        /// <returns>The clear DTCs request.</returns>
        private byte[] GetClearDTCsRequest()
        {
            // Group 0xFFFFFF clears every DTC group.
            return new List<byte> { Request.Dtc, 0xFF, 0xFF, 0xFF }.ToArray();
        }

        /// <summary>
        /// Parses the read DTC response.
        /// </summary>
        /// <param name="payload">The response payload.</param>
        /// <returns>List of DTCs, null for a negative response.</returns>
        protected virtual List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            var methodName = "ParseReadDTCResponse";
            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "payload", Value = payload });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            var dtcs = new List<DTCValue>();
            if (payload != null && payload.Length > 0 && payload[0] == Response.Positive + Request.ReadDtcInfo)
            {
                for (int position = 3; position + 4 <= payload.Length; position += 4)
                {
                    var codeBytes = ExtractBytes(payload, position, 3, false, false);
                    var statusBytes = ExtractBytes(payload, position + 3, 1, false, false);
                    var dtc = new DTCValue();
                    dtc.Code = (long)ConvertTo<ulong>(codeBytes, 0, false);
                    var status = (int)ConvertTo<ulong>(statusBytes, 0, false);
                    dtc.Status = SetDtcStatus(status);
                    dtcs.Add(dtc);
                }
            }
            else if (payload != null && payload.Length > 0 && payload[0] == Response.Negative)
            {
                // A negative response gives null rather than an empty list. ReadDTCs passes this
                // null through to its caller.
                dtcs = null;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, methodName, null, new ReturnValue { Value = dtcs, Type = "List<DTCValue>" }), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = dtcs, Type = "List<DTCValue>" }), LogLevel.TRACE);
            return dtcs;
        }

        /// <summary>
        /// Maps the raw DTC status byte to the DTC status.
        /// </summary>
        /// <param name="status">The raw status.</param>
        /// <returns>The DTC status.</returns>
        protected virtual int SetDtcStatus(int status)
        {
            return status;
        }

        /// <summary>
        /// Builds Diagnostic Trouble Code Request.
        /// </summary>
        /// <param name="statusMask">The status of the DTC.</param>
        /// <returns>Diagnostic Trouble Code Request</returns>
        protected byte[] BuildReadDTCRequest(byte statusMask)
        {
            // Sub-function 0x02 reports DTCs whose status matches statusMask.
            return new List<byte> { Request.ReadDtcInfo, 0x02, statusMask }.ToArray();
        }

        #region Extended Data Records for DTC

        /// <summary>
        /// Reads the extended data record for the specified DTC
        /// </summary>
        /// <param name="dTCValue">DTC for which the extended data record is to be read</param>
        /// <returns>DTC extended data record</returns>
        public virtual DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue)
        {
            var methodName = "ReadDTCExtendedDataRecordByDTCNumber";

            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "DTC", Value = dTCValue });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            DTCExtendedDataRecord extendedDataRecord = new DTCExtendedDataRecord();
            try
            {
                var requestPayload = BuildDTCExtendedDataRecordRequest(dTCValue);

                var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, requestPayload, 2000);

                var lampColor = ParseSupportedLampColorResponse(response);
                var lampState = ParseLampColorResponse(response);

                var count = ParseReadDTCCountResponse(response);

                // The lamp colour, lamp state and count are all parsed from the one response to
                // the 0x06/0xFF request.
                extendedDataRecord = new DTCExtendedDataRecord { DTCCount = count, LampColor = lampColor, LampStatus = lampState };
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = extendedDataRecord, Type = "List<DTCValue>" }), LogLevel.TRACE);
            return extendedDataRecord ;
        }

        /// <summary>
        /// Build request for DTC extended data records
        /// </summary>
        /// <param name="dTCValue">DTC for which the records are requested</param>
        /// <returns>Request</returns>
        protected virtual byte[] BuildDTCExtendedDataRecordRequest(DTCValue dTCValue)
        {
            return (new List<byte> { Request.ReadDtcInfo, 0x06,
            (byte)((dTCValue.Code >> 16) & 0xFF),
            (byte)((dTCValue.Code >> 8) & 0xFF),
            (byte)((dTCValue.Code) & 0xFF),
            0xFF }).ToArray();
        }
        #endregion
        #endregion

        public bool EraseMemory(short timeoutMilliSeconds = 500)
        {
            bool eraseSuccessfull = false; // initisalized
            /// Erasing the complete logical block.
            byte[] eraseRoutine = new byte[4];
            eraseRoutine[0] = 0x31;
            eraseRoutine[1] = 0x01;
            eraseRoutine[2] = 0xFF;
            eraseRoutine[3] = 0x00;
            byte[] eraseResponse = _controller.VCIChannel.ExecuteRawRequest(
               _connectionID, eraseRoutine, timeoutMilliSeconds);
            if (eraseResponse != null && eraseResponse.Length > 0 && eraseResponse[0] == (Response.Positive + Request.Routine))
            {
                eraseSuccessfull = true;
            }
            return eraseSuccessfull;
        }

        public bool EraseMemory(UInt64 memoryAddress, UInt64 memorySize, short timeoutMilliSeconds = 500)
        {

            var methodName = "EraseMemory";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "MemoryAddress", Value = memoryAddress, Type = "UInt64" });
                arguments.Add(new Argument { Name = "MemorySize", Value = memorySize, Type = "UInt64" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }
            bool eraseSuccessfull = false; // initisalized

            /// Erasing the complete logical block.
            byte[] eraseRoutine = new byte[13];
            eraseRoutine[0] = 0x31;
            eraseRoutine[1] = 0x01;
            eraseRoutine[2] = 0xFF;
            eraseRoutine[3] = 0x00;
            eraseRoutine[4] = 0x44;
            // 0x44 declares 4-byte address and 4-byte size fields. Bits above 32 of the UInt64
            // arguments are dropped.
            eraseRoutine[5] = (byte)(memoryAddress >> 24 & 0xFF);
            eraseRoutine[6] = (byte)(memoryAddress >> 16 & 0xFF);
            eraseRoutine[7] = (byte)(memoryAddress >> 8 & 0xFF);
            eraseRoutine[8] = (byte)(memoryAddress & 0xFF);
            eraseRoutine[9] = (byte)(memorySize >> 24 & 0xFF);
            eraseRoutine[10] = (byte)(memorySize >> 16 & 0xFF);
            eraseRoutine[11] = (byte)(memorySize >> 8 & 0xFF); 
            eraseRoutine[12] = (byte)(memorySize & 0xFF);

            byte[] eraseResponse = _controller.VCIChannel.ExecuteRawRequest(
               _connectionID, eraseRoutine, timeoutMilliSeconds);
            if (eraseResponse != null && eraseResponse.Length > 0 && eraseResponse[0] == (Response.Positive + Request.Routine))
            {
                eraseSuccessfull = true;
            }
            else
            {
               MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = eraseSuccessfull, Type = "Boolean" }), LogLevel.CRITICAL);
            }
            return eraseSuccessfull;
        }
        /// Request Download - 34
        public UInt64 RequestDownload(byte dataFormatIdentifier, byte addressAndLengthFormatID, UInt64 memoryAddress,
           UInt64 memorySize, short timeoutMilliSeconds = 100)
        {

            var methodName = "RequestDownload";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "DataFormatIdentifier", Value = dataFormatIdentifier, Type = "Byte" });
                arguments.Add(new Argument { Name = "AddressAndLengthFormatID", Value = addressAndLengthFormatID, Type = "Byte" });
                arguments.Add(new Argument { Name = "MemoryAddress", Value = memoryAddress, Type = "UInt64" });
                arguments.Add(new Argument { Name = "MemorySize", Value = memorySize, Type = "UInt64" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }

            UInt64 maxDataLengthInBytes = 0;
            byte[] requestDownload = new byte[11];
            requestDownload[0] = 0x34;
            requestDownload[1] = dataFormatIdentifier;    // Data format identifier, i.e. compressionMethod and encryptingMethod
            requestDownload[2] = addressAndLengthFormatID;    // addressAndLengthFormatIdentifier,  i.e. memorySize and memoryAddressLength
            // Address and size are always packed as 4 bytes each, whatever
            // addressAndLengthFormatID says.
            requestDownload[3] = (byte)(memoryAddress >> 24 & 0xFF);
            requestDownload[4] = (byte)(memoryAddress >> 16 & 0xFF);
            requestDownload[5] = (byte)(memoryAddress >> 8 & 0xFF);
            requestDownload[6] = (byte)(memoryAddress & 0xFF);
            requestDownload[7] = (byte)(memorySize >> 24 & 0xFF);
            requestDownload[8] = (byte)(memorySize >> 16 & 0xFF);
            requestDownload[9] = (byte)(memorySize >> 8 & 0xFF);
            requestDownload[10] = (byte)(memorySize & 0xFF);

            byte[] requestDownloadResponse = _controller.VCIChannel.ExecuteRawRequest(
               _connectionID, requestDownload, timeoutMilliSeconds);

            if (requestDownloadResponse != null && requestDownloadResponse.Length >= 4 && requestDownloadResponse[0] == (Response.Positive + Request.RequestDownload))
            {
                // The first two bytes of the max-block-length field are read big-endian. This
                // assumes a length-format byte of 0x20. A zero result falls back to 4095.
                maxDataLengthInBytes = (UInt64)((requestDownloadResponse[2] << 8) + requestDownloadResponse[3]);
                if (maxDataLengthInBytes == 0)
                {
                    maxDataLengthInBytes = 4095;
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = maxDataLengthInBytes, Type = "UInt64" }), LogLevel.CRITICAL);
            }
            return maxDataLengthInBytes;
        }
        //  TransferData - 36
        public bool TransferData(byte sequenceCounter, byte[] data, short timeoutMilliSeconds = 100)
        {
            var methodName = "TransferData";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRACE))
            {
                var arguments = new List<Argument>();
                arguments.Add(new Argument { Name = "sequenceCounter", Value = sequenceCounter, Type = "Byte" });

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);
            }
            
            bool transferDataSuccessfull = false; // initisalized

            // The frame is the service id, the block sequence counter, then the data. A null data
            // argument throws here.
            byte[] transferDataCommand = new byte[2 + data.Length];
            transferDataCommand[0] = 0x36;
            transferDataCommand[1] = sequenceCounter;
            for (int i = 0; i < data.Length; i++)
            {
                transferDataCommand[2 + i] = data[i];
            }
            byte[] transferDataResponse = _controller.VCIChannel.ExecuteRawRequest(
               _connectionID, transferDataCommand, timeoutMilliSeconds);


            if (transferDataResponse != null && transferDataResponse.Length > 0 && transferDataResponse[0] == (Response.Positive + Request.TransferData))
            {
                transferDataSuccessfull = true;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = transferDataSuccessfull, Type = "Boolean" }), LogLevel.CRITICAL);
            }
            return transferDataSuccessfull;
        }
        //  RequestTransferExit - 37
        public bool RequestTransferExit(short timeoutMilliSeconds = 100)
        {
            var methodName = "RequestTransferExit";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName), LogLevel.TRACE);

            bool transferDataExitSuccessful = false; // initisalized

            byte[] requestTransferExitCommand = new byte[1];
            requestTransferExitCommand[0] = 0x37;

            byte[] requestTransferExitResponse = _controller.VCIChannel.ExecuteRawRequest(
               _connectionID, requestTransferExitCommand, timeoutMilliSeconds);

            if (requestTransferExitResponse != null && requestTransferExitResponse.Length > 0 && requestTransferExitResponse[0] == (Response.Positive + Request.RequestTransferExit))
            {
                transferDataExitSuccessful = true;
            }
            else
            {
               MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = transferDataExitSuccessful, Type = "Boolean" }), LogLevel.CRITICAL);
            }
            return transferDataExitSuccessful;
        }
        //  RoutineControl - 31 01 - Checks the programming dependencies.
        public bool CheckProgrammingDependencies(byte[] requestID, short timeoutMilliSeconds = 500)
        {

            var methodName = "CheckProgrammingDependencies";
            var arguments = new List<Argument>(){
                new Argument { Name = "RequestID", Value = requestID},
                new Argument { Name = "TimeoutMilliSeconds", Value = timeoutMilliSeconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            bool checkProgrammingDependenciesSuccessful = false; // initialized

            byte[] checkProgrammingDependenciesCommand = new byte[2 + requestID.Length];
            checkProgrammingDependenciesCommand[0] = 0x31;
            checkProgrammingDependenciesCommand[1] = 0x01;

            for (int i = 0; i < requestID.Length; i++)
            {
                checkProgrammingDependenciesCommand[2 + i] = requestID[i];
            }
            byte[] checkProgrammingDependenciesResponse = _controller.VCIChannel.ExecuteRawRequest(
                _connectionID, checkProgrammingDependenciesCommand, timeoutMilliSeconds);

            if (checkProgrammingDependenciesResponse != null && checkProgrammingDependenciesResponse.Length > 0 && checkProgrammingDependenciesResponse[0] == (Response.Positive + Request.Routine))
            {
                checkProgrammingDependenciesSuccessful = true;
            }
            else
            {
               MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = checkProgrammingDependenciesSuccessful, Type = "Boolean" }), LogLevel.CRITICAL);
            }
            return checkProgrammingDependenciesSuccessful;
        }

        /// <summary>
        /// request ecu reset
        /// </summary>
        /// <param name="resetMode">The reset mode.</param>
        /// <param name="timeoutMilliSeconds">timeout in milliseconds</param>
        /// <returns>bool</returns>
        public bool ECUReset(byte resetMode, short timeoutMilliSeconds = 100)
        {
            var methodName = "ECUReset";

            var arguments = new List<Argument>(){
                new Argument { Name = "ResetMode", Value = resetMode },
                new Argument { Name = "TimeoutMilliSeconds", Value = timeoutMilliSeconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            bool result = false; // initialized

            byte[] checkControlCommand = new byte[2];
            checkControlCommand[0] = 0x11;
            checkControlCommand[1] = resetMode;

            byte[] checkProgrammingDependenciesResponse = _controller.VCIChannel.ExecuteRawRequest(
                _connectionID, checkControlCommand, timeoutMilliSeconds);

            if (checkProgrammingDependenciesResponse != null &&
                checkProgrammingDependenciesResponse.Length > 0 &&
                checkProgrammingDependenciesResponse[0] == (Response.Positive + Request.EcuReset))
            {
                result = true;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, methodName, null, new ReturnValue { Value = result, Type = "Boolean" }), LogLevel.CRITICAL);
            }
            return result;
        }

        /// <summary>
        /// Executes the communication control service.
        /// </summary>
        /// <param name="txState">The transmit control type.</param>
        /// <param name="rxState">The communication type.</param>
        /// <param name="timeoutMilliSeconds">timeout in milliseconds</param>
        /// <returns>true if success, false otherwise</returns>
        public bool ExecuteCommunicationControl(byte txState, byte rxState, short timeoutMilliSeconds = 5000)
        {
            var methodName = "ExecuteCommunicationControl";

            var arguments = new List<Argument>()
            {
                    new Argument { Name = "txState", Value = txState },
                    new Argument { Name = "rxState", Value = rxState },
                    new Argument { Name = "TimeoutMilliSeconds", Value = timeoutMilliSeconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            bool result = false; // initialized

            byte[] commandMessage = new byte[3]; 
            commandMessage[0] = 0x28;
            commandMessage[1] = txState;
            commandMessage[2] = rxState;

            byte[] response = _controller.VCIChannel.ExecuteRawRequest(
                _connectionID, commandMessage, timeoutMilliSeconds);

            if (response != null && response.Length > 0 && response[0] == (Response.Positive + Request.CommunicationControl))
            {
                result = true;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = result, Type = "Boolean" }), LogLevel.CRITICAL);
            }

            return result;
        }

        public bool ExecuteControlDTCSettings(byte settingValue, short timeoutMilliSeconds = 5000)
        {
            var methodName = "ExecuteControlDTCSettings";

            var arguments = new List<Argument>(){
                    new Argument { Name = "settingValue", Value = settingValue },
                    new Argument { Name = "TimeoutMilliSeconds", Value = timeoutMilliSeconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            bool result = false; // initialized

            byte[] commandMessage = new byte[2];
            commandMessage[0] = 0x85;
            commandMessage[1] = settingValue;

            byte[] response = _controller.VCIChannel.ExecuteRawRequest(
                _connectionID, commandMessage, timeoutMilliSeconds);

            if (response != null && response.Length > 0 && response[0] == (Response.Positive + Request.ControlDTCSettings))
            {
                result = true;
            }
            else
            {
               MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Failed, _className, methodName, null, new ReturnValue { Value = result, Type = "Boolean" }), LogLevel.CRITICAL);
            }

            return result;
        }
        public bool ExecuteSpecialRoutineForBMSFlashing(short timeoutMilliSeconds = 1000)
        {
            var methodName = "ExecuteSpecialRoutineForBMSFlashing";

            var arguments = new List<Argument>(){
                    new Argument { Name = "TimeoutMilliSeconds", Value = timeoutMilliSeconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            bool result = false; // initialized

            byte[] commandMessage = new byte[4];
            commandMessage[0] = 0x31;
            commandMessage[1] = 0x81;
            commandMessage[2] = 0xFF;
            commandMessage[3] = 0x05;

            byte[] response = _controller.VCIChannel.ExecuteRawRequest(
                _connectionID, commandMessage, timeoutMilliSeconds);

            if (response != null && response.Length > 0 && response[0] == (Response.Positive + Request.Routine))
            {
                result = true;
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Value = result, Type = "Boolean" }), LogLevel.CRITICAL);
            }

            return result;
        }
        public bool SendTesterPresent(bool suppressResponse,int timeoutMilliseconds = 1000)
        {
            var methodName = "SendTesterPresent";

            var arguments = new List<Argument>(){
                    new Argument { Name = "suppressResponse", Value = suppressResponse },
                    new Argument { Name = "timeoutMilliseconds", Value = timeoutMilliseconds }
            };

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            var commandMessage = new byte[] { 0x3E, (byte)(suppressResponse ? 0x80 : 0x00) };

            var response = _controller.VCIChannel.ExecuteRawRequest(
                _connectionID, commandMessage, timeoutMilliseconds);

            // With response suppression on, success is assumed without looking at the reply.
            // Otherwise 0x7E is the positive response to 0x3E.
            var result = suppressResponse || ((response != null) && (1 < response.Length) && (0x7E == response[0]));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, "BuildStringOutArgParameterValue"), LogLevel.TRACE);

            return result;
        }

        #region Functional

        /// <summary>
        /// Read DTCs using the status mask but in Functional.
        /// </summary>
        /// <param name="statusMask">The status of the DTC.</param>
        /// <returns>List of DTCs.</returns>
        public Dictionary<uint, List<DTCValue>> ReadDTCsFunctional(byte statusMask)
        {
            var methodName = "ReadDTCsFunctional";

            var arguments = new List<Argument>();
            arguments.Add(new Argument { Name = "Status Mask", Value = statusMask });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodIn, _className, methodName, arguments), LogLevel.TRACE);

            var dtcs = new Dictionary<uint, List<DTCValue>>();

            try
            {
                var requestPayload = BuildReadDTCRequest(statusMask);

                // A functional request goes to several units. Each reply is parsed separately and
                // keyed by its responder id, and a negative reply leaves a null entry.
                var responses = _controller.VCIChannel.ExecuteFunctionalRawRequest(_connectionID, requestPayload, 5000);

                foreach (var response in responses)
                {

                    List<DTCValue> dtc = ParseReadDTCResponse(response.Value);
                    dtcs[response.Key] = dtc;
                }

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName), LogLevel.TRACE);
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.CRITICAL, SubEvent.Exception, _className, methodName, null, null, ex), LogLevel.CRITICAL);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRACE, SubEvent.MethodOut, _className, methodName, null, new ReturnValue { Type = "Dictionary<uint, List<DTCValue>>", Value = dtcs }), LogLevel.TRACE);
            return dtcs;
        }
        #endregion Functional
    }
}
