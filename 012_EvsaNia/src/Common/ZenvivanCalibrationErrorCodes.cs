/*
 * Calibration error codes. DIGITALLY_SIGNED_FILE_NOT_PRESENT and DIGITAL_SIGNATURE_CHECK_FAILED
 * share 0x02011203, so a raw code converts to a single name and the two cannot be told apart at
 * run time.
 */
namespace EvsaNia.Common
{
    public enum ZenvivanCalibrationErrorCodes
    {
        //Calibration Error Codes
        CALFILE_PROHIBITED = 0x0201120B, //BAD_FLASH_CODE
        CALFILE_CORRUPT_OR_DAMAGED = 0x02011102, //BAD_CALCODE
        INCOMPATIBLE_CALIBRATION = 0x0201110E, //CFG_INVALID
        SOFTWARE_PN_COMPATIBILITY_FAILED = 0x0201110A, //SW_PN_COMPATIBILITY_FAILED
        CALIBRATIONS_NOT_FOUND = 0x02000101,
        DIGITALLY_SIGNED_FILE_NOT_PRESENT = 0x02011203,
        ERROR_IN_SNR = 0x0201120A,
        DIGITAL_SIGNATURE_CHECK_FAILED = 0x02011203,
        CALIBRATION_PACKAGE_EXTRACTION_ERROR = 0x02011108
    }
}
