using System.Linq;

namespace EllaVex.J1939
{
    public class DTC
    {
        #region constructor

        public DTC() { }

        #endregion

        #region properties

        public uint Source { get; set; }
        public uint SPN { get; set; }
        public uint FMI { get; set; }
        public uint OccCnt { get; set; }

        #endregion

        #region public methods

        public override string ToString()
        {
            return "(SPN:" + SPN.ToString() + " FMI:" + FMI.ToString() + " OCC:" + OccCnt.ToString() + ")";
        }

        /// <summary>
        /// Bytes are taken least significant first, so byte 0 of the layout is bits 7:0 of dtc.
        /// </summary>
        public static DTC Parse(uint dtc)
        {
            // parse the DTC
            // from SAE J1939-73 refernece manual:
            // SPN     - 19 bits (18:0) - The first 8 bits are in byte 0 of dtc, the next 8 bits are in byte 1, and the last 3 bits are the most sig. 3 bits of byte 3
            // FMI     - 5 bits (20:16) - the 5 least sig bits of byte 3 of the dtc
            // OccCnt  - 7 bits (26:20) - the remaining 7 bits the dtc (byte 4)
            byte[] dtcBytes = new byte[4];
            dtcBytes[0] = (byte)(dtc & 0xff);
            dtcBytes[1] = (byte)((dtc >> 8) & 0xff);
            dtcBytes[2] = (byte)((dtc >> 16) & 0xff);
            dtcBytes[3] = (byte)((dtc >> 24) & 0xff);

            DTC toRet = new DTC();
            // SPN is 19 bits: bytes 0 and 1 give the low 16, and the top 3 bits of byte 2 give
            // bits 18:16.
            toRet.SPN = dtcBytes[0];
            toRet.SPN |= (uint)dtcBytes[1] << 8;
            // Example: byte 2 = 0xE5 gives (0xE5 & 0xE0) >> 5 = 7, which becomes SPN bits 18:16
            // (0x70000), and FMI = 0x05.
            toRet.SPN |= (uint)(((dtcBytes[2] & 0xe0) >> 5) << 16);
            toRet.FMI = (uint)(dtcBytes[2] & 0x1f);
            // The top bit of byte 3 is dropped, so OccCnt is always in the range 0..127.
            toRet.OccCnt = (uint)(dtcBytes[3] & 0x7f);

            return toRet;
        }

        #endregion
    }
}
