/*
 * Named codes for connection, audit trail and data plate errors; every member has an explicit hex
 * value, so the numbers stay fixed whatever order the members are listed in.
 */
namespace EvsaNia.Common
{
    public enum CommonEventErrorCodes
    {
        AdapterConnectionLost = 0x01010102,
        //Audit Trail ECU Error Codes
        UnknownErrorContactUs = 0x0B01B001,
        UnknownErrorReadingAuditTrail = 0x0A016001,
        ParsingErrorAuditTrail = 0x0A016002,

        //Dataplate Error Codes
        UnknownErrorDataplate = 0x04015001,
        DataPlateNoInternetError = 0x04001102,
        DataplateCALUnknownError = 0x04011001,
        DataplateCALAuthError = 0x04011002,
        DataplateCALInvalidResponse = 0x04011003,
        DataplateCALCodeNotFound = 0x04011004,
        PACK_SERIAL_NUMBER_READ_FAILED = 0x04015101,
    }
}
