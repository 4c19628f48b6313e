/*
 * Adapts the GTIS5 comm service for LORNETIA by overriding three things: how DTC read responses
 * become DTCValue records, how a per-DTC count request is built, and where the public key comes
 * from. ParseReadDTCResponse and BuildDTCCountRequest use matching SPN byte order, so on a
 * little-endian machine an SPN parsed from a response is sent back in the same byte order.
 * OpenConnection fills the stored key before delegating to the base.
 */
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using GTIS5Services.Services.Comms;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace ElriZo.Services.Comms
{
    public class LORNETIACommService : GTIS5CommService
    {
        #region Fields

        private string _publicKey = string.Empty;
        private string _serviceName = nameof(LORNETIACommService);

        #endregion

        #region Constructors

        [MethodImpl(MethodImplOptions.NoInlining)]
        public LORNETIACommService(string workingDir, List<ICommsConfiguration> commsConfigurations = null)
            : base(workingDir, commsConfigurations)
        {
        }

        #endregion
        #region Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override List<DTCValue> ParseReadDTCResponse(byte[] payload)
        {
            string methodName = nameof(ParseReadDTCResponse);

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var arguments = new List<Argument>() {
                    new Argument(){ Name = "payload", Value = payload, Type = "Byte[]" },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, msg: string.Empty, className: _serviceName, methodName: methodName, argList: arguments), Applications.Core.LogLevel.DEBUG);
            }

            List<DTCValue> dtcs = new List<DTCValue>();
            // Only a response whose first byte is 0x59 (the request service id 0x19 plus 0x40) is
            // parsed; a null, empty or other response gives an empty list.
            if (payload != null && payload.Length > 0 && payload[0] == Convert.ToByte("0x59", 16))
            {
                // Records start after three leading bytes and are four bytes each: two SPN bytes,
                // FMI, then status. The loop stops when a whole record no longer fits, so a
                // 10-byte payload yields one record and its last three bytes are ignored.
                for (int i = 3; i + 4 <= payload.Length; i += 4)
                {
                    UInt32 tempSPN = (UInt32)payload[i];
                    tempSPN = tempSPN << 8;
                    tempSPN += payload[i + 1];
                    byte FMI = payload[i + 2];
                    byte[] status = ExtractBytes(payload, i + 3, 1, BitConverter.IsLittleEndian);

                    //make SPN 19 bits
                    UInt32 revisedSPN = ((tempSPN << 16) & 0xFF0000) + (tempSPN & 0xFF00) + ((tempSPN >> 11) & 0xE0) | FMI;

                    // Worked example with SPN bytes 0x12, 0x34 and FMI 0x05: tempSPN is 0x1234,
                    // and revisedSPN is 0x341205, with the second byte high, the first byte in the
                    // middle and FMI low. The upper part 0x3412, shifted left six bits by the
                    // appended zeros, is 0xD0480, and adding the low byte gives code 0xD0485.
                    UInt32 code = Convert.ToUInt32(Convert.ToString((revisedSPN >> 8), 2) + "000000", 2) + (revisedSPN & 0xFF);
                    byte[] builtCode = new byte[4];
                    for (int x = 0; x < 4; x++)
                    {
                        // Writes code most significant byte first, so the example becomes 00 0D 04
                        // 85.
                        builtCode[x] = (byte)((code >> ((3 - x) * 8)) & 0xFF);
                    }

                    DTCValue dtc = new DTCValue();
                    dtc.Code = (long)ConvertTo<UInt64>(builtCode, 0, BitConverter.IsLittleEndian);
                    dtc.Status = (int)ConvertTo<UInt64>(status, 0, BitConverter.IsLittleEndian);

                    // SPN keeps the two raw bytes with the second as the high byte, 0x3412 in the
                    // example; BuildDTCCountRequest writes the bytes back out in this order.
                    dtc.SPN = (uint)(payload[i + 1] << 8 | payload[i]);
                    dtc.FMI = FMI;

                    dtcs.Add(dtc);
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, msg: string.Empty, className: _serviceName, methodName: methodName, returnValue: new ReturnValue() { Type = "List<DTCValue>", Value = dtcs }), Applications.Core.LogLevel.DEBUG);
            return dtcs;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override byte[] BuildDTCCountRequest(DTCValue dTCValue)
        {
            string methodName = nameof(BuildDTCCountRequest);

            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.DEBUG))
            {
                var arguments = new List<Argument>() {
                    new Argument(){ Name = "dTCValue", Value = dTCValue, Type = nameof(DTCValue) },
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, msg: string.Empty, className: _serviceName, methodName: methodName, argList: arguments), Applications.Core.LogLevel.DEBUG);
            }

            List<byte> payload = new List<byte>();
            // A null DTCValue yields an empty request array rather than an exception.
            if (dTCValue != null)
            {
                DTCValue dtc = dTCValue;
                payload.Add(Convert.ToByte("0x19", 16));        //Service Id Byte 0
                payload.Add(Convert.ToByte("0x06", 16));        //Sub Function Byte 1

                // GetBytes follows the machine's byte order. On a little-endian machine an SPN of
                // 0x3412 gives 0x12 then 0x34, the same order the bytes had in the parsed record.
                // Only the low two bytes are sent.
                byte[] spn = BitConverter.GetBytes(dtc.SPN);
                payload.Add(spn[0]);        //Sub Function Byte 2
                payload.Add(spn[1]);        //Sub Function Byte 3
                payload.Add(dtc.FMI);       //Sub Function Byte 4
                payload.Add(0x01);      //Sub Function Byte 5
            }

            byte[] retPayload = payload.ToArray();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.DEBUG, msg: string.Empty, className: _serviceName, methodName: methodName, returnValue: new ReturnValue() { Type = "Byte[]", Value = retPayload }), Applications.Core.LogLevel.DEBUG);
            return retPayload;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override async Task<ICommsResult> OpenConnection(Controller controller, bool startTesterPresent = true, CancellationToken cancellationToken = default)
        {
            // The key is stored before the base opens the connection, so any GetPublicKey call
            // made while the base opens it sees the stored value.
            _publicKey = RetrievePublicKey();
            return await base.OpenConnection(controller, startTesterPresent, cancellationToken);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string RetrievePublicKey()
        {
            return "<public-key>";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string GetPublicKey()
        {
            return _publicKey;
        }

        #endregion
    }
}
