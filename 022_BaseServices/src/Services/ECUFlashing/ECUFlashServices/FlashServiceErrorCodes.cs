/*
 * Enumerates flash service failure codes as integers, with NOERROR at zero. Members up to
 * FLASH_PREPARATION_INTERNAL_EXCEPTION are numbered implicitly from 0 to 41. The further codes
 * carry explicit numbers from 42 to 132, and the remaining names are aliases that share an
 * existing number. IResultData.Error and IECUFlashServiceResult.ErrorCode carry these values, so
 * comparing with == treats an alias and its target as equal.
 */
namespace BaseServices.Services.ECUFlashing.ECUFlashServices
{
    /// <summary>
    /// Because aliases share values, a switch can hold only one name per number, and listing both
    /// OK and NOERROR as case labels does not compile. Enum.Parse accepts any alias and yields the
    /// shared number.
    /// </summary>
    public enum FlashServiceErrorCodes
    {
        /// <summary>
        /// Zero is also default(FlashServiceErrorCodes), so an unassigned field or property of this
        /// type reads as NOERROR.
        /// </summary>
        NOERROR = 0,
        /// <summary>
        /// Implicit numbering continues from here: UNKNOWN is 1, CORRUPT_FLASH_FILE is 2 and
        /// FAILED_READING_FLASH_FILE is 3, rising by one per member.
        /// </summary>
        UNKNOWN,
        CORRUPT_FLASH_FILE,
        FAILED_READING_FLASH_FILE,
        FAILED_OPENING_CONNECTION,
        FAILED_CLOSING_CONNECTION,
        SAVING_FAILED_WITH_ERROR,
        RESTORE_FAILED_WITH_ERROR,
        FAILED_CREATING_STATE_MACHINE,
        KEY_SWITCH_OFF,
        FAILED_TO_RECONNECT_AFTER_KEY_CYCLE,
        FAILED_ESTABLISHING_SECURE_SESSION,
        FAILED_TO_GO_TO_BOOTLOADER,
        SECURITY_ACCESS_FAILED,
        DIGITAL_SIGNATURE_CHECK_FAILED,
        ERASE_MEMORY_FAILED,
        REQUEST_DOWNLOAD_FAILED,
        TRANSFER_DATA_FAILED,
        REQUEST_TRANSFER_EXIT_FAILED,
        FLASH_DATA_TRANSFER_FAILED,
        CHECK_PROGAMMING_DEPENDENCIES_FAILED,
        ECU_RESET_FAILED,
        ECU_FAILED_TO_GO_TO_APPLICATION_STATE_AFTER_RESET_RETRY_REFLASH,
        SET_SUPER_USER_FAILED,
        SAVE_CHANGES_OPERATION_FAILED,
        CONTROL_DTC_SETTINGS_FAILED,
        COMMUNICATION_CONTROL_FAILED,
        PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED,
        GOTO_DEFAULT_SESSION_FAILED,
        GOTO_DIAGNOSTIC_SESSION_FAILED,
        GOTO_PROGRAMMING_SESSION_FAILED,
        CHECK_DATA_INTEGRTIY_FAILED,
        ECU_LOCKED_WITH_CLIENT_SECURITY,
        FAILED_TO_REFRESH_CONNECTION_REFLASH_PROCESS,
        GOTO_EXTENDED_DIAGNOSTIC_SESSION_FAILED,
        COMPATIBILITY_CHECK_FAILED,
        IS_ECU_IN_APPLICATION_MODE_CHECK_FAILED,
        FAILED_TO_SET_DIGITAL_SIGNATURE_KEY_INDEX,
        SWITCH_CONNECTION_FAILED,
        RESPONSE_TIMEOUT,
        CRC_CHECK_FAILURE,
        /// <summary>
        /// This member is 41, the last implicit value, and the explicit block starts at 42.
        /// Inserting a member above this point shifts every later implicit number, which changes
        /// what stored or logged integers mean. It would also push this member to 42, the same
        /// number as BuildStatesFlashingPreparationErrorCode, and C# accepts such a duplicate
        /// without error.
        /// </summary>
        FLASH_PREPARATION_INTERNAL_EXCEPTION,
        // Codes of the family flash steps that none of the above stands for.
        BuildStatesFlashingPreparationErrorCode = 42, CONNECTION_FAILED = 44, CommunicationControlFailed = 45, CommunicationFailure = 46, ControlAccessNotEnabled = 47,
        /// <summary>
        /// The explicit numbers are not contiguous: 43, 67, 82, 96 and 116 have no name. Casting
        /// one of those integers gives a value that Enum.IsDefined rejects and that ToString prints
        /// as digits.
        /// </summary>
        ControlDTCFailed = 48, DEVICE_CONFIGURATION_ERROR = 49, DataIntegrityCheckFailure = 50, DeviceReconnectionFailure = 51, DigitalSignatureKeyChangeFail = 52, DigitalSignatureKeyCheckNotChecked = 53,
        ECUFailure = 54, ECUGoingToBootFailed = 55, ECUResetFailure = 56, ECU_CONNECTION_FAILED = 57, ECU_FLASH_CONNECTION_ERROR = 58, ECU_NOT_IN_PROGRAMMING_MODE = 59,
        ECU_RESET_NOT_SUCCESSFUL = 60, ENTER_EXTENDED_SESSION_ERROR = 61, ERROR_FROM_FLASH_SERVICE = 62, ERROR_PARSING_FLASH_FILE = 63, ERROR_WAITING_KEY_CYCLE_TIMEOUT = 64, ERR_ECU_VERIFY_FAILED = 65,
        FAILED_CHECK_ECU_INTEGRITY = 66, FAILED_STOP_TESTERPRESENT = 68, FAILED_TO_PARSE_FLASH_FILE = 69, FAILED_TO_READ_IGNITION_STATUS_ERROR = 70, FAILED_TO_SET_SESSION_ERROR = 71,
        FAILED_UNINSTALL_SOFTWARE = 72, FLASH_INSTALL_DATA_TRANSFER_CHECK_ERROR = 73, FLASH_INSTALL_INVALID_EXECUTION_STATE = 74, FLASH_INSTALL_MODULE_SETTINGS_ERROR = 75, FLASH_INSTALL_PRE_DOWNLOAD_ERROR = 76, FLASH_INSTALL_START_ERROR = 77,
        /// <summary>
        /// FS_REQUEST_SEED_FAILED is 83, and GET_SEED_ERROR further down aliases it, so both names
        /// compare equal.
        /// </summary>
        FLASH_IN_COMPLETE = 78, FLASH_OPERATION_FAILED = 79, FS_ENGINE_RUNNING = 80, FS_ERASE_FLASH_CHECKSUM_FAILED = 81, FS_REQUEST_SEED_FAILED = 83,
        FS_SECURITY_ACCESS_FAILED_INVALID_KEY = 84, FailedToSessionCtrl = 85, FlashConnectionInitFailed = 86, FlashDownload_InStateProcessingError = 87, FlashFailed = 88, FlashFileDoesNotMatchController = 89,
        FlashKeyCyleFailed = 90, FlashSequence_SaveChangesFailed = 91, FlashSequence_SetSuperuserFailed = 92, FlashSequence_SwitchSessionFailed = 93, FlashingNotSupported = 94, FlashingWorkflowFailed_E_RDR = 95,
        GeneralBuildStatesFlashingErrorCode = 97, GeneralDeviceError = 98, GetParameterBundleFailed = 99, INVALID_FLASH_FILE = 100, IO_Failed_Set_Controller_Out_of_Bootstate = 101,
        InitializationFailed = 102, InvalidCANID = 103, InvalidFlashFilePath = 104, LoadFileStateFlashingErrorCode = 105, MEMORY_ERASE_FAILED = 106, MLSValidationFailed = 107,
        MethodFlowError = 108, NO_COMMUNICATION = 109, NormalCommunicationNotEnabled = 110, NotInitialized = 111, Not_All_Dependencies_Installed = 112, Other_External_Error = 113,
        PROGRAMMING_FAILURE = 114, PrepareForFlashingFailed = 115, RequestIfRefused = 117, SecurityAccessDenied = 118, SecurityLogonFailed = 119,
        Service_3_Memory_Erase = 120, SetSessionFailed = 121, SkippedBlocksWritingList = 122, SkippedVinBlockWriting = 123, TimeParametersNotSet = 124, TransferDataError = 125,
        TransferSegmentsFailed = 126, UNABLE_TO_PREPARE_FOR_FLASHING = 127, UdsEnterProgrammingSessionNRC = 128, UdsResetToCPUBootloaderFailure = 129, UdsSecurityAccessProgrammingFailure = 130, UnexpectedEvent = 131,
        /// <summary>
        /// 132 is the highest code, so a new explicit code needs a number not already in use,
        /// because C# does not reject duplicates.
        /// </summary>
        kKeyCycleFailed = 132,
        // Other names the parts use for the values above.
        NONE = NOERROR, None = NOERROR, NoError = NOERROR, NO_ERROR = NOERROR, ERROR_NONE = NOERROR,
        /// <summary>
        /// Every name on this line maps to 0, so each one tests equal to NOERROR. When several
        /// names share a number, Enum.ToString returns one of them with no guaranteed choice, so
        /// log or compare the number rather than the text.
        /// </summary>
        No_Error = NOERROR, NoFailure = NOERROR, OK = NOERROR, SUCCESS = NOERROR, Success = NOERROR,
        SuccessCode = NOERROR, Successful = NOERROR, SuccessfullyCompletedFlashing = NOERROR, FlashSuccess = NOERROR, kNoError = NOERROR,
        /// <summary>
        /// From GeneralError on, the names here and on the next line map to UNKNOWN (1).
        /// </summary>
        NO_FLASH_ERROR = NOERROR, NoneFlashingServiceErrorCode = NOERROR, FS_OK = NOERROR, GeneralError = UNKNOWN, ErrorUnkown = UNKNOWN,
        GENERIC_FAILURE = UNKNOWN, UnknownError = UNKNOWN, UNEXPECTED_ERROR = UNKNOWN, ERROR_INVALID_STATUS = UNKNOWN, FS_UNKNOWN_ERROR = UNKNOWN,
        /// <summary>
        /// Aliases can point to any member: ERASING_FAILURE resolves to 15, ERR_READ_BLOCK_FAILED
        /// to 2 and ECUResetNotSucceeded to 21.
        /// </summary>
        ERASING_FAILURE = ERASE_MEMORY_FAILED, ERR_READ_BLOCK_FAILED = CORRUPT_FLASH_FILE, ECUResetNotSucceeded = ECU_RESET_FAILED, ERROR_ENABLING_SECURITY_ACCESS = SECURITY_ACCESS_FAILED, ERROR_ENABLING_BOOTLOADER_SECURITY_ACCESS = SECURITY_ACCESS_FAILED,
        SECURITY_ACCESS_FAIL = SECURITY_ACCESS_FAILED, ERROR_GOTO_BOOT_STATE = FAILED_TO_GO_TO_BOOTLOADER, EraseMemoryFailed = ERASE_MEMORY_FAILED, ErrorKeyOffTimeout = KEY_SWITCH_OFF, FLASH_PARAMS_RESTORE_FAIL = RESTORE_FAILED_WITH_ERROR,
        /// <summary>
        /// FlashingInitFailed here and NotConnected below both resolve to
        /// FAILED_OPENING_CONNECTION, which is 4.
        /// </summary>
        SavingParametersFailure = SAVING_FAILED_WITH_ERROR, FlashingInitFailed = FAILED_OPENING_CONNECTION, InvalidFlashPackage = CORRUPT_FLASH_FILE, InvalidOperation = FAILED_TO_REFRESH_CONNECTION_REFLASH_PROCESS, PreProgrammingConditionsNotMet = PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED,
        ProgrammingDependenciesNotMet = CHECK_PROGAMMING_DEPENDENCIES_FAILED, StateMachinesSetupFailed = FAILED_CREATING_STATE_MACHINE, ConfigVariableInvalid = FLASH_PREPARATION_INTERNAL_EXCEPTION, SecurityAccessFailed = SECURITY_ACCESS_FAILED, FAILED_TO_ENABLE_SECURITY_ERROR = SECURITY_ACCESS_FAILED,
        EnterBootLoaderFailed = FAILED_TO_GO_TO_BOOTLOADER, SwitchToFlashModeFailed = FAILED_TO_GO_TO_BOOTLOADER, kEraseMemoryFailed = ERASE_MEMORY_FAILED, TransferRequestFailed = REQUEST_DOWNLOAD_FAILED, TransferDataFailed = TRANSFER_DATA_FAILED,
        FLASH_INSTALL_DATA_TRANSFER_ERROR = TRANSFER_DATA_FAILED, TransferExitFailed = REQUEST_TRANSFER_EXIT_FAILED, ResetEcuFailed = ECU_RESET_FAILED, DependencyCheckFailed = CHECK_PROGAMMING_DEPENDENCIES_FAILED, FlashingPreparationFailed = FAILED_CREATING_STATE_MACHINE,
        /// <summary>
        /// InvalidElfFile here is 2 (CORRUPT_FLASH_FILE), while
        /// TransferSegmentsSteps.InvalidElfFile is 10, so casting between the two enums by number
        /// does not keep the name.
        /// </summary>
        FlashFileErrors = FAILED_READING_FLASH_FILE, InvalidElfFile = CORRUPT_FLASH_FILE, kCloseConnectionFailed = FAILED_CLOSING_CONNECTION, RxModuleConnectionFailed = FAILED_OPENING_CONNECTION, NotConnected = FAILED_OPENING_CONNECTION,
        FS_CONNECTION_FAILED = FAILED_OPENING_CONNECTION, FS_DIGITAL_SIGNATURE_ERROR = DIGITAL_SIGNATURE_CHECK_FAILED, FS_FILE_CORRUPTED = CORRUPT_FLASH_FILE, FS_KEY_SWITCH_OFF = KEY_SWITCH_OFF, FS_PROGRAMMING_PRE_CONDITION_CHECK_FAILED = PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED,
        FS_PROGRAMMING_SESSION_ENTRY_FAILED = GOTO_PROGRAMMING_SESSION_FAILED, FS_PROGRAMMING_SW_DEPENDENCY_CHECK_FAILED = CHECK_PROGAMMING_DEPENDENCIES_FAILED, FS_RESPONSE_TIMEOUT = RESPONSE_TIMEOUT, FS_RESTORE_FAILED = RESTORE_FAILED_WITH_ERROR, FS_SAVE_CHANGES_FAILED = SAVE_CHANGES_OPERATION_FAILED,
        FS_SAVE_FAILED = SAVING_FAILED_WITH_ERROR, FS_SECURITY_ACCESS_FAILED = SECURITY_ACCESS_FAILED, FS_STOP_COMS_FAILED = FAILED_CLOSING_CONNECTION, FS_SWITCH_CONNECTION_FAILED = SWITCH_CONNECTION_FAILED, BuildStatesFailed = FAILED_CREATING_STATE_MACHINE,
        CheckProgrammingDenpendenciesFailed = CHECK_PROGAMMING_DEPENDENCIES_FAILED, ECUFlashFailedToReset = ECU_RESET_FAILED,
        // Names the family flash steps give to the outcomes the reflash screen reads under another name.
        FS_READ_FAILED = FAILED_READING_FLASH_FILE, FAILED_CLOSE_CONNECTION = FAILED_CLOSING_CONNECTION, GET_SEED_ERROR = FS_REQUEST_SEED_FAILED,
        /// <summary>
        /// These names resolve to existing numbers: CHECK_PROGRAMMING_PRECONDITION_ERROR is 27 and
        /// ProgrammingDependenciesCheckFailure is 20.
        /// </summary>
        CHECK_PROGRAMMING_PRECONDITION_ERROR = PROGRAMMING_PRE_CONDITIONS_CHECK_FAILED, ProgrammingDependenciesCheckFailure = CHECK_PROGAMMING_DEPENDENCIES_FAILED,
    }
}
