/*
 * Acts as one J1939 node: it turns raw extended CAN frames into J1939 messages and turns outgoing
 * messages back into frames. AcceptMessage decodes each inbound frame and handles requests,
 * transport-protocol control and data packets, and address-claim contention; any other 8-byte
 * frame is raised through J1939MsgRx. SendMessage sends short messages at once, but for longer
 * ones it only sends the BAM or RTS announcement and queues the message in _outgoing. A background
 * thread started by Init paces the data packets every MessageRate ms and times out stalled
 * sessions in both _incoming and _outgoing, which are locked on themselves because both threads
 * touch them. No frame goes to the bus directly: each one is handed out through
 * NewProtocolMessage, and most senders do nothing until AddressClaimed is true.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Windows;

namespace EllaVex.J1939
{
    public class J1939 : EllaVex.J1939.Interfaces.IJ1939, IDisposable
    {
        /// <summary>
        /// Destination used for broadcasts; AcceptMessage also uses this value as the destination
        /// of every PDU2 frame.
        /// </summary>
        public const uint GLOBAL_ADDRESS = 0xFF;
        public const uint PGN_ADDRESS_CLAIMED = 0xEE00;
        /// <summary>
        /// Runs PeriodicHandler; Init creates it and Dispose aborts it.
        /// </summary>
        Thread _thread;
        /// <summary>
        /// Inbound multi-packet sessions, keyed by the low 16 bits of the frame id, (destination
        /// &lt;&lt; 8) | sender, so each sender can have one session in progress.
        /// </summary>
        private Dictionary<uint, J1939Msg> _incoming = new Dictionary<uint, J1939Msg>();
        /// <summary>
        /// Outbound multi-packet messages, keyed by (destination &lt;&lt; 8) | our address, which
        /// allows one transfer per destination at a time.
        /// </summary>
        private Dictionary<uint, J1939Msg> _outgoing = new Dictionary<uint, J1939Msg>();
        /// <summary>
        /// The constructors overwrite this; it returns to 0xFE when address arbitration is lost.
        /// </summary>
        private uint _src = 0xFE;
        /// <summary>
        /// Gates nearly every send; while it is false, PeriodicHandler drops all queued outgoing
        /// messages.
        /// </summary>
        private bool _AddressClaimed = false;
        /// <summary>
        /// Used both as the sleep between PeriodicHandler passes and as the minimum gap between
        /// data packets of one outgoing message.
        /// </summary>
        private int _MessageRate = 5;
        /// <summary>
        /// Upper bound on the window this node asks for in each CTS.
        /// </summary>
        private uint _ctsmax = 8;

        /// <summary>
        /// Source Address for all messages from this node.
        /// Note that if the Arbitration process looses, this
        /// member will change to the new address.
        /// </summary>
        public uint SourceAddress { get { return _src; } }

        /// <summary>
        /// If we have assigned ourselves an address based 
        /// on the address claimed process.  Will not transmit
        /// messages until an address has been claimed.
        /// </summary>
        public bool AddressClaimed { get { return _AddressClaimed; } }

        /// <summary>
        /// How often in ms the thread sends BAM messages and CTS + retry
        /// 5 ms default because of response time for CTS messages.
        /// Note: Best if these messages are evenly spaced out.
        /// </summary>
        public int MessageRate { get { return _MessageRate; } set { _MessageRate = value; } }
        /// <summary>
        /// NAME that goes out in address claims and is compared against a rival claim for our
        /// address.
        /// </summary>
        private J1939Name _name;
        private J1939() { }
        /// <summary>
        /// Builds a NAME with every field zero and no arbitrary-address capability.
        /// </summary>
        public J1939(uint sourceAddr)
            :
            this()
        {

            _src = sourceAddr;
            _name = new J1939Name();
            _name.ArbAddrCapable = false;
            _name.IndustryGroup = 0;
            _name.VehicleSystemInstance = 0;
            _name.VehicleSystem = 0;
            _name.Function = 0;
            _name.FunctionInstance = 0;
            _name.ECUInstance = 0;
            _name.ManufacturerCode = 0;
            _name.IdentityNumber = 0;

        }

        /// <summary>
        /// Takes the caller's NAME but sets ArbAddrCapable to false on it before storing it.
        /// </summary>
        public J1939(uint sourceAddr, J1939Name name)
            :
            this()
        {

            _name = name;
            _name.ArbAddrCapable = false;
            _src = sourceAddr;

        }

        /// <summary>
        /// Same as Init(true): no address claim is sent, yet AddressClaimed still becomes true.
        /// </summary>
        public void Init()
        {
            Init(true);
        }

        /// <summary>
        /// Starts the periodic thread and optionally announces our address; it must run before
        /// anything can be sent.
        /// </summary>
        public void Init(bool noAddressClaim)
        {
            _thread = new Thread(PeriodicHandler);
            // A background thread does not keep the process alive after the foreground threads
            // end.
            _thread.IsBackground = true;
            _thread.Start();

            // The claim is sent only when noAddressClaim is false.
            if (!noAddressClaim)
            {
                SendAddressClaim(_src);
            }
            // Set at once in either case, without waiting to see whether another node contests the
            // address.
            _AddressClaimed = true;
        }

        /// <summary>
        /// Max number of packets we will request from our target in the CTS message.
        /// Note: If this target doesn't support this size 
        ///       queue, it will probably just ignore our CTS and leave us hung up (TP_MODE.CM_RTS)
        ///       forever. That is normal mode of operation for J1939.  
        ///       Some vehicles give us 5 additional seconds if we retry the CTS.
        ///       Increasing this value increases the bit rate stress.  
        /// Defaults to 8.
        /// </summary>
        public uint CTS_Max_Packets { get { return _ctsmax; } set { _ctsmax = value; } }

        /// <summary>
        /// Decodes a received frame. Bits 0–7 of id hold the sender address, bits 8–15 hold PS,
        /// bits 16–23 hold PF and bits 26–28 hold the priority. The frame is dropped unless it is
        /// extended, the data holds at least length bytes, and it is addressed to us or globally.
        /// </summary>
        public void AcceptMessage(uint id, bool extended, uint length, byte[] data)
        {
            //  Useful documents:
            //  DT - Diagnostic Trouble Code - http://www.uidaho.edu/eece/CSM/DTC/Diagnostic_trouble_code.htm
            //  Useful Link for J1939 - http://en.citizendium.org/wiki/SAE_J1939

            uint source = id & 0xFFFF;
            // Swaps the two bytes. Example: a frame from 0x80 to us at 0x2A gives source 0x2A80
            // and source_as_dest 0x802A, which matches the _outgoing key SendMessage built when
            // sending to 0x80.
            uint source_as_dest = ((source >> 8) | ((source & 0xFF) << 8));

            uint srcAddr = id & 0xFF;
            // Despite its name, this value holds bits 16–23, the PF byte, and it decides PDU1 or
            // PDU2.
            uint priority = (id & 0xFF0000) >> 16;

            uint dest = (id & 0xFF00) >> 8;
            uint destAddr = (id & 0xFF00) >> 8;

            uint pgn = 0x00FF0000;
            // PF below 240 means PDU1: PS is a destination and the PGN is PF << 8. Example: id
            // 0x18EA2A80 gives pgn 0xEA00 and destAddr 0x2A.
            if (priority < 240)
            {
                destAddr = dest;
                pgn = (id & 0x00FF0000) >> 8;
            }
            else
            {
                // PDU2: PS is part of the PGN and the frame counts as global. Example: id
                // 0x18FEEE00 gives pgn 0xFEEE and destAddr 0xFF.
                pgn = (id & 0x00FFFF00) >> 8;
                destAddr = 0xFF;
            }

            // Standard 11-bit frames are ignored, although the fields above were already computed
            // from them.
            if (!extended)
            {
                return;
            }

            if ((data == null) || (data.Length < length))
            {
                return;
            }

            if ((destAddr != 0xFF) && (destAddr != _src))
            {

                return;  // not our message
            }

            // Only 3-byte requests and 8-byte frames are handled; a frame of any other length
            // falls through and is dropped.
            if ((length == 3) && (pgn == 0xEA00))
            {

                // This is a Request to us
                uint temp = ((uint)data[2]) << 16;
                // The requested PGN is little-endian in bytes 0–2; example: bytes 00 EE 00 give
                // 0xEE00.
                temp |= (((uint)data[1]) << 8);
                temp |= ((uint)data[0]);

                // A request for the address claim is answered here with our NAME; every other
                // request goes to J1939PGNReq subscribers.
                if (temp == PGN_ADDRESS_CLAIMED)
                {
                    SendAddressClaim(_src);
                }
                else
                {
                    FireNewJ1939PGNReq(
                        new EllaVex.J1939.Interfaces.J1939PGNReqEventArgs(temp,
                            destAddr,
                            srcAddr)
                        );

                }
            }
            else if (length == 8)
            {

                // Transport-protocol connection management: byte 0 is the control byte that
                // selects the case.
                if (pgn == 0xEC00)
                {

                    switch (data[0])
                    {

                        // A new BAM replaces any unfinished session from the same sender. Bytes
                        // 1–2 hold the size (little-endian), byte 3 the packet count and bytes 5–7
                        // the PGN.
                        case (byte)TP_MODE_IN.BAM:
                            lock (_incoming)
                            {
                                if (_incoming.ContainsKey(source))
                                {
                                    _incoming.Remove(source);
                                }

                                _incoming.Add(source, new J1939Msg());
                            }
                            _incoming[source].mode = TP_MODE.BAM;
                            _incoming[source]._src = srcAddr;

                            _incoming[source].PGN = (uint)data[5];
                            _incoming[source].PGN |= (((uint)data[6]) << 8);
                            _incoming[source].PGN |= (((uint)data[7]) << 16);
                            // Example: bytes 0x0A 0x00 give a 10-byte message, which takes two
                            // packets.
                            _incoming[source].finalLength = (uint)data[1];
                            _incoming[source].finalLength |= (((uint)data[2]) << 8);
                            _incoming[source].numPackets = (uint)data[3];
                            // Data packet sequence numbers start at 1.
                            _incoming[source].nextPkt = 1;
                            _incoming[source].dest = destAddr;  // echo the destination of the msg
                            // The reassembly buffer is sized from the announced length, and idx
                            // starts filling it from 0.
                            _incoming[source].data = new byte[_incoming[source].finalLength];
                            // PeriodicHandler drops the session if 0.75 s pass without a packet
                            // after this time.
                            _incoming[source]._timestamp = DateTime.Now;
                            break;

                        // An abort from the sender drops its session and sends nothing back.
                        case (byte)TP_MODE_IN.ABORT:
                            lock (_incoming)
                            {
                                if (_incoming.ContainsKey(source))
                                {
                                    _incoming.Remove(source);
                                }
                            }
                            break;

                        case (byte)TP_MODE_IN.CM_RTS:

                            lock (_incoming)
                            {
                                if (_incoming.ContainsKey(source))
                                {
                                    // Abort existing in process transmission from this device as we have received a new RTS request
                                    SendAbort(srcAddr, _incoming[source].PGN, AbortReason.RESOURCE_NEEDED);
                                    // An unfinished session is aborted toward the sender before
                                    // the new RTS takes its slot.
                                    _incoming.Remove(source);
                                }
                                _incoming.Add(source, new J1939Msg());
                            }
                            _incoming[source].mode = TP_MODE.CM_RTS;
                            _incoming[source]._src = srcAddr;

                            _incoming[source].PGN = (uint)data[5];
                            _incoming[source].PGN |= (((uint)data[6]) << 8);
                            _incoming[source].PGN |= (((uint)data[7]) << 16);
                            _incoming[source].finalLength = (uint)data[1];
                            _incoming[source].finalLength |= (((uint)data[2]) << 8);
                            _incoming[source].numPackets = (uint)data[3];
                            // The window is the smaller of the sender's limit in byte 4 and
                            // CTS_Max_Packets; example: byte 4 of 0xFF with the default 8 gives 8.
                            _incoming[source].maxPkt = (data[4] <= CTS_Max_Packets) ? (uint)data[4] : CTS_Max_Packets;
                            _incoming[source].nextPkt = 1;
                            _incoming[source].dest = destAddr;  // echo the destination of the msg
                            _incoming[source].data = new byte[_incoming[source].finalLength];
                            _incoming[source]._timestamp = DateTime.Now;
                            // The first window is also capped by the total; example: 3 packets
                            // with maxPkt 8 gives 3.
                            _incoming[source].pktRemaining =
                                (_incoming[source].maxPkt < _incoming[source].numPackets)
                                    ? _incoming[source].maxPkt : _incoming[source].numPackets;
                            // Asks the sender for the first window, starting at packet 1, with the
                            // frame sent from our address.
                            SendCTS(srcAddr, destAddr, _incoming[source].PGN, _incoming[source].pktRemaining, _incoming[source].nextPkt);
                            break;
                        // A CTS for one of our RTS transfers, found by the sender/our-address key.
                        case (byte)TP_MODE_OUT.CM_CTS:

                            lock (_outgoing)
                            {
                                if (_outgoing.ContainsKey(source_as_dest))
                                {
                                    uint pgnm = (uint)data[5];
                                    pgnm |= (((uint)data[6]) << 8);
                                    pgnm |= (((uint)data[7]) << 16);
                                    // A CTS whose PGN in bytes 5–7 differs from the queued message
                                    // is ignored.
                                    if (_outgoing[source_as_dest].PGN == pgnm)
                                    {
                                        if (_outgoing[source_as_dest].pktRemaining > 0)
                                        {
                                            // A CTS that arrives while packets of the current
                                            // window are still unsent aborts the whole transfer
                                            // and drops it.
                                            SendAbort(_outgoing[source_as_dest].dest, _outgoing[source_as_dest].PGN, AbortReason.CTS_RECEIVED);
                                            _outgoing.Remove(source_as_dest);
                                        }
                                        else if ((data[2] >= 1) && (((uint)data[2]) <= ((_outgoing[source_as_dest].length + 6) / 7)))
                                        {
                                            // The new window is taken only if the start packet
                                            // lies between 1 and the total packet count; example:
                                            // 20 bytes give (20+6)/7 = 3. A count of 0 leaves
                                            // pktRemaining at 0, so PeriodicHandler waits and
                                            // aborts after 1250 ms.
                                            _outgoing[source_as_dest].pktRemaining = (uint)data[1];
                                            _outgoing[source_as_dest].nextPkt = (uint)data[2];
                                            // Restarts both the pacing gap and the 1250 ms wait in
                                            // PeriodicHandler.
                                            _outgoing[source_as_dest]._timestamp = DateTime.Now;
                                        }
                                    }
                                }
                            }
                            break;
                        
                        case (byte)TP_MODE_OUT.CM_EndAck:
                            lock (_outgoing)
                            {
                                if (_outgoing.ContainsKey(source_as_dest))
                                {
                                    uint pgnm = (uint)data[5];
                                    pgnm |= (((uint)data[6]) << 8);
                                    pgnm |= (((uint)data[7]) << 16);
                                    if (_outgoing[source_as_dest].PGN == pgnm)
                                    {
                                        // The end-of-message acknowledgment completes a transfer:
                                        // J1939MsgTx is raised and the entry is freed.
                                        FireJ1939MsgTx(new EllaVex.J1939.Interfaces.J1939MsgTxEventArgs(_outgoing[source_as_dest]));
                                        _outgoing.Remove(source_as_dest);
                                    }
                                }
                            }
                            break;

                    }
                }
                else if (pgn == 0xEB00)
                {

                    // Transport-protocol data packet for a session started by BAM or RTS.
                    J1939Msg jMsg;
                    lock (_incoming)
                    {
                        if (_incoming.ContainsKey(source))
                        {
                            // Only the lookup is made under the lock; the packet is then written
                            // into jMsg outside it.
                            jMsg = _incoming[source];
                        }
                        else
                        {
                            jMsg = null;
                        }
                    }

                    // Only the expected sequence number is used. A duplicate or out-of-order
                    // packet is ignored, and the session then ends by timeout if the right packet
                    // never arrives.
                    if ((jMsg != null) && (jMsg.nextPkt == data[0]))
                    {
                        // Byte 0 is the sequence number and bytes 1–7 are payload; copying stops
                        // at finalLength, so the padding of the last packet is dropped. Example:
                        // for 10 bytes, packet 1 fills 0–6 and packet 2 fills 7–9.
                        int dataIdx = 1;
                        while ((jMsg.idx < jMsg.finalLength) && (dataIdx < 8))
                        {
                            jMsg.data[jMsg.idx++] = data[dataIdx++];
                            jMsg._timestamp = DateTime.Now;
                        }

                        if (jMsg.nextPkt == jMsg.numPackets)
                        {
                            // We just got the last packet we need.
                            // This is the completed message
                            // An RTS session (its CTS repeated or not) is acknowledged.
                            if (jMsg.mode != TP_MODE.BAM)
                            {
                                // Acknowledges to the sender using the buffer length, which equals
                                // the announced size, and the packet count.
                                SendEndAck(srcAddr, jMsg.dest, jMsg.PGN, (uint)jMsg.length, jMsg.numPackets);
                            }

                            FireNewJ1939MsgRx(new EllaVex.J1939.Interfaces.J1939MsgRxEventArgs(jMsg));

                            lock (_incoming)
                            {
                                _incoming.Remove(source);
                            }
                        }
                        else
                        {

                            // Jump to the next packet in line
                            jMsg.pktRemaining -= 1;
                            // Sequence numbers run 1 to 255 in a one-byte field (the sender
                            // wraps modulo 0x100), so packet 255 follows packet 254.
                            jMsg.nextPkt = (uint)(data[0] + 1) % 0x100;
                            // When an RTS window is used up, the next window is worked out and
                            // requested with a new CTS.
                            if ((jMsg.mode != TP_MODE.BAM) && (jMsg.pktRemaining == 0))
                            {
                                // Example: numPackets 20, nextPkt 9, maxPkt 8 gives a window of 8.
                                // At nextPkt 17 the window is 4 (packets 17 to 20).
                                uint pktRemain = jMsg.numPackets - jMsg.nextPkt + 1;
                                jMsg.pktRemaining = pktRemain > jMsg.maxPkt ? jMsg.maxPkt : pktRemain;

                                SendCTS(srcAddr, (uint)SourceAddress, jMsg.PGN, jMsg.pktRemaining, jMsg.nextPkt);
                            }
                        }
                    }
                }
                else if ((pgn == PGN_ADDRESS_CLAIMED) && (srcAddr == SourceAddress))
                {
                    // Another module is trying to claim our address
                    // Must arbitrate in this case
                    if (!_name.Arbitrate(new J1939Name(data)))
                    {
                        // When Arbitrate returns false for the rival NAME, this node takes 0xFE
                        // and stops almost all sending.
                        _src = 0xFE;    // lost the arbitration, need a new source address
                        _AddressClaimed = false;

                    }
                    // A claim goes out whether arbitration was won or lost; after a loss it
                    // carries the address 0xFE.
                    SendAddressClaim(_src);
                }
                else
                {

                    // we received a message that we don't have to
                    // work with, notify via event so some other
                    // process can handle it
                    J1939Msg jMsg = new J1939Msg();
                    jMsg.PGN = pgn;
                    jMsg.dest = destAddr;
                    jMsg._src = srcAddr;
                    // Priority is taken from bits 26–28 of the id.
                    jMsg.priority = (id >> 26) & 0x07;
                    jMsg._timestamp = DateTime.Now;
                    // The caller's array is passed on as-is, not copied.
                    jMsg.data = data;
                    FireNewJ1939MsgRx(new EllaVex.J1939.Interfaces.J1939MsgRxEventArgs(jMsg));    // Handled
                }
            }
        }

        /// <summary>
        /// Each pass sleeps MessageRate ms, expires stalled inbound sessions, then sends at most
        /// one data packet per queued outgoing message. The loop ends only when Dispose aborts the
        /// thread.
        /// </summary>
        void PeriodicHandler()
        {
            try
            {
                while (true)
                {
                    Thread.Sleep(MessageRate);
                    lock (_incoming)
                    {
                        // Keys are collected first because a Dictionary cannot be changed while it
                        // is being enumerated.
                        List<uint> _removals = new List<uint>();
                        foreach (var rx in _incoming)
                        {
                            switch (rx.Value.mode)
                            {
                                case TP_MODE.BAM:
                                    // A stalled broadcast session is dropped after 0.75 s without
                                    // sending any abort.
                                    if (DateTime.Now.Subtract(rx.Value._timestamp).TotalSeconds > 0.75)
                                    {
                                        // Timeout for moving along in the transmission
                                        _removals.Add(rx.Key);
                                    }
                                    break;
                                case TP_MODE.CM_RTS:
                                    // A stalled RTS session gets one repeated CTS. If nothing
                                    // arrives within 500 ms more (counted from the repeat), it is
                                    // aborted with TIMEOUT.
                                    if (DateTime.Now.Subtract(rx.Value._timestamp).TotalSeconds > 0.75)
                                    {
                                        // retry CTS once
                                        SendCTS(rx.Value.src, (uint)SourceAddress, rx.Value.PGN, rx.Value.pktRemaining, rx.Value.nextPkt);
                                        // Switching the mode allows the CTS to be repeated only
                                        // once.
                                        rx.Value.mode = TP_MODE.CM_RTS_RETRY;
                                        rx.Value._timestamp = DateTime.Now;
                                    }
                                    break;
                                case TP_MODE.CM_RTS_RETRY:
                                    if (DateTime.Now.Subtract(rx.Value._timestamp).TotalSeconds > 0.50)
                                    {
                                        // The sender is told of the timeout, and the session is
                                        // then dropped.
                                        SendAbort(rx.Value.src, rx.Value.PGN, AbortReason.TIMEOUT);
                                        _removals.Add(rx.Key);
                                    }
                                    break;
                            }
                        }

                        // remove all the completed ones
                        foreach (uint id in _removals)
                        {
                            _incoming.Remove(id);
                        }
                    }

                    lock (_outgoing)
                    {
                        List<uint> _outRemovals = new List<uint>();
                        foreach (var tx in _outgoing)
                        {
                            // After a lost arbitration every queued transfer is dropped without
                            // raising J1939MsgTx.
                            if (!_AddressClaimed)
                            {
                                _outRemovals.Add(tx.Key);
                                continue;
                            }

                            J1939Msg m = tx.Value;

                            switch (m.mode)
                            {
                                case TP_MODE.BAM:
                                    // Keeps at least MessageRate ms between the packets of one
                                    // message.
                                    if (DateTime.Now.Subtract(m.timestamp).TotalMilliseconds < MessageRate)
                                        continue;


                                    // Data-packet id with priority 7, PF 0xEB, global destination
                                    // and our address.
                                    uint msgID = (uint)0x1CEBFF00 | (m.src & 0xFF);

                                    byte[] data = new byte[8];
                                    data[0] = (byte)(m.nextPkt % 0x100);

                                    for (int i = 0; i < 7; i++)
                                    {
                                        int dataIdx;
                                        // Packet n carries bytes (n-1)*7 to (n-1)*7+6, and
                                        // anything past the end is padded with 0xFF. Example: for
                                        // length 10, packet 2 carries bytes 7–9 and four 0xFF
                                        // bytes.
                                        dataIdx = (int)(((m.nextPkt - 1) * 7) + i);
                                        data[i + 1] = (dataIdx >= m.length) ? (byte)0xFF : m.data[dataIdx];
                                    }

                                    // Example: for length 10, packet 2 is the last one because 14
                                    // >= 10. J1939MsgTx is raised before that packet's frame is
                                    // handed out.
                                    if ((m.nextPkt * 7) >= m.length)
                                    {
                                        _outRemovals.Add(tx.Key);
                                        FireJ1939MsgTx(new EllaVex.J1939.Interfaces.J1939MsgTxEventArgs(m));    // handled
                                    }
                                    m.nextPkt += 1;
                                    m._timestamp = DateTime.Now;

                                    FireNewProtocolMessage(new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(msgID, true, 8, data)); // Handled 

                                    break;
                                case TP_MODE.CM_RTS:
                                    // With no open window (just after the RTS, or after the last
                                    // packet), the transfer waits for a CTS or EndAck and aborts
                                    // after 1250 ms without one.
                                    if (m.pktRemaining <= 0)
                                    {
                                        if (DateTime.Now.Subtract(m.timestamp).TotalMilliseconds >= 1250)
                                        {
                                            SendAbort(m.dest, m.PGN, AbortReason.TIMEOUT);
                                            _outRemovals.Add(tx.Key);
                                        }
                                        continue;
                                    }

                                    if (DateTime.Now.Subtract(m.timestamp).TotalMilliseconds < MessageRate)
                                        continue;


                                    // Directed data-packet id with priority 7, PF 0xEB, the
                                    // destination and our address.
                                    uint rtsMsgID = (uint)0x1CEB0000 | ((m.dest & 0xFF) << 8) | (m.src & 0xFF);

                                    byte[] rtsData = new byte[8];
                                    rtsData[0] = (byte)(m.nextPkt % 0x100);

                                    for (int i = 0; i < 7; i++)
                                    {
                                        int dataIdx;
                                        dataIdx = (int)(((m.nextPkt - 1) * 7) + i);
                                        rtsData[i + 1] = (dataIdx >= m.length) ? (byte)0xFF : m.data[dataIdx];
                                    }

                                    m.nextPkt += 1;
                                    m.pktRemaining -= 1;
                                    m._timestamp = DateTime.Now;
                                    FireNewProtocolMessage(
                                        new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(rtsMsgID, true, 8, rtsData));


                                    // Past the last packet the window is closed, so only an EndAck
                                    // or the 1250 ms timeout ends the transfer. Example: 20 bytes
                                    // make 3 packets, so nextPkt 4 is past the end.
                                    if (m.nextPkt > ((m.length + 6) / 7))
                                    {
                                        m.pktRemaining = 0;
                                    }
                                    break;
                            }
                        }

                        // remove all the completed ones
                        foreach (uint id in _outRemovals)
                        {
                            _outgoing.Remove(id);
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
                // Without ResetAbort the abort exception would be raised again at the end of the
                // catch block.
                Thread.ResetAbort();
            }
        }

        public void SendMessage(EllaVex.J1939.Interfaces.IJ1939Message msg)
        {

            // Drops the message without any notice while no address is held.
            if (!_AddressClaimed)
                return;

            // Works only for J1939Msg instances, such as the ones CreateMessage returns; any other
            // implementation throws InvalidCastException.
            J1939Msg m = (J1939Msg)msg;

            m._src = _src;

            // A message of up to 8 bytes goes out as one frame padded with 0xFF, using the id
            // built by J1939Msg.id, and J1939MsgTx is raised at once.
            if (msg.length <= 8)
            {
                byte[] data = new byte[8];
                msg.data.CopyTo(data, 0);
                for (int i = msg.length; i < 8; i++)
                    data[i] = 0xFF;

                FireNewProtocolMessage(
                    new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(
                    m.id, true, 8, data));

                FireJ1939MsgTx(new EllaVex.J1939.Interfaces.J1939MsgTxEventArgs(msg)); // Handled
            }
            else
            {
                /*
                 *  Message.PGN has valid PGN
                 *  Message.Dest is the target device
                 *  This method will set the message.src
                 */
                // Keyed by destination and our address, as a CTS or EndAck from the destination is
                // looked up; the low bytes of a PDU2 PGN's id hold its PS, not the destination.
                uint key = ((m.dest & 0xFF) << 8) | (m.src & 0xFF);
                lock (_outgoing)
                {
                    // A second long message to the same destination is refused with a
                    // CANNOT_RESPOND ACK, and nothing is queued.
                    if (_outgoing.ContainsKey(key))
                    {
                        SendAck(EllaVex.J1939.Interfaces.AckType.CANNOT_RESPOND, msg.dest, _src, msg.PGN);
                        return;
                    }
                    // A global destination uses BAM: the announcement goes out here, and
                    // PeriodicHandler then sends packets from 1 onward with no handshake.
                    if (m.dest == GLOBAL_ADDRESS)
                    {
                        m._timestamp = DateTime.Now;
                        m.mode = TP_MODE.BAM;
                        m.nextPkt = 1;

                        // Connection-management id using the message priority, PF 0xEC, global
                        // destination and our address.
                        uint id = (((m.priority & 0x7) << 26) | 0x00ECFF00 | (m.src & 0xFF));
                        byte[] data = new byte[8];

                        data[0] = (byte)TP_MODE_IN.BAM;   // BAM mode
                        data[1] = (byte)(m.length & 0xFF);   // total data size
                        data[2] = (byte)(m.length / 256);
                        // Packet count is the length divided by 7, rounded up; example: 20 bytes
                        // give 3.
                        data[3] = (byte)((m.length + 6) / 7);
                        data[4] = 0xFF;
                        data[5] = (byte)(m.PGN & 0xFF);
                        data[6] = (byte)((m.PGN >> 8) & 0xFF);
                        data[7] = (byte)((m.PGN >> 16) & 0xFF);

                        FireNewProtocolMessage(
                            new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(
                            id, true, 8, data));

                        _outgoing.Add(key, m);
                    }
                    else
                    {
                        m._timestamp = DateTime.Now;
                        m.mode = TP_MODE.CM_RTS;
                        // With no window open, PeriodicHandler sends nothing until the receiver's
                        // CTS sets the count and start packet.
                        m.nextPkt = 0;
                        m.pktRemaining = 0;

                        // Same connection-management id, but directed to the destination address.
                        uint id = (uint)((m.priority & 0x7) << 26) | 0x00EC0000 | ((m.dest & 0xFF) << 8) | (m.src & 0xFF);
                        byte[] data = new byte[8];

                        data[0] = (byte)TP_MODE_IN.CM_RTS;   // CM Mode
                        data[1] = (byte)(m.length & 0xFF);   // total data size
                        data[2] = (byte)(m.length / 256);
                        data[3] = (byte)((m.length + 6) / 7);
                        data[4] = 0xFF;
                        data[5] = (byte)(m.PGN & 0xFF);
                        data[6] = (byte)((m.PGN >> 8) & 0xFF);
                        data[7] = (byte)((m.PGN >> 16) & 0xFF);

                        FireNewProtocolMessage(
                            new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(
                            id, true, 8, data));

                        _outgoing.Add(key, m);
                    }
                }
            }
        }

        /// <summary>
        /// Sends an acknowledgment (PGN 0xE800, priority 6) from our address. The src argument only
        /// fills byte 4, and bytes 5–7 hold the PGN.
        /// </summary>
        public void SendAck(EllaVex.J1939.Interfaces.AckType type, uint dest, uint src, uint pgnid)
        {
            if (!_AddressClaimed)
                return;

            // Example: dest 0x2A with _src 0x80 gives 0x18E82A80.
            uint id = ((uint)6 << 26) | 0x00E80000 | ((dest & 0xFF) << 8) | (_src & 0xFF);
            byte[] data = new byte[8];

            data[0] = (byte)type;
            data[1] = 0xFF;
            data[2] = 0xFF;
            data[3] = 0xFF;
            data[4] = (byte)src;
            data[5] = (byte)(pgnid & 0xFF);
            data[6] = (byte)((pgnid >> 8) & 0xFF);
            data[7] = (byte)((pgnid >> 16) & 0xFF);

            FireNewProtocolMessage(
                new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 8, data));
        }
        void SendEndAck(uint dest, uint src, uint pgnid, uint sizeBytes, uint sizePackets)
        {
            if (!_AddressClaimed)
                return;

            // 0x1CEC0000 already holds priority 7, so the OR with 7 << 26 changes nothing. The
            // frame source is the src argument, not _src.
            uint id = ((uint)7 << 26) | 0x1CEC0000 | ((dest & 0xFF) << 8) | (src & 0xFF);
            byte[] data = new byte[8];

            data[0] = 0x13;
            // Bytes 1–2 hold the size (little-endian), byte 3 the packet count and bytes 5–7 the
            // PGN.
            data[1] = (byte)(sizeBytes & 0xFF);
            data[2] = (byte)((sizeBytes >> 8) & 0xFF);
            data[3] = (byte)(sizePackets & 0xFF);
            data[4] = 0xFF;
            data[5] = (byte)(pgnid & 0xFF);
            data[6] = (byte)((pgnid >> 8) & 0xFF);
            data[7] = (byte)((pgnid >> 16) & 0xFF);

            FireNewProtocolMessage(
                new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 8, data));
        }
        void SendAbort(uint dest, uint pgn, AbortReason reason)
        {
            if (!_AddressClaimed)
                return;

            // Abort frame to dest at priority 7 from our address; byte 1 carries the reason.
            uint id = ((uint)7 << 26) | 0x1CEC0000 | ((dest & 0xFF) << 8) | (_src & 0xFF);
            byte[] data = new byte[8];

            data[0] = 0xFF;
            data[1] = (byte)reason;
            data[2] = 0xFF;
            data[3] = 0xFF;
            data[4] = 0xFF;
            data[5] = (byte)(pgn & 0xFF);
            data[6] = (byte)((pgn >> 8) & 0xFF);
            data[7] = (byte)((pgn >> 16) & 0xFF);

            FireNewProtocolMessage(
                new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 8, data));
        }
        void SendCTS(uint dest, uint src, uint pgnid, uint makpkt, uint pktstart)
        {
            if (!_AddressClaimed)
                return;
            // CTS at priority 6 from the src argument. The packet count and start packet are each
            // cut to 8 bits.
            uint id = ((uint)6 << 26) | 0x00EC0000 | ((dest & 0xFF) << 8) | (src & 0xFF);
            byte[] data = new byte[8];

            data[0] = (byte)TP_MODE_OUT.CM_CTS;
            data[1] = (byte)(makpkt & 0xFF);
            data[2] = (byte)(pktstart & 0xFF);
            data[3] = 0xFF;
            data[4] = 0xFF;
            data[5] = (byte)(pgnid & 0xFF);
            data[6] = (byte)((pgnid >> 8) & 0xFF);
            data[7] = (byte)((pgnid >> 16) & 0xFF);

            FireNewProtocolMessage(
                new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 8, data));
        }
        void SendAddressClaim(uint address)
        {

            // Claims PGN 0xEE00 sent to global; example: _src 0x80 gives 0x18EEFF80. The frame
            // uses _src, not the address parameter, and it is sent even when no address is held.
            uint id = ((uint)6 << 26) | (uint)(PGN_ADDRESS_CLAIMED << 8) | (GLOBAL_ADDRESS << 8) | (_src & 0xFF);

            FireNewProtocolMessage(new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 8, _name.ToByteArr()));

        }

        /// <summary>
        /// Sends a J1939 Standard Request
        /// </summary>
        /// <param name="pgnid">PGN being requested</param>
        /// <param name="dest">Destination address -or- J1939.GLOBAL_ADDRESS</param>
        public void RequestPGN(uint pgnid, uint dest)
        {

            if (!_AddressClaimed)
                return;

            // Request PGN 0xEA00 at priority 6; the 3-byte payload holds the requested PGN
            // little-endian, and the frame is handed out with length 3.
            uint id = ((uint)6 << 26) | 0x00EA0000 | ((dest & 0xFF) << 8) | (_src & 0xFF);

            byte[] data = new byte[3];
            data[0] = (byte)(pgnid & 0xFF);
            data[1] = (byte)((pgnid >> 8) & 0xFF);
            data[2] = (byte)((pgnid >> 16) & 0xFF);

            FireNewProtocolMessage(new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 3, data));

        }

        /// <summary>
        /// Sends a J1939 DTM 7 (Command Test Messages) Message.
        /// </summary>
        /// <param name="dest">Destination address</param>
        /// <param name="testId">Test Id between 1 and 64</param>
        public void SendDM7(uint dest, int testId)
        {

            // Rejects a test id outside 1–64 by throwing.
            if ((testId < 1) || (testId > 64))
            {

                throw new ArgumentException("testId must be in range 1-64 (testId = " + testId.ToString() + ")");
            }

            // SPN and FMI of -1 make bytes 1–3 all 0xFF.
            SendDM7(dest, (byte)(testId & 0xFF), -1, -1);

        }

        /// <summary>
        /// Sends a J1939 DTM 7 (Command Test Messages) Message.
        /// </summary>
        /// <param name="dest">Destination address</param>
        /// <param name="testId">Test Id enum.</param>
        /// <param name="spn">SPN number</param>
        /// <param name="fmi">FMI of DTC being queried</param>
        public void SendDM7(uint dest, EllaVex.J1939.Interfaces.DM7_TestId testId, int spn, int fmi)
        {

            SendDM7(dest, (byte)testId, spn, fmi);

        }

        /// <summary>
        /// Packs the low 16 SPN bits into bytes 1–2, SPN bits 16–18 into the top three bits of byte
        /// 3, and the FMI into its low five bits. Example: spn 0x12345 and fmi 3 give bytes 0x45,
        /// 0x23, 0x23.
        /// </summary>
        private void SendDM7(uint dest, byte testId, int spn, int fmi)
        {
            if (!_AddressClaimed)
                return;

            // PGN 0xE300 at priority 6, directed to dest.
            uint id = ((uint)6 << 26) | 0x00E30000 | ((dest & 0xFF) << 8) | (_src & 0xFF);

            byte[] data = new byte[8];
            data[0] = testId;
            data[1] = (byte)(spn & 0xFF);
            data[2] = (byte)((spn >> 8) & 0xFF);
            data[3] = (byte)(((spn >> 11) & 0xE0) | (fmi & 0x1F));
            data[4] = 0xFF;
            data[5] = 0xFF;
            data[6] = 0xFF;
            data[7] = 0xFF;

            FireNewProtocolMessage(new EllaVex.J1939.Interfaces.ProtocolMessageEventArgs(id, true, 8, data));

        }

        #region Event Handling
        //Event to send that a Message has been received.
        public event EventHandler<EllaVex.J1939.Interfaces.J1939MsgRxEventArgs> J1939MsgRx;

        //Method to call when the J1939 message is finished downloading.
        protected void FireNewJ1939MsgRx(EllaVex.J1939.Interfaces.J1939MsgRxEventArgs args)
        {

            // Copying the delegate to a local first keeps it from becoming null between the check
            // and the call.
            EventHandler<EllaVex.J1939.Interfaces.J1939MsgRxEventArgs> handler = J1939MsgRx;
            if (handler != null)
                handler(this, args);
        }

        //Event to send a J1939 PGN Request
        public event EventHandler<EllaVex.J1939.Interfaces.J1939PGNReqEventArgs> J1939PGNReq;

        //Method to call when the J1939 PGN Request is received
        protected void FireNewJ1939PGNReq(EllaVex.J1939.Interfaces.J1939PGNReqEventArgs args)
        {

            EventHandler<EllaVex.J1939.Interfaces.J1939PGNReqEventArgs> handler = J1939PGNReq;
            if (handler != null)
                handler(this, args);
        }

        //Event to send when a message is ready to be sent.
        public virtual event EventHandler<EllaVex.J1939.Interfaces.ProtocolMessageEventArgs> NewProtocolMessage;

        //Method to call when the protocol message is ready to be sent out on the bus.
        protected void FireNewProtocolMessage(EllaVex.J1939.Interfaces.ProtocolMessageEventArgs args)
        {
            // Every outgoing frame passes through here, and with no subscriber it is dropped
            // without notice.
            EventHandler<EllaVex.J1939.Interfaces.ProtocolMessageEventArgs> handler = NewProtocolMessage;

            if (handler != null)
                handler(this, args);
        }

        //Event to send when a J1939 Message has been sent.
        public event EventHandler<EllaVex.J1939.Interfaces.J1939MsgTxEventArgs> J1939MsgTx;

        //Method to call when the J1939 message has been sent out.
        protected void FireJ1939MsgTx(EllaVex.J1939.Interfaces.J1939MsgTxEventArgs args)
        {

            EventHandler<EllaVex.J1939.Interfaces.J1939MsgTxEventArgs> handler = J1939MsgTx;
            if (handler != null)
                handler(this, args);
        }
        #endregion

        /// <summary>
        /// Returns the concrete type that SendMessage casts to.
        /// </summary>
        public EllaVex.J1939.Interfaces.IJ1939Message CreateMessage()
        {
            return new J1939Msg();
        }

        public void Dispose()
        {
            if (_thread != null)
            {
                // PeriodicHandler catches the abort and resets it.
                _thread.Abort();
                _thread = null;
            }

            // Clear any event delegates
            J1939MsgRx = null; //Event to send that a Message has been received.
            // Clearing the events stops any further frames or notifications from reaching old
            // subscribers.
            J1939PGNReq = null; // Event to send a J1939 PGN Request
            NewProtocolMessage = null; //Event to send when a message is ready to be sent.
            J1939MsgTx = null; //Event to send when a J1939 Message has been sent.

        }

        /// <summary>
        /// These values go into byte 1 of the abort frame.
        /// </summary>
        private enum AbortReason : int
        {
            ALREADY_IN_PROGRESS = 1,
            RESOURCE_NEEDED = 2,
            TIMEOUT = 3,
            CTS_RECEIVED = 4,
            MAX_RETRY = 5,
        }

    }

}
