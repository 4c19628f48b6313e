/*
 * Decodes a J1939 diagnostic message payload into a DTCMessage that holds its source address, four
 * lamp states and a set of fault codes, and renders it as a one-line summary. Parse reads fault
 * entries as 4-byte groups from byte 2 onward. It then splits bytes 0 and 1 into 2-bit lamp and
 * flash fields with ParseJ1939_2BitField and maps each pair through DecodeLampStatus. ToString
 * reads those fields back and shows only lamps that are lit or flashing.
 */
using System;
using System.Collections.Generic;

namespace EllaVex.J1939.Lib
{
    public class DTCMessage
    {
        public uint Source;
        /// <summary>
        /// Keyed by the four raw bytes of an entry packed low byte first, so two entries with
        /// identical bytes collapse into one.
        /// </summary>
        public Dictionary<uint, DTC> DTCs = new Dictionary<uint, DTC>();
        public LampStatus MIL_LAMP;
        public LampStatus RED_LAMP;
        public LampStatus AMBER_LAMP;
        public LampStatus PROTECT_LAMP;

        public DTCMessage() { }

        public override string ToString()
        {
            // "d2" pads the source to at least two digits, e.g. source 3 gives "SRC 03 : ".
            string retval = string.Format("SRC {0:d2} : ", Source);
            string lamp_info = string.Empty;
            // Lamps that are OFF, UNKNOWN or N_A are left out and the rest are joined without
            // separators, e.g. MIL ON and AMBER SLOW_FLASH give "[MIL(ON)AMBER(SLOW_FLASH)] ".
            if (MIL_LAMP != LampStatus.OFF && MIL_LAMP != LampStatus.UNKNOWN && MIL_LAMP != LampStatus.N_A) lamp_info += "MIL(" + MIL_LAMP.ToString() + ")";
            if (RED_LAMP != LampStatus.OFF && RED_LAMP != LampStatus.UNKNOWN && RED_LAMP != LampStatus.N_A) lamp_info += "RED(" + RED_LAMP.ToString() + ")";
            if (AMBER_LAMP != LampStatus.OFF && AMBER_LAMP != LampStatus.UNKNOWN && AMBER_LAMP != LampStatus.N_A) lamp_info += "AMBER(" + AMBER_LAMP.ToString() + ")";
            if (PROTECT_LAMP != LampStatus.OFF && PROTECT_LAMP != LampStatus.UNKNOWN && PROTECT_LAMP != LampStatus.N_A) lamp_info += "PROTECT(" + PROTECT_LAMP.ToString() + ")";
            if (lamp_info != string.Empty)
            {
                lamp_info = lamp_info.Trim('|').Trim();
                lamp_info = "[" + lamp_info + "] ";
                retval += lamp_info;
            }
            if (DTCs.Count > 0)
            {
                // Each DTC's own text is appended in dictionary enumeration order; a null entry
                // adds nothing.
                foreach (uint key in DTCs.Keys) retval += DTCs[key]?.ToString();
            }
            else retval += "(No DTCs)";
            return retval;
        }

        public static DTCMessage Parse(J1939Msg msg)
        {
            uint src = msg.src;
            byte[] data = msg.data;
            DTCMessage dtcMsg = new DTCMessage();
            dtcMsg.Source = src;
            // Zeros in bytes 2-5 with 0xFF in bytes 6-7 mean no active faults, so the set stays
            // empty. Bytes 6 and 7 are indexed only when bytes 2-5 are all zero, so a payload
            // shorter than 8 bytes throws only on that path.
            if (data[2] == 0x00 && data[3] == 0x00 && data[4] == 0x00 && data[5] == 0x00 && data[6] == 0xFF && data[7] == 0xFF) dtcMsg.DTCs.Clear();
            else
            {
                //DTC ought to be clear first before re-adding
                dtcMsg.DTCs.Clear();

                // Walks 4-byte groups starting at byte 2 and stops before any partial group, so an
                // 8-byte payload yields exactly one entry and trailing bytes are ignored.
                for (int position = 2; position + 3 < data.Length; position += 4)
                {
                    // SPN takes 19 bits: bytes 0 and 1 are the low 16 bits and the top 3 bits of
                    // byte 2 become bits 16-18. FMI is the low 5 bits of byte 2 and the occurrence
                    // count is the low 7 bits of byte 3. Example: 0x64 0x00 0x23 0x05 gives SPN
                    // 0x10064 (65636), FMI 3, count 5 and key 0x05230064.
                    uint spn = (uint)(data[position + 0] | (data[position + 1] << 8) | (((data[position + 2] & 0xE0) >> 5) << 16));
                    uint fmi = (uint)(data[position + 2] & 0x1F);
                    uint occ_cnt = (uint)(data[position + 3] & 0x7F);
                    uint key = (data[position + 0] | (uint)(data[position + 1] << 8) | (uint)(data[position + 2] << 16) | (uint)(data[position + 3] << 24));
                    if (!dtcMsg.DTCs.ContainsKey(key)) dtcMsg.DTCs.Add(key, new DTC());
                    dtcMsg.DTCs[key].Source = src;
                    dtcMsg.DTCs[key].SPN = spn;
                    dtcMsg.DTCs[key].FMI = fmi;
                    dtcMsg.DTCs[key].OccCnt = occ_cnt;
                }
            }
            // Byte 0 carries the lamp states and byte 1 the matching flash codes, two bits each:
            // MIL at bits 6-7, red at 4-5, amber at 2-3 and protect at 0-1. These reads need at
            // least two bytes of payload.
            byte MIL_LAMP = ParseJ1939_2BitField(data[0], 6);
            byte MIL_LAMP_FLASH = ParseJ1939_2BitField(data[1], 6);
            byte RED_LAMP = ParseJ1939_2BitField(data[0], 4);
            byte RED_LAMP_FLASH = ParseJ1939_2BitField(data[1], 4);
            byte AMBER_LAMP = ParseJ1939_2BitField(data[0], 2);
            byte AMBER_LAMP_FLASH = ParseJ1939_2BitField(data[1], 2);
            byte PROTECT_LAMP = ParseJ1939_2BitField(data[0], 0);
            byte PROTECT_LAMP_FLASH = ParseJ1939_2BitField(data[1], 0);

            // Only the MIL is decoded with isMil set, which changes how flash code 2 is read.
            dtcMsg.MIL_LAMP = DecodeLampStatus(true, MIL_LAMP, MIL_LAMP_FLASH);
            dtcMsg.AMBER_LAMP = DecodeLampStatus(false, AMBER_LAMP, AMBER_LAMP_FLASH);
            dtcMsg.RED_LAMP = DecodeLampStatus(false, RED_LAMP, RED_LAMP_FLASH);
            dtcMsg.PROTECT_LAMP = DecodeLampStatus(false, PROTECT_LAMP, PROTECT_LAMP_FLASH);
            return dtcMsg;
        }

        #region private methods
        /// <summary>
        /// Maps a 2-bit lamp state and a 2-bit flash code to a LampStatus. A lit lamp (1) gives
        /// SLOW_FLASH for flash 0, FAST_FLASH for 1 and ON for 3. Flash 2 with lamp 0 or 1 gives
        /// OFF for the MIL and UNKNOWN for the others. Any lamp value above 3 falls through to
        /// UNKNOWN.
        /// </summary>
        private static LampStatus DecodeLampStatus(bool isMil, byte lamp, byte lamp_flash)
        {
            switch (lamp)
            {
                //OFF
                case 0:
                    switch (lamp_flash)
                    {
                        case 0: case 1:
                            return LampStatus.OFF;
                        case 2:  //0b10
                            if (isMil) return LampStatus.OFF;
                            return LampStatus.UNKNOWN;
                        case 3:   //0b11
                            return LampStatus.OFF;
                    }
                    break;
                //ON
                case 1:
                    switch (lamp_flash)
                    {
                        case 0:
                            return LampStatus.SLOW_FLASH;
                        case 1:
                            return LampStatus.FAST_FLASH;
                        case 2:  //0b10
                            if (isMil) return LampStatus.OFF;
                            return LampStatus.UNKNOWN;
                        case 3:   //0b11
                            return LampStatus.ON;
                    }
                    break;
                //Reserved
                case 2:
                    switch (lamp_flash)
                    {
                        case 0://0b00:
                            return LampStatus.OFF;
                        case 1://0b01:
                            return LampStatus.ON;
                        case 2://0b10:
                        case 3://0b11:
                            return LampStatus.UNKNOWN;
                    }
                    break;
                //Not Available
                case 3:
                    switch (lamp_flash)
                    {
                        case 0://0b00:
                        case 1://0b01:
                        case 2://0b10:
                            return LampStatus.UNKNOWN;
                        case 3://0b11:
                            return LampStatus.N_A;
                    }
                    break;
            }
            return LampStatus.UNKNOWN;
        }

        /// <summary>
        /// Treats both bits set as false and otherwise returns the lower bit; e.g. 0b01 at bit 0
        /// gives true and 0b11 gives false.
        /// </summary>
        private static bool ParseJ1939Bool(byte databyte, int bit)
        {
            if (((databyte & (1 << bit + 0)) > 0) && ((databyte & (1 << bit + 1)) > 0)) return false;
            return (databyte & (1 << bit)) > 0;
        }

        private static byte ParseJ1939_2BitField(byte databyte, int bit)
        {
            // Masks bits bit and bit+1 and shifts them down to a value from 0 to 3; e.g. 0xC0 at
            // bit 6 gives 3 and 0x40 gives 1.
            return (byte)(((databyte & ((byte)1 << bit)) | (databyte & ((byte)1 << (bit + 1)))) >> bit);
        }
        #endregion
    }
}
