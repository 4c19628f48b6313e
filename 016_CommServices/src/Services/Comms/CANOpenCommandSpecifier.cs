/*
 * Command codes for CANopen SDO traffic; an unset value is 0, which is Unknown, and each other
 * member has its own fixed code.
 */
namespace CommServices.Services.Comms
{
    public enum CANOpenCommandSpecifier
    {
        Unknown = 0,

        SDOSegmentDownload = 0x01,

        SDOExpeditedDownload = 0x13,

        SDOExpeditedUpload = 0x22,

        SDOSegmentUpload = 0x30,

        AbortSDOTransfer = 0x44,

        SDOBlockUpload = 0x56,

        SDOBlockDownload = 0x65
    }
}
