/*
 * Two diagnostic log error codes: disk full, and any other exception.
 */
namespace EvsaNia.Common
{
    public enum ToolDiagnosticLogErrorCodes
    {
        DISK_FULL = 0x0B000201,
        GENERIC_EXCEPTION = 0x0B000202
    }
}
