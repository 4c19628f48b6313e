/*
 * Flash operation error codes, each with an explicit value. CORRUPT_FLASH_FILE has the same raw
 * value as CALFILE_CORRUPT_OR_DAMAGED in the calibration codes, so an int alone does not show
 * which enum it came from.
 */
namespace EvsaNia.Common
{
    public enum ZenvivanFlashErrorCodes
    {
        // Flash Error codes
        UNKNOWN = 0x02011201,
        CORRUPT_FLASH_FILE = 0x02011102,
        FAILED_READING_FLASH_FILE = 0x02011101,
        FAILED_OPENING_CONNECTION = 0x02011206,
        FAILED_CLOSING_CONNECTION = 0x02011208,
        SAVING_FAILED_WITH_ERROR = 0x02011207,
        RESTORE_FAILED_WITH_ERROR = 0x02011209,
        KEY_SWITCH_OFF = 0x02011205,
        DIGITAL_SIGNATURE_CHECK_FAILED = 0x02011202,
        FAILED_TO_SET_DIGITAL_SIGNATURE_KEY_INDEX = 0x02011204,
        ECU_LOCKED_WITH_CLIENT_SECURITY = 0x02013102,
        SWITCH_CONNECTION_FAILED = 0x0201120D,
        RESPONSE_TIMEOUT = 0x0201120E,
        CRC_CHECK_FAILURE = 0x02011213,
        GOTO_PROGRAMMING_SESSION_FAILED = 0x02011210,
        PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED = 0x0201120F,
        SECURITY_ACCESS_FAILED = 0x02011211,
        /// <summary>
        /// This member has the same value as PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED, so the two
        /// compare equal and one switch cannot list both as cases.
        /// </summary>
        FAILED_ESTABLISHING_SECURE_SESSION = 0x0201120F,
        CHECK_PROGAMMING_DEPENDENCIES_FAILED = 0x02011214,
    }
}
