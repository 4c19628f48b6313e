/*
 * Error codes for monitoring reports, grouping, files and storage; casting a received int yields a
 * named member only when it matches one of these values exactly.
 */
namespace EvsaNia.Common
{
    public enum DMLErrorCodes
    {
        // Monitoring Report Error codes
        MonitoringFailed = 0x03012001,
        ReadFailed = 0x03012002,
        GroupingFailed = 0x03012101,
        GroupImportFailed = 0x03012102,
        GroupNameExists = 0x03012103,
        InvalidFile = 0x03012201,
        FileFromDifferentController = 0x03012202,
        NoSpace = 0x03000201,
        NoPermission = 0x03000202,
        IOException = 0x03000401,
        FileBlocked = 0x03012203,
    }
}
