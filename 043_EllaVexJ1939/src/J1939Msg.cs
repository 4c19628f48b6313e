/*
 * Holds one J1939 message: payload, PGN, priority, addresses and timestamp, along with the session
 * counters J1939 updates while it reassembles or sends a multi-packet transfer. id builds the
 * 29-bit CAN identifier used for single-frame sends.
 */
using System;
using System.Windows;
using System.Text;

namespace EllaVex.J1939
{
    public class J1939Msg : EllaVex.J1939.Interfaces.IJ1939Message
	{
		private uint _priority;
		public uint priority { get { return _priority; } set { _priority = value; } }

		private uint _pgn;
		public uint PGN { get { return _pgn; } set { _pgn = value; } }


		private byte[] _data;
		public byte[] data { get { return _data; } set { _data = value; } }


		public int length { get { return _data.Length; } }

		private uint _dest;
		public uint dest { get { return _dest; } set { _dest = value; } }

		internal uint _src;
		public uint src { get { return _src; } }

		internal DateTime _timestamp;
		public DateTime timestamp { get { return _timestamp; } }


		internal TP_MODE mode;
		internal uint finalLength;	// internal use only
		public uint numPackets = 0;	// internal use only

		public int idx = 0;		// internal use only
		public uint nextPkt;	// internal use only
		public uint maxPkt;	// max number of packets acceptable for RTS
		public uint pktRemaining;

		internal uint id
		{
			get
			{
				// Example: priority 6, PGN 0xEA00, dest 0x2A and source 0x80 give 0x18EA2A80. PDU2
				// PGN 0xFEEE keeps its PS, giving 0x18FEEE80.
				uint res = (priority & 0x7) << 26 | (PGN & 0xFFFF) << 8;
				if ( (PGN>>8) < 0xF0)	// same as pf < 240
				{
					res &= 0x1FFF00FF;		// mask out pgn ps
					res |= (dest & 0xFF) << 8;
				}
				res	|= (_src & 0xFF);
 
				return res;
			}
		}

		public J1939Msg()
		{
			_timestamp = DateTime.Now;
		}


		/// <summary>
		/// Prints hex in rows of up to five 4-byte groups, then the bytes as ASCII in chunks of 50.
		/// </summary>
		public override string ToString()
		{
			string sRet = "DATA:";

			int offset = 0;
			int display = 0;

			// Display the data
			while (offset < length)
			{
				sRet += "\n";
				for (display = 0; display < 5; display++)
				{
					int bytes = (length > (offset + 4)) ? 4 : length - offset;
					sRet += BitConverter.ToString( _data, offset, bytes) + "  ";
					offset += bytes;
					if (offset >= length)
						break;
				}
			}

			// Display the ascii
			sRet += "\n\nASCII:\n";
			ASCIIEncoding encoding = new ASCIIEncoding();
			offset = 0;
			display = 0;
			while (offset < length)
			{
				display = ((50 + offset) < length) ? 50 : length - offset; 
				sRet += encoding.GetString(_data, offset, display);
				offset += display;
			}
			return sRet;
		}
	}
 
}
