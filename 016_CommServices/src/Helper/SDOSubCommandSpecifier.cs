/*
 * Byte sub-codes 0x00 to 0x04 for the stages of an SDO exchange; the aliases below reuse these
 * values, so BLK_Sub_CommandCode_Post_CRC is EndBlock, 0x04.
 */
namespace CommServices.Helper
{
    public enum SDOSubCommandSpecifier : byte
    {
        InitRequest = 0x00,
        InitResponse = 0x01,
        StartBlock = 0x02,
        ConfirmBlock = 0x03,
        EndBlock = 0x04,

        // Names the other parts use.
        SDOInitiateDomain = InitRequest,
        BLK_Sub_CommandCode_SwitchToBlkTransfer_1 = InitResponse,
        BLK_Sub_CommandCode_SwitchToBlkTransfer_3 = ConfirmBlock,
        BLK_Sub_CommandCode_Post_CRC = EndBlock
    }
}
