namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Codes from the flash service, where 0 means no error.
    /// </summary>
    public enum FlashServiceErrorCodes
    {
        /// <summary>
        /// No error.
        /// </summary>
        NOERROR = 0,
        /// <summary>
        /// Error of unknown kind.
        /// </summary>
        UNKNOWN,
        /// <summary>
        /// The flash file is corrupt.
        /// </summary>
        CORRUPT_FLASH_FILE,
        /// <summary>
        /// Reading the flash file failed.
        /// </summary>
        FAILED_READING_FLASH_FILE,
        /// <summary>
        /// Opening the connection failed.
        /// </summary>
        FAILED_OPENING_CONNECTION,
        /// <summary>
        /// Closing the connection failed.
        /// </summary>
        FAILED_CLOSING_CONNECTION,
        /// <summary>
        /// Saving failed with an error.
        /// </summary>
        SAVING_FAILED_WITH_ERROR,
        /// <summary>
        /// Restoring failed with an error.
        /// </summary>
        RESTORE_FAILED_WITH_ERROR,
        /// <summary>
        /// Creating the state machine failed.
        /// </summary>
        FAILED_CREATING_STATE_MACHINE,
        /// <summary>
        /// The key switch is off.
        /// </summary>
        KEY_SWITCH_OFF,
        /// <summary>
        /// Reconnecting after the key cycle failed.
        /// </summary>
        FAILED_TO_RECONNECT_AFTER_KEY_CYCLE,
        /// <summary>
        /// Establishing a secure session failed.
        /// </summary>
        FAILED_ESTABLISHING_SECURE_SESSION,
        /// <summary>
        /// Going to the bootloader failed.
        /// </summary>
        FAILED_TO_GO_TO_BOOTLOADER,
        /// <summary>
        /// Security access failed.
        /// </summary>
        SECURITY_ACCESS_FAILED,
        /// <summary>
        /// The digital signature check failed.
        /// </summary>
        DIGITAL_SIGNATURE_CHECK_FAILED,
        /// <summary>
        /// Erasing memory failed.
        /// </summary>
        ERASE_MEMORY_FAILED,
        /// <summary>
        /// Requesting the download failed.
        /// </summary>
        REQUEST_DOWNLOAD_FAILED,
        /// <summary>
        /// Transferring data failed.
        /// </summary>
        TRANSFER_DATA_FAILED,
        /// <summary>
        /// Ending the transfer failed.
        /// </summary>
        REQUEST_TRANSFER_EXIT_FAILED,
        /// <summary>
        /// The flash data transfer failed.
        /// </summary>
        FLASH_DATA_TRANSFER_FAILED,
        /// <summary>
        /// The programming dependency check failed.
        /// </summary>
        CHECK_PROGAMMING_DEPENDENCIES_FAILED,
        /// <summary>
        /// Resetting the ECU failed.
        /// </summary>
        ECU_RESET_FAILED,
        /// <summary>
        /// The ECU did not return to application state after reset and retry.
        /// </summary>
        ECU_FAILED_TO_GO_TO_APPLICATION_STATE_AFTER_RESET_RETRY_REFLASH,
        /// <summary>
        /// Setting the super user failed.
        /// </summary>
        SET_SUPER_USER_FAILED,
        /// <summary>
        /// Saving changes failed.
        /// </summary>
        SAVE_CHANGES_OPERATION_FAILED,
        /// <summary>
        /// Controlling DTC settings failed.
        /// </summary>
        CONTROL_DTC_SETTINGS_FAILED,
        /// <summary>
        /// Communication control failed.
        /// </summary>
        COMMUNICATION_CONTROL_FAILED,
        /// <summary>
        /// The programming precondition check failed.
        /// </summary>
        PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED,
        /// <summary>
        /// Going to the default session failed.
        /// </summary>
        GOTO_DEFAULT_SESSION_FAILED,
        /// <summary>
        /// Going to the diagnostic session failed.
        /// </summary>
        GOTO_DIAGNOSTIC_SESSION_FAILED,
        /// <summary>
        /// Going to the programming session failed.
        /// </summary>
        GOTO_PROGRAMMING_SESSION_FAILED,
        /// <summary>
        /// Spelling is as defined; callers refer to these names.
        /// </summary>
        CHECK_DATA_INTEGRTIY_FAILED,
        /// <summary>
        /// The ECU is locked by client security.
        /// </summary>
        ECU_LOCKED_WITH_CLIENT_SECURITY,
        /// <summary>
        /// Refreshing the connection during reflash failed.
        /// </summary>
        FAILED_TO_REFRESH_CONNECTION_REFLASH_PROCESS,
        /// <summary>
        /// Going to the extended diagnostic session failed.
        /// </summary>
        GOTO_EXTENDED_DIAGNOSTIC_SESSION_FAILED,
        /// <summary>
        /// The compatibility check failed.
        /// </summary>
        COMPATIBILITY_CHECK_FAILED,
        /// <summary>
        /// The check for application mode failed.
        /// </summary>
        IS_ECU_IN_APPLICATION_MODE_CHECK_FAILED,
        /// <summary>
        /// Setting the digital signature key index failed.
        /// </summary>
        FAILED_TO_SET_DIGITAL_SIGNATURE_KEY_INDEX,
        /// <summary>
        /// Switching the connection failed.
        /// </summary>
        SWITCH_CONNECTION_FAILED,
        /// <summary>
        /// No response arrived in time.
        /// </summary>
        RESPONSE_TIMEOUT,
        /// <summary>
        /// The CRC check failed.
        /// </summary>
        CRC_CHECK_FAILURE
    }
}
