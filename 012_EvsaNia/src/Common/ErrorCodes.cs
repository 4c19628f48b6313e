namespace EvsaNia.Common
{
    /// <summary>
    /// The security-settings codes that the OEM and Reset password screens report, from the MLS group.
    /// </summary>
    public enum ErrorCodes
    {
        SecuritySettingOEMPasswordResetFailedOnDomainSelect = (int)MLSErrorCodes.Error_Disabling_Password,
        SecuritySettingOEMPasswordUnlockUnknownError = (int)MLSErrorCodes.Error_Unlocking_Password,
    }
}
