/*
 * Empty internal class; the encoding of this byte lives in CANOpenCommandByteHelper.
 */
namespace CommServices.Helper
{
    internal class EncodeDownloadSegmentRequestCommandByte
    {
    }
}
