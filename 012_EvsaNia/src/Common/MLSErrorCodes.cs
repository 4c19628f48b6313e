/*
 * Security password error codes covering popup loading and the applying, disabling, locking and
 * unlocking of passwords, each with a fixed explicit value.
 */
namespace EvsaNia.Common
{
    public enum MLSErrorCodes
    {
        // MultiLayerSecurity Error codes
        Error_Loading_MLS_Popup = 0x0D013201,
        Error_Applying_Password = 0x0D013301,
        Error_Saving_One_Or_More_Passwords = 0x0D013302,
        Invalid_Password_Pattern = 0x0D013303,
        Password_Mismatch = 0x0D013304,

        Error_Disabling_Password = 0x0D013401,
        Error_Locking_Password = 0x0D013501,
        Error_Unlocking_Password = 0x0D013502,
        Incorrect_Password_to_Unlock = 0x0D013503,
    }
}
