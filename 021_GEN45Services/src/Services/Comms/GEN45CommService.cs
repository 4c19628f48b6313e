/*
 * Talks UDS to a GEN45 unit. It builds raw requests for data reads, data writes, fault codes and
 * fault snapshots, sends some of them itself over _controller.VCIChannel, and parses the replies
 * into parameter values and DTC records. Reads and writes share readResponseBytes, a cache of
 * whole raw read replies keyed by DID, so several field ids of one DID can be decoded from one
 * reply. A field write depends on that cache: it patches the field's bits into the cached reply,
 * sends it, then re-reads the id with the cache bypassed. DTC values parsed from a fault list
 * carry SPN and FMI, which the count, snapshot and extended-data builders turn back into request
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Models;
using EltaNia.Services.Comms;
using EltaNia.Models;
using CommServices.Helper;
using CommServices.Models;
using Applications.Core;
using System.Runtime.CompilerServices;
using EltaNia.Helper;

namespace GEN45Services.Services.Comms
{
    /// <summary>
    /// Overrides the base service's request builders and response parsers with GEN45 byte layouts,
    /// and replaces Read and Write so they go through readResponseBytes.
    /// </summary>
    public class GEN45CommService : AcceleraUDSCommsService
    {
        #region Fields

        /// <summary>
        /// Source name passed to the MsgLogger calls of this class.
        /// </summary>
        private readonly string CLASS_NAME;
        /// <summary>
        /// Whole raw read replies, first byte included, keyed by DID string, or by the raw id when
        /// the parameter is unknown. There is at most one entry per key, replaced on each new
        /// reply. Only ParseSingleReadResponse and StoreReadResponse fill it, and
        /// BuildSingleWriteRequest needs an entry here before it can build a field write.
        /// </summary>
        private readonly Dictionary<string, byte[]> readResponseBytes;

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Leaves _controller as the base constructor set it. Read, Write and the extended-data
        /// read call _controller.VCIChannel, so they need a controller from the base or from the
        /// other constructor.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GEN45CommService(string workingDir, List<CommServices.Services.ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            CLASS_NAME = nameof(GEN45CommService);
            readResponseBytes = new Dictionary<string, byte[]>(); 
        }

        /// <summary>
        /// Works like the other constructor, but installs the given controller after the base
        /// constructor has run, replacing whatever the base assigned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public GEN45CommService(string workingDir, CommServices.Services.Comms.Controller controller, List<CommServices.Services.ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
            CLASS_NAME = nameof(GEN45CommService);
            readResponseBytes = new Dictionary<string, byte[]>();
            _controller = controller;
        }

        #endregion Constructors

        #region Methods

        /// <summary>
        /// Turns a ReadDTCInformation reply into DTC values. A negative reply gives null, and a
        /// positive one gives one entry per complete four-byte group. A null or empty payload, or
        /// one with any other first byte, gives an empty list rather than null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            string METHOD_NAME = nameof(ParseReadDTCResponse);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(payload), Value = payload, Type = "Byte[]" });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            List<DTCValue> retVal = new List<DTCValue>();

            // The negative check comes first, so a payload whose first byte matches it never
            // reaches the group loop.
            if (payload != null && payload.Length > 0 && payload[0] == (byte)(UDS_SID.ReadDTCInformation | UDS_SID.NegativeReponse))
            {
                retVal = null;
            }
            else if (payload != null && payload.Length > 0 && payload[0] == (byte)(UDS_SID.ReadDTCInformation | UDS_SID.PostivieResponse))
            {
                // Groups start after the first three bytes and hold two SPN bytes, the FMI and a
                // status byte. A trailing group shorter than four bytes is dropped. Example: a
                // 12-byte payload yields groups at 3 and 7, and byte 11 is ignored.
                for (int i = 3; i + 4 <= payload.Length; i += 4)
                {
                    uint rawSpn = payload[i];
                    rawSpn = rawSpn << 8;
                    rawSpn = rawSpn + payload[i + 1];
                    byte fMI = payload[i + 2];
                    // The status is the single byte at group offset 3, kept as an array so it goes
                    // through the same ConvertTo call as the code.
                    byte[] status = ExtractBytes(payload, i + 3, 1);
                    uint sPN = 0;
                    sPN += rawSpn << 16 & 0xff0000;
                    sPN += rawSpn & 0xff00;
                    // The SPN is rebuilt from the two payload bytes: the low byte of rawSpn moves to
                    // bits 16-23, the high byte stays at bits 8-15, and the top three bits of the
                    // low byte land in bits 5-7. Example: bytes 0x12 0x34 give rawSpn 0x1234, so sPN
                    // = 0x340000 + 0x1200 + 0x00 = 0x341200.
                    sPN += rawSpn >> 11 & 0xE0;

                    {
                        // ORs the FMI into the low byte of sPN. With the example above, sPN
                        // 0x341200 and FMI 0x05 give 0x341205.
                        uint combinedCounter = sPN | fMI;
                        // Takes the bits of combinedCounter above its low byte, appends the seven
                        // bits 1101101 below them (a shift left by 7 plus 0x6D), then adds the low
                        // byte back. Example: 0x341205 >> 8 is 0x3412, which becomes 0x1A0900,
                        // plus 0x6D gives 0x1A096D, plus 0x05 gives 0x1A0972. The input has at
                        // most 16 bits after the shift, so the result fits in 23 bits and
                        // Convert.ToUInt32 cannot overflow.
                        uint dtcCode = Convert.ToUInt32(Convert.ToString((long)combinedCounter >> 8, 2) + "1101101", 2) + (combinedCounter & 0xFF);

                        // These bytes only feed ConvertTo, which produces Code. For the example
                        // above they are 0x00 0x1A 0x09 0x72.
                        byte[] data = new byte[4];
                        for (int j = 0; j < 4; j++)
                        {
                            // Splits dtcCode into four bytes, most significant byte first,
                            // so that data[0] holds bits 24-31.
                            data[j] = (byte)((dtcCode >> 24 - (j * 8)) & 0xFF);
                        }

                        DTCValue value = new DTCValue();
                        value.Code = (long)ConvertTo<UInt64>(data, 0, false);
                        value.Status = (int)ConvertTo<UInt64>(status, 0, false);
                        // SPN and FMI keep the rebuilt values, so the request builders below can
                        // put the original two SPN bytes back on the wire.
                        value.SPN = sPN;
                        value.FMI = fMI;
                        retVal.Add(value);
                    }
                }
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = "dtcList", Value = retVal });
            return retVal;
        }

        /// <summary>
        /// Builds a six-byte ReadDTCInformation request for one DTC; a null DTC gives an empty
        /// array. The SPN bytes are written from bits 8-15 and then from bits 16-23, which undoes
        /// the swap in ParseReadDTCResponse. Example: SPN 0x341200 gives 0x12 then 0x34, the same
        /// order as in the DTC reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildDTCCountRequest(DTCValue dTCValue)
        {
            string METHOD_NAME = nameof(BuildDTCCountRequest);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(dTCValue), Value = dTCValue, Type = nameof(DTCValue) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            List<byte> retVal = new List<byte>();

            if (dTCValue != null)
            {
                DTCValue value = dTCValue;
                retVal.Add((byte)UDS_SID.ReadDTCInformation); //Service ID
                retVal.Add((byte)0x06); //Report DTC extended data record by DTC number Sub
                retVal.Add((byte)((value.SPN >> 8) & 0xFF)); //Mask Hight
                retVal.Add((byte)((value.SPN >> 16) & 0xFF)); //Mask Low
                retVal.Add((byte)(value.FMI & 0xFF)); //FMI
                // This trailing 0x01 is the only byte that differs from
                // BuildDTCExtendedDataRecordRequest, which ends in 0xFF.
                retVal.Add((byte)0x01); //Extended data record number
            }
            byte[] request = retVal.ToArray();
            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = "Byte[]", Value = request });
            return request;
        }

        /// <summary>
        /// Reads the count from the byte at index 6 of a positive ReadDTCInformation reply, so the
        /// reply must have at least seven bytes. Any other reply, whether null, negative, short or
        /// with another first byte, yields 1, not 0. ReadDTCExtendedDataRecordByDTCNumber applies
        /// this to its extended-data reply.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override long ParseReadDTCCountResponse(byte[] response)
        {
            string METHOD_NAME = nameof(ParseReadDTCCountResponse);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(response), Value = response, Type = "Byte[]" });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            long retVal;
            if (response != null && response.Length > 6 && response[0] == (byte)(UDS_SID.ReadDTCInformation | UDS_SID.PostivieResponse))
            {
                int i = 6;

                byte[] data = ExtractBytes(response, i, 1);
                retVal = (long)ConvertTo<UInt64>(data, 0, false);
            }
            else
            {
                retVal = 1;
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(Int64), Value = retVal });
            return retVal;
        }

        /// <summary>
        /// Builds a snapshot request with the same six-byte layout and SPN byte order as
        /// BuildDTCCountRequest, but with the ReportDTCSnapshotRecordByDtcNumber sub-function. A
        /// null DTC gives an empty array. Unlike its neighbours it writes no log entries.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildReadFFRequest(DTCValue dTCValue, byte occurenceCounter = 0xFF)
        {
            List<byte> build = new List<byte>();

            if (dTCValue != null)
            {
                var value = dTCValue;
                build.Add((byte)UDS_SID.ReadDTCInformation); //Service ID
                build.Add((byte)UDS_Sub.ReportDTCSnapshotRecordByDtcNumber); //Report DTC snapshot record by DTC number Sub
                build.Add((byte)((value.SPN >> 8) & 0xFF)); //Mask Hight
                build.Add((byte)((value.SPN >> 16) & 0xFF)); //Mask Low
                build.Add((byte)(value.FMI & 0xFF)); //FMI
                build.Add((byte)0xFF); //Occurence counter - 0xFF all
            }

            return build.ToArray();
        }

        /// <summary>
        /// Parses a snapshot reply into lists of parameter values keyed from 1 upward, one list per
        /// snapshot record. Byte 6 gives the record count and byte 7 the identifier count, and each
        /// identifier adds two one-byte parameters to the list. A reply whose first byte is
        /// NegativeReponse returns null without the exit log. A null reply, or one with any other
        /// first byte, returns an empty dictionary.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override Dictionary<int, List<ParameterValue>> ParseReadFFResponse(byte[] response)
        {
            string METHOD_NAME = nameof(ParseReadFFResponse);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(response), Value = response, Type = "Byte[]" });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            Dictionary<int, List<ParameterValue>> retVal = new Dictionary<int, List<ParameterValue>>();

            List<ParameterValue> paramList = new List<ParameterValue>();

            const int snapshotRecordCountIndex = 6;
            const int identifierCountIndex = 7;
            // Not const because it moves forward through the reply and is not reset between
            // records, so each record continues where the previous one stopped. Example: two
            // records of one identifier each are read at offset 10 and then at offset 13.
            int firstIdentifierIndex = 10;
            
            if (response != null && response.Length > 6 && response[0] == (byte)(UDS_SID.ReadDTCInformation | UDS_SID.PostivieResponse))
            {
                // A record count of 0 leaves the loop unrun and returns an empty dictionary.
                int snapshotRecordCount = response[snapshotRecordCountIndex];
                int identifierCount = response[identifierCountIndex];
                
                for (int i = 0; i < snapshotRecordCount; i++)
                {
                    paramList = new List<ParameterValue>();
                    for (int j = 0; j < identifierCount; j++)
                    {
                        // Both values of one identifier are decoded from a single byte at the
                        // current offset through GetParameterValueFromResponse.
                        var pv = GetParameterValueFromResponse(Parameter.AftProbe1_AE_B1_PlausibilityROS, firstIdentifierIndex, 1, response);
                        paramList.Add(pv);

                        pv = GetParameterValueFromResponse(Parameter.AftProbe1_AE_B1_AsicWarningStatusROS, firstIdentifierIndex, 1, response);
                        paramList.Add(pv);
                        firstIdentifierIndex += 3; //Add 2 bytes for TID0002 and 1 byte bfor TI0000
                    }
                    // Each record is added under its UDS snapshot record number (the first under 1,
                    // as the fault readers expect) with its own values.
                    retVal.Add(i + 1, paramList);
                }
            }
            else if (response != null && response.Length > 0 && response[0] == (byte)(UDS_SID.NegativeReponse))
            {
                return null;
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(Dictionary<int, List<ParameterValue>>), Value = retVal });
            return retVal;
        }

        /// <summary>
        /// Looks up the definition for id. When it is found, the method copies dataLength bytes
        /// from startIndex into a new buffer and decodes them with BuildParameterValue from index 0
        /// of that buffer. An unknown id gives a placeholder value of type UINT8 whose Value is a
        /// text marker instead of data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue GetParameterValueFromResponse(string id, int startIndex, int dataLength, byte[] response)
        {
            string METHOD_NAME = nameof(GetParameterValueFromResponse);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = nameof(String) });
                args.Add(new Argument() { Name = nameof(startIndex), Value = startIndex, Type = nameof(Int32) });
                args.Add(new Argument() { Name = nameof(dataLength), Value = dataLength, Type = nameof(Int32) });
                args.Add(new Argument() { Name = nameof(response), Value = response, Type = "Byte[]" });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            ParameterValue value = new ParameterValue(null);
            var param = GetProperties(id);
            if (param != null)
            {
                byte[] addr = new byte[dataLength];
                int index = 0;
                // Array.Copy throws an ArgumentException when startIndex plus dataLength runs past
                // the end of the reply, and ParseReadFFResponse does not catch it.
                Array.Copy(response, startIndex, addr, 0, dataLength);
                value = BuildParameterValue(param, ref index, addr.ToList());
                index = 0;
            }
            else
            {
                value.Id = id;
                value.Type = ValueDataType.UINT8;
                value.Value = "<field ffData unknown>";
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(ParameterValue), Value = value });
            return value;
        }

        /// <summary>
        /// Derives the security key from the seed through SolmezaSecurityHelper, passing the access
        /// level as a ushort. A false result from the helper logs an error and returns an empty
        /// array, so callers must check the length.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] CalculateKey(SecurityAccessLevel accessLevel, string publicKey, byte[] seed)
        {
            string METHOD_NAME = nameof(CalculateKey);

            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(accessLevel), Value = accessLevel, Type = nameof(SecurityAccessLevel) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            byte[] returnValue;

            if (new SolmezaSecurityHelper().ConvertSeedToKey(seed, 4, out returnValue, (ushort)accessLevel))
            {
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME);
                return returnValue;
            }
            else
            {
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Error, CLASS_NAME, METHOD_NAME, null, errString: "Unable to calculate key");
                return new byte[0];
            }
        }

        /// <summary>
        /// Switches to the extended diagnostic session and then unlocks Engineering security,
        /// passing the same timeout to both. The result is true only when both steps succeed, and
        /// security is not attempted if the session switch fails.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GotoExtendedDiagnosticSession(short timeoutMilliSeconds = 2000)
        {
            string METHOD_NAME = nameof(GotoExtendedDiagnosticSession);

            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(timeoutMilliSeconds), Value = timeoutMilliSeconds, Type = nameof(Int16) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            bool returnValue = false;

            if (SetSession(Common.SessionType.ExtendedDiagnostic, timeoutMilliSeconds: timeoutMilliSeconds))
            {
                returnValue = EnableSecurity(Common.SecurityAccessLevel.Engineering, timeoutMilliSeconds);
            }
            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(Boolean), Value = returnValue });
            return returnValue;
        }
        
        /// <summary>
        /// Reads one id by building the request, sending it unless the builder signalled a cache
        /// hit, and decoding the bytes with ParseSingleReadResponse, which also refreshes the
        /// cache. Any exception, such as a failed channel call, is logged and null is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override ParameterValue Read(string id, bool useCachedIfAvailable = true)
        {
            string METHOD_NAME = nameof(Read);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = nameof(String) });
                args.Add(new Argument() { Name = nameof(useCachedIfAvailable), Value = useCachedIfAvailable, Type = nameof(Boolean) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            try
            {
                var request = BuildSingleReadRequest(id, useCachedIfAvailable);
                byte[] response = null;
                // A request holding only the service ID byte is the cache-hit signal from
                // BuildSingleReadRequest. In that case nothing is sent and the cached reply is
                // decoded again.
                if (request.Length > 1)
                {
                    response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                }
                else
                {
                    // The cache key is the one BuildSingleReadRequest found: the parameter's DID,
                    // or the id prefix when the parameter is unknown.
                    response = readResponseBytes[GetProperties(id)?.DID ?? id.Substring(0, id.IndexOf('_'))];
                }
                ParameterValue retval = ParseSingleReadResponse(response, id);
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(ParameterValue), Value = retval });
                return retval;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Error, CLASS_NAME, METHOD_NAME, null, exception: ex);
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME);
            return null;
        }

        /// <summary>
        /// Returns just the service ID byte when useCachedIfAvailable is set and the DID, or the id
        /// prefix, is already cached. Otherwise it appends the DID bytes from StringToByteArray.
        /// Only ids with an underscore can hit the cache, so an id without one always produces a
        /// full request.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] BuildSingleReadRequest(string id, bool useCachedIfAvailable = true)
        {
            List<byte> retVal = new List<byte>()
            {
                (byte)(UDS_SID.ReadDataByLocalIdentifier) //Service ID
            };

            // An id with an underscore names a field inside a DID, and the text before the first
            // underscore, or the parameter's DID, picks the request. An id without one asks for
            // its parameter's DID, or is sent whole as the DID when it is no known parameter.
            if (id.Contains("_"))
            {
                var parameter = GetProperties(id);
                if (parameter != null)
                {
                    // useCachedIfAvailable false, as Write passes, skips this check and forces a
                    // new request even when the DID is cached.
                    if (useCachedIfAvailable && readResponseBytes.ContainsKey(parameter.DID) == true)
                    {
                        return retVal.ToArray();
                    }
                    retVal.AddRange(StringToByteArray(parameter.DID));
                }
                else
                {
                    if (useCachedIfAvailable && readResponseBytes.ContainsKey(id.Substring(0, id.IndexOf('_'))) == true)
                    {
                        return retVal.ToArray();
                    }
                    retVal.AddRange(StringToByteArray(id.Substring(0, id.IndexOf('_'))));
                }
            }
            else
            {
                retVal.AddRange(StringToByteArray(GetProperties(id)?.DID ?? id));
            }
            return retVal.ToArray();
        }
        
        /// <summary>
        /// For a known parameter, stores the payload under its DID, replacing any earlier reply,
        /// then decodes the value from index 3 when the first byte is a positive
        /// ReadDataByLocalIdentifier reply; otherwise it returns null. On a cache hit, Read passes
        /// the cached array back in, so the entry is replaced by itself. For an unknown id the
        /// payload is stored under the full id and null is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override ParameterValue ParseSingleReadResponse(byte[] payload, string id)
        {
            string METHOD_NAME = nameof(ParseSingleReadResponse);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(payload), Value = payload, Type = "Byte[]" });
                args.Add(new Argument() { Name = nameof(id), Value = id, Type = nameof(String) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            var parameter = GetProperties(id);

            if (parameter != null)
            {
                // No reply is not cached, so a later read of the DID asks the unit again.
                if (payload == null)
                {
                    return null;
                }
                // Field ids are cached under their DID so that all fields of one DID share a
                // single raw response. Other known ids are cached under their DID too, where the
                // lines below read the response.
                if (id.Contains('_'))
                {
                    if (readResponseBytes.ContainsKey(parameter.DID) == false)
                    {
                        readResponseBytes.Add(parameter.DID,payload);
                    }
                    else
                    {
                        // Remove followed by Add is how an entry is replaced. The dictionary keeps
                        // one reply per DID, and the newest reply wins.
                        readResponseBytes.Remove(parameter.DID);
                        readResponseBytes.Add(parameter.DID, payload);
                    }
                }
                else if (readResponseBytes.ContainsKey(parameter.DID) == true)
                {
                    readResponseBytes.Remove(parameter.DID);
                    readResponseBytes.Add(parameter.DID, payload);
                }
                else
                {
                    readResponseBytes.Add(parameter.DID, payload);
                }
                var data = readResponseBytes[parameter.DID].ToList();

                if (readResponseBytes[parameter.DID] != null && readResponseBytes[parameter.DID].Length > 0 && readResponseBytes[parameter.DID][0] == (byte)(UDS_SID.ReadDataByLocalIdentifier | UDS_SID.PostivieResponse))
                {
                    // Decoding starts after the first three bytes of the reply.
                    // BuildSingleWriteRequest relies on the same three-byte offset when it writes
                    // at StartBit + 24.
                    int i = 3;

                    ParameterValue retval = BuildParameterValue(parameter, ref i, data);
                    MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(ParameterValue), Value = retval });
                    return retval;
                }
            }
            else
            {
                // Unknown ids are cached under the full id, while BuildSingleReadRequest and Read
                // look unknown field ids up by their prefix.
                StoreReadResponse(id, payload);
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME);
            return null;
        }

        /// <summary>
        /// Adds the payload under the raw id, or replaces an existing entry. A null payload is
        /// stored like any other.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StoreReadResponse(string id, byte[] payload)
        {
            if (!readResponseBytes.ContainsKey(id))
            {
                readResponseBytes.Add(id, payload);
            }
            else
            {
                readResponseBytes.Remove(id);
                readResponseBytes.Add(id, payload);
            }
        }

        /// <summary>
        /// For a field id, the request is the cached read reply of its DID with the first byte
        /// changed to the write service ID. Every other byte of the DID goes back unchanged, and
        /// only the field's bits are replaced. For other ids, the request is the service ID, the
        /// DID bytes and the converted value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildSingleWriteRequest(string id, ParameterValue value)
        {
            var properties = GetProperties(id);
            List<byte> retVal = new List<byte>()
            {
                (byte)(UDS_SID.WriteDataByLocalIdentifier) //Service ID
            };
            
            if (id.Contains('_'))
            {
                retVal.AddRange(StringToByteArray(properties.DID));

                // The copy keeps the cached reply intact for later reads. The DID must already be
                // cached, normally by an earlier Read of the field; otherwise the dictionary
                // indexer throws KeyNotFoundException, which Write catches.
                byte[] writeRequest = new byte[readResponseBytes[properties.DID].Length];
                readResponseBytes[properties.DID].CopyTo(writeRequest, 0);
                writeRequest[0] = (byte)(UDS_SID.WriteDataByLocalIdentifier);
                List<byte> TemporaryList = new List<byte>();
                ConvertParameterValueToBytes(value, properties, ref TemporaryList, true);
                // The field's bits are placed at StartBit + 24 because the request starts with
                // three bytes before the data, the same offset ParseSingleReadResponse decodes
                // from. Both byte-order arguments are Intel.
                return ByteArrayHelper.WriteBytes(writeRequest, properties.StartBit + 24, properties.BitLength, TemporaryList.ToArray(), ByteOrder.Intel, ByteOrder.Intel);
            }
            else
            {
                // A parameter named apart from its DID is written to that DID, as it is read.
                retVal.AddRange(StringToByteArray(properties?.DID ?? id));
                ConvertParameterValueToBytes(value, properties, ref retVal, true);
            }
            return retVal.ToArray();
        }

        /// <summary>
        /// Writes each entry in the order the dictionary enumerates it, one request per id. It
        /// returns the ids whose write reply ParseSingleWriteResponse turned into a non-null value.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<string> Write(Dictionary<string, ParameterValue> values)
        {
            string METHOD_NAME = nameof(Write);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(values), Value = values, Type = nameof(Dictionary<string, ParameterValue>) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            try
            {
                var retval = new List<string>();
                foreach (var item in values.Keys)
                {
                    var request = BuildSingleWriteRequest(item, values[item]);
                    var response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);
                    bool status = ParseSingleWriteResponse(response, item) != null; 
                    if (status)
                    {
                        retval.Add(item);
                    }
                    // Runs after every write, whether it succeeded or not, with the cache
                    // bypassed. This refreshes readResponseBytes, so a later field write of the
                    // same DID patches the unit's current data. Read catches its own exceptions,
                    // so a failed re-read does not stop the loop.
                    Read(item, false);
                }
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(Boolean), Value = retval });

                return retval;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Error, CLASS_NAME, METHOD_NAME, null, exception: ex);
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME);
            // After an exception every requested key is returned as failed, the same as if none of
            // them had been written.
            return values.Keys.ToList();
        }
        
        /// <summary>
        /// Builds the extended-data request with the same six-byte layout and SPN byte order as
        /// BuildDTCCountRequest, ending in 0xFF. A null DTC gives an empty array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildDTCExtendedDataRecordRequest(DTCValue dTCValue)
        {
            string METHOD_NAME = nameof(BuildDTCExtendedDataRecordRequest);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(dTCValue), Value = dTCValue, Type = nameof(DTCValue) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            List<byte> retVal = new List<byte>();
            if (dTCValue != null)
            {
                DTCValue value = dTCValue;
                retVal.Add((byte)UDS_SID.ReadDTCInformation); //Service ID
                retVal.Add((byte)0x06); //Report DTC extended data record by DTC number Sub
                retVal.Add((byte)((value.SPN >> 8) & 0xFF)); //Mask Hight
                retVal.Add((byte)((value.SPN >> 16) & 0xFF)); //Mask Low
                retVal.Add((byte)(value.FMI & 0xFF)); //FMI
                retVal.Add((byte)0xFF);
            }
            byte[] request = retVal.ToArray();
            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = "Byte[]", Value = request });
            return request;
        }

        /// <summary>
        /// Sends one extended-data request and feeds the same reply to three parsers for lamp
        /// color, DTC count and lamp status. The count is byte 6 of that reply, or 1 when the reply
        /// is not positive or too short. An exception is logged and an empty DTCExtendedDataRecord
        /// is returned, never null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override DTCExtendedDataRecord ReadDTCExtendedDataRecordByDTCNumber(DTCValue dTCValue)
        {
            string METHOD_NAME = nameof(ReadDTCExtendedDataRecordByDTCNumber);
            if (MsgLogger.Instance.CanLogMsg())
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument() { Name = nameof(dTCValue), Value = dTCValue, Type = nameof(DTCValue) });

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Entry, CLASS_NAME, METHOD_NAME, args);
            }

            try
            {
                byte[] request = BuildDTCExtendedDataRecordRequest(dTCValue);
                byte[] response = _controller.VCIChannel.ExecuteRawRequest(_connectionID, request, 2000);

                LampColor lampColor = ParseSupportedLampColorResponse(response);
                long dtcCount = ParseReadDTCCountResponse(response);
                long lampStatus = ParseLampColorResponse(response);
                DTCExtendedDataRecord retval = new DTCExtendedDataRecord() { DTCCount = dtcCount, LampColor = lampColor, LampStatus = lampStatus };

                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME, null, returnValue: new ReturnValue { Type = nameof(DTCExtendedDataRecord), Value = retval });
                return retval;
            }
            catch (Exception ex)
            {
                MsgLogger.Instance.WriteLineIfChanged(LogLevel.Error, CLASS_NAME, METHOD_NAME, null, exception: ex);
            }

            MsgLogger.Instance.WriteLineIfChanged(LogLevel.Exit, CLASS_NAME, METHOD_NAME);
            return new DTCExtendedDataRecord();
        }
        #endregion Methods
    }
}
