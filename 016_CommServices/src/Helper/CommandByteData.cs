/*
 * Mutable holder for the fields packed into or read from one SDO command byte;
 * CANOpenCommandByteHelper fills only the fields each specifier uses.
 */
namespace CommServices.Helper
{
    public class CommandByteData
    {
        public SDOCommandSpecifier CommandSpecifier { get; set; }
        public SDOSubCommandSpecifier SubCommandSpecifier { get; set; }
        public byte SequenceNumber { get; set; }

        public int BytesCount { get; set; }
        public bool IsExpedited { get; set; }
        public bool ToggleBit { get; set; }
        public bool CRCSupported { get; set; }
        public bool IsSizeIndicated { get; set; }
        public bool IsLastSegment { get; set; }
    }
}
