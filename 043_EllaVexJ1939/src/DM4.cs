using System;
using System.Collections.Generic;

namespace EllaVex.J1939
{
    /// <summary>
    /// One freeze-frame record for one DTC, with the engine readings already scaled to physical
    /// units.
    /// </summary>
    public class DM4_FreezeFrame
    {
        public DTC Dtc { get; set; }
        public byte EngTorqueMode { get; set; }
        public double Boost { get; set; }
        public double EngineSpeed { get; set; }
        public double EngLoad { get; set; }
        public double ECT { get; set; }
        public double VehSpd { get; set; }
        /// <summary>
        /// Holds the record bytes that follow the 12 fixed ones; it is empty when the length byte
        /// is exactly 12.
        /// </summary>
        public byte[] ExtraData { get; set; }
    }

    public static class DM4
    {
        public const UInt32 PGN = 0x00FECD;

        /// <summary>
        /// Walks the data as length-prefixed records. Each length byte counts the bytes after it,
        /// and at least 12 of those are fixed fields. Parsing stops at a zero or short length, or
        /// at a record that would run past the end of the data, and returns whatever was parsed
        /// before that point.
        /// </summary>
        public static List<DM4_FreezeFrame> Parse(EllaVex.J1939.J1939Msg msg)
        {
            // at the end, store this
            List<DM4_FreezeFrame> toRet = new List<DM4_FreezeFrame>();

            // store for the parsing
            List<byte> fmi_occ_counts = new List<byte>();
            // Every DTC gets the message source, because all records in one message come from one
            // unit.
            int len = 0;

            UInt32 src = msg.src;
            byte[] data = msg.data;

            // go through the J1939msg data to grab each DM4 "instance"
            for (int i = 0; i < data.Length; i++)
            {
                // the first byte of data is the length of the DM4 instance
                len = data[i];

                // move on if length is zero (no more ECUs are reporting faults)
                if (len == 0)
                    break;

                // stop if the instance is shorter than a freeze frame or runs past the end of the message
                if (len < 12 || len >= data.Length - i)
                    break;

                // get the DTC
                // first 16 bits are the SPN
                UInt32 spn = (UInt32)(data[i + 1] | ((UInt32)data[i + 2] << 8));

                // the FMI/OCCNT is confusingly ordered here, but we'll correct it during parsing       
                // last three bits of byte 3 are the 3 most sig bits of the SPN                
                spn |= (UInt32)((data[i + 3] & 0xe0) << 11);

                // move on to creating the J1939/DM4 instance
                UInt32 fmi = (UInt32)(data[i + 3] & 0x1f);
                // The top bit of the occurrence byte is masked off, so occ is in the range 0..127.
                UInt32 occ = (UInt32)(data[i + 4] & 0x7f);
                byte engTorqueMode = (byte)(data[i + 5]);
                double boost = (double)(data[i + 6] * 2); // spn = 102; resolution = 2 kPa/bit
                // Little-endian 16-bit value at 0.125 rpm per bit. Example: bytes 0x40 0x1F give
                // 0x1F40 = 8000, and 8000 * 0.125 = 1000 rpm.
                double engSpd = (double)(data[i + 7] | (data[i + 8] << 8)); // spn = 190; reolution = 0.125 rpm/bit
                engSpd *= 0.125;
                double engLoad = (double)(data[i + 9]); // spn = 92; resolution = 1%/bit
                // Example: a raw value of 130 gives 90 C. A raw value of 0 gives -40 C.
                double ect = (double)(data[i + 10]) - 40.0; // spn = 110; resolution = 1 C/bit; bias = -40 C
                // Little-endian 16-bit value divided by 256. Example: 0x5000 = 20480, and 20480 /
                // 256 = 80 km/h.
                double vehSpd = (double)(data[i + 11] | (data[i + 12] << 8));  // resolution = 1/256 km/h per bit
                vehSpd /= 256.0;

                DM4_FreezeFrame dm4 = new DM4_FreezeFrame();
                dm4.Dtc = new DTC() { Source = src, SPN = spn, FMI = fmi, OccCnt = occ };
                dm4.EngTorqueMode = engTorqueMode;
                dm4.Boost = boost;
                dm4.EngineSpeed = engSpd;
                dm4.EngLoad = engLoad;
                dm4.ECT = ect;
                dm4.VehSpd = vehSpd;

                // put in the rest of the data
                dm4.ExtraData = new byte[len - 12];
                int k = 0;
                // Copies the bytes from offset 13 up to the end of the record, at i + len.
                for (int p = i + 13; p < i + 13 + (len - 12); p++)
                {
                    dm4.ExtraData[k] = data[p];
                    k++;
                }

                // iterate
                i += len;

                // add to the list
                toRet.Add(dm4);
            }

            // finished parsing
            return toRet;
        }
    }
}
