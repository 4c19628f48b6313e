/*
 * Transport protocol modes numbered 0 to 2: BAM, CM_RTS, CM_RTS_RETRY.
 */
namespace EllaVex.J1939
{
    public enum TP_MODE : int
    {
        BAM = 0,
        CM_RTS,
        CM_RTS_RETRY
    };
}
