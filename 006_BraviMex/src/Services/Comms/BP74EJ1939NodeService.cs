/*
 * Reads parameters, diagnostic trouble codes and freeze frames from one node over J1939. Incoming
 * CAN messages are filtered to J1939 messages and passed to the J1939Transport on a background
 * task. Each read queues a request on that transport, blocks on the request's ResetEvent with a
 * timeout, and decodes the response bytes only if a successful response came back. Parameter data
 * goes through the parameter value helper, DTC data through ExtractActiveDTCList, and freeze frame
 * data through ExtractJ1939FreezeFrameList, which walks the buffer one record at a time. A timeout
 * or failed response gives null for a parameter and an empty list for the other reads.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Torlalor.Utilities;
using CommServices.Helper;
using CommServices.Services.VCIs;
using BraviMex.Models;
using MetadataServices.Models;
using System.Runtime.CompilerServices;

namespace BraviMex.Services.Comms
{
    class BP74EJ1939NodeService : BP74ENodeService
    {
        private readonly ParameterValueHelper J1939AppParameterValueManager;

        private readonly J1939Transport _j1939Transport;

        /// <summary>
        /// The node model is built here with the same id, so Id and Node.Id agree from construction
        /// on.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BP74EJ1939NodeService(byte id, IBP74EJ1939CommService commService) : base(id, commService, new BP74ENode { Id = id })
        {
            J1939AppParameterValueManager = new BraviMex.Helper.BP74EParameterValueHelper();
            _j1939Transport = new J1939Transport(commService);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnMessageReceived(CANMessageEx messageEx)
        { 
            // Any CANMessageEx that is not a J1939Message makes the cast give null and is dropped;
            // processing runs on a separate task so the caller delivering messages is not held up
            // by the transport.
            var message = messageEx as J1939Message;
            if (message != null)
            {
                Task.Factory.StartNew(() => _j1939Transport.ProcessRxMessage(message));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override Common.Models.ParameterValue Read(string id, ParameterProperties properties)
        {
            // Properties that are not J1939ParameterProperties reach the transport as null through
            // the as cast.
            var readRequest = _j1939Transport.AddReadRequest(this.Id, properties as J1939ParameterProperties);
            if (readRequest != null)
            {
                // The wait result is not checked; after a one second timeout the Rsponse test
                // below decides, and a missing or failed response gives null.
                readRequest.ResetEvent.WaitOne(1000);
                if (readRequest.Rsponse != null && readRequest.Rsponse.Success)
                {
                    int offset = 0;
                    // Decoding starts at the first byte of the response data.
                    return J1939AppParameterValueManager.BuildParameterValue(readRequest.Rsponse.Data, properties, ref offset);
                }
            }

            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<BP74EJ1939DTC> ReadJ1939ActiveDTC()
        {
            // Requests PGN 0x00FECA and waits up to two seconds; a timeout or failure gives an
            // empty list, never null.
            var readRequest = _j1939Transport.AddReadPGNRequest(this.Id, 0x00FECA);
            if (readRequest != null)
            {
                readRequest.ResetEvent.WaitOne(2000);
                if (readRequest.Rsponse != null && readRequest.Rsponse.Success)
                {
                    return ExtractActiveDTCList(readRequest.Rsponse.Data);
                }
            }

            return new List<BP74EJ1939DTC>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<BP74EJ1939DTC> ReadJ1939InactiveDTC()
        {
            // Same path as the active read but with PGN 0x00FECB, and the response is decoded with
            // the same four-bytes-per-DTC layout.
            var readRequest = _j1939Transport.AddReadPGNRequest(this.Id, 0x00FECB);
            if (readRequest != null)
            {
                readRequest.ResetEvent.WaitOne(2000);
                if (readRequest.Rsponse != null && readRequest.Rsponse.Success)
                {
                    return ExtractActiveDTCList(readRequest.Rsponse.Data);
                }
            }
            return new List<BP74EJ1939DTC>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override List<BP74EJ1939DTCFreezeFrame> ReadJ1939FreezeFrame()
        {
            var readRequest = _j1939Transport.AddReadPGNRequest(this.Id, 0x00FECD);
            if (readRequest != null)
            {
                // Freeze frame responses get a five second wait, longer than the DTC reads.
                readRequest.ResetEvent.WaitOne(5000);
                if (readRequest.Rsponse != null && readRequest.Rsponse.Success)
                {
                    return ExtractJ1939FreezeFrameList(readRequest.Rsponse.Data);
                }
            }
            return new List<BP74EJ1939DTCFreezeFrame>();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<BP74EJ1939DTCFreezeFrame> ExtractJ1939FreezeFrameList(byte[] data)
        {
            var frames = new List<BP74EJ1939DTCFreezeFrame>();

            int index = 0;
            while (index < data.Length)
            {
                var frame = new BP74EJ1939DTCFreezeFrame();
                int newIndex = ExtractJ1939FreezeFrame(frame, data, index);
                // ExtractJ1939FreezeFrame returns the start index when it cannot read a complete
                // record, so an unchanged index ends the loop instead of spinning forever, and
                // only a record that moved the index is added.
                if (index == newIndex)
                {
                    break;
                }
                index = newIndex;
                frames.Add(frame);
            }
            return frames;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ExtractDtcJ1939(BP74EJ1939DTCFreezeFrame freezeFrame, byte[] freezeFrameData, int index)
        {
            int internalIndex = index;

            // This needs four bytes from index (index + 4 <= length); otherwise the frame is left
            // unchanged and index is returned, so the caller sees no progress.
            if ((internalIndex + 4) < (freezeFrameData.Length + 1))
            {
                // The SPN is 19 bits: bytes 0 and 1 are the low 16 bits and the top three bits of
                // byte 2 are bits 16 to 18, assembled little-endian. For bytes 0x34, 0x12, 0xA5
                // that gives 0x051234 = 332340, and FMI is 0xA5 & 0x1F = 5.
                freezeFrame.SPN = BitConverter.ToInt32(new byte[] { freezeFrameData[internalIndex], freezeFrameData[internalIndex + 1], (byte)((freezeFrameData[internalIndex + 2] & 0xE0) >> 5), 0 }, 0);
                freezeFrame.FMI = (freezeFrameData[internalIndex + 2] & 0x1F);
                // Bit 7 of byte 3 is dropped; only the 7-bit count is kept.
                freezeFrame.OccurenceCount = (byte)(freezeFrameData[internalIndex + 3] & 0x7F);
                internalIndex += 4;
            }
            return internalIndex;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ExtractJ1939FreezeFrame(BP74EJ1939DTCFreezeFrame freezeFrame, byte[] freezeFrameData, int index)
        {
            int internalIndex = index;

            if (internalIndex < freezeFrameData.Length)
            {
                // If the count check below fails, the method returns index + 1, so the list loop
                // skips just this byte.
                byte numOfDTC = freezeFrameData[internalIndex++];

                // The count is used only as a bounds check; one DTC is decoded per record whatever
                // its value.
                if (internalIndex + numOfDTC < (freezeFrameData.Length + 1))
                {
                    internalIndex = ExtractDtcJ1939(freezeFrame, freezeFrameData, internalIndex);

                    // the snapshot record after the DTC occupies 39 bytes; stop on an incomplete record.
                    if (internalIndex + 39 > freezeFrameData.Length)
                    {
                        return index;
                    }

                    // Snapshot offsets are relative to internalIndex, and the first eight bytes
                    // are skipped. Multi-byte fields are read with BitConverter, so they follow
                    // machine byte order.
                    int soc_indx = internalIndex + 8;
                    freezeFrame.Subset = BitConverter.ToUInt16(freezeFrameData, soc_indx).ToString();
                    soc_indx += 2;
                    freezeFrame.BMCContactorCommand = BitConverter.ToUInt16(freezeFrameData, soc_indx).ToString();
                    soc_indx += 2;
                    // Values are scaled raw counts: a raw 4000 here gives 400 with the 0.1 factor.
                    var current = (BitConverter.ToUInt16(freezeFrameData, soc_indx) * 0.1);
                    soc_indx += 2;
                    freezeFrame.Voltage = $"{current} V";
                    var volt = (BitConverter.ToInt16(freezeFrameData, soc_indx) * 0.1);
                    soc_indx += 2;
                    freezeFrame.Current = $"{volt} A";

                    // Half-percent steps: raw 150 shows as 75 %.
                    var soc = (freezeFrameData[soc_indx++] * 0.5);
                    freezeFrame.SOC = $"{soc} %";

                    var soh = (freezeFrameData[soc_indx++] * 1.00);
                    freezeFrame.SOH = $"{soh} %";

                    var availablePower = (BitConverter.ToUInt16(freezeFrameData, soc_indx) * 1.00);
                    soc_indx += 2;
                    freezeFrame.AvailableChargePower = $"{availablePower} kW";
                    var availiblePower = (BitConverter.ToUInt16(freezeFrameData, soc_indx) * 1.00);
                    soc_indx += 2;
                    freezeFrame.AvailableDischargePower = $"{availiblePower} kW";

                    // Highest and lowest cell voltage are back-to-back 10-bit fields packed from
                    // offset 22. This one is bits 0 to 9 of the word there, and the index advances
                    // by one byte only because the next field starts inside byte 23. Raw 362 gives
                    // 3.62 V.
                    var hvoltpackmax = ((BitConverter.ToUInt16(freezeFrameData, soc_indx)) & 0x3FF) * 0.01;
                    freezeFrame.HighestCellVoltage = $"{hvoltpackmax} V";

                    soc_indx++;

                    // Masking the word at offset 23 to 12 bits and shifting right by 2 takes the
                    // ten bits from bit 2 of byte 23 to bit 3 of byte 24.
                    var loctpackmax = (((BitConverter.ToUInt16(freezeFrameData, soc_indx) & 0xFFF) >> 2) * 0.01);
                    freezeFrame.LowestCellVoltage = $"{loctpackmax} V";

                    soc_indx++;
                   
                    // Bits 4 and 5 of byte 24, the same byte that holds the top of the lowest cell
                    // voltage field.
                    freezeFrame.SCMContactorCommand = (((freezeFrameData[soc_indx++]) >> 4) & 0x03).ToString();
                  
                    // Byte 25 holds two fields, so only the second read advances the index.
                    freezeFrame.IsolationCheckPackId = ((freezeFrameData[soc_indx]) & 0x7).ToString();
                    freezeFrame.HeaterRequest = (((freezeFrameData[soc_indx++]) >> 3) & 0x1).ToString();

                    // Cell temperatures carry an offset of 80: raw 105 gives 25 °C.
                    var hottemppackmax = (freezeFrameData[soc_indx++] * 1.0) - 80;
                    freezeFrame.HighestCellTemp = $"{hottemppackmax} °C";
                 
                    var lottemppackmax = (freezeFrameData[soc_indx++] * 1.0) - 80;
                    freezeFrame.LowestCellTemp = $"{lottemppackmax} °C";

                    var isolationres = (BitConverter.ToUInt16(freezeFrameData, soc_indx) * 1.00);
                    soc_indx += 2;
                    freezeFrame.IsolationResistanceValue = $"{isolationres}";

                    freezeFrame.CoolantFlowrateRequest = $"{freezeFrameData[soc_indx++]}";
                    // Coolant temperature uses an offset of 40 instead: raw 65 gives 25 °C.
                    var coolanttemp = (freezeFrameData[soc_indx++] * 1.00) - 40;
                    freezeFrame.CoolantTempRequest = $"{coolanttemp} °C";
                    freezeFrame.FaultCode = $"{BitConverter.ToUInt16(freezeFrameData, soc_indx)}";
                    soc_indx += 2;
                    freezeFrame.SeverityLevel = $"{freezeFrameData[soc_indx++]}";
                    uint millisecond = BitConverter.ToUInt32(freezeFrameData, soc_indx);
                    soc_indx += 4;
                    // Each count is 0.1 s, so 36000 shows as 01:00:00.000. The hours are the total
                    // hours, so whole days are counted in them (900000 shows as 25:00:00.000).
                    TimeSpan time = TimeSpan.FromSeconds(millisecond * .1);
                    freezeFrame.TimeStamp = ((int)time.TotalHours).ToString("00") + time.ToString(@"\:mm\:ss\.fff");

                    // After the 4-byte time stamp, soc_indx is internalIndex + 39, the start of
                    // the next record.
                    internalIndex = soc_indx;
                }
            }
            return internalIndex;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private List<BP74EJ1939DTC> ExtractActiveDTCList(byte[] dtcs)
        {
            // Used for both the active and the inactive DTC responses.
            var freezeFrames = new List<BP74EJ1939DTC>();

            // have to skip past first 2 bytes as they are part of the protocol.
            int index = 2;

            // need to make sure we don't get too close to the end of buffer.
            while (index + 3 < dtcs.Length)
            {
                // This matches the loop condition that four bytes from index fit in the buffer;
                // fewer than four leftover bytes are ignored, so a 9-byte buffer gives one DTC.
                if ((index + 4) < (dtcs.Length + 1))
                {
                    var freezeFrame = new BP74EJ1939DTC();

                    // network byte data has to be shifted to fit the data structure
                    freezeFrame.SPN = BitConverter.ToInt32(new byte[] { dtcs[index], dtcs[index + 1], (byte)((dtcs[index + 2] & 0xE0) >> 5), 0 }, 0);
                    freezeFrame.FMI = (dtcs[index + 2] & 0x1F);
                    // Bit 7 of the fourth byte is kept here as ConversionMethod, unlike in the
                    // freeze frame decoder.
                    freezeFrame.ConversionMethod = ((dtcs[index + 3] & 0x80) > 0);
                    freezeFrame.OccurenceCount = (byte)(dtcs[index + 3] & 0x7F);

                    freezeFrames.Add(freezeFrame);
                    index += 4;
                }
            }
            return freezeFrames;
        }
    }
}
