/*
 * Integer codes for diagnostic failures: small implicit values for general faults, then explicit
 * hexadecimal codes in groups, and many alias names that share those values. Aliased names compare
 * equal, and ToString or logging of such a value may show any of its names. ErrorCodes takes
 * several of these values, so changing one here changes the matching ErrorCodes member too.
 */
namespace Common.Exceptions
{
    public enum DiagnosticErrorCodes
    {
        /// <summary>
        /// Unknown is zero, the default of an unset field; NoError and success also equal zero, so
        /// "no error" and "unknown" cannot be told apart.
        /// </summary>
        Unknown = 0,
        InvalidArgument,
        InvalidMnemonic,
        APINotImplemented,
        CommTypeNotSupported,
        ScanOptionNotSupported,
        FeatureNotSupported,
        MetadataNotPopulated,
        FailedToLoadMetadata,
        IdAlreadyPresentInFactory,
        FailedToReadParameterProperties,
        FailedToReadSystemProperties,
        FailedToSelectAdapter,
        FailedToConnect,
        FailedToDisconnect,
        FailedToLoadVCIDriverChannel,
        FailedToDecryptFile,
        ServiceNotSupported,


        /// <summary>
        /// From here values are explicit; ServiceNotSupported is 17, so these codes stay clear of
        /// the implicit run.
        /// </summary>
        FailedToReadFnPData = 0x0C017001,
        FailedToLoadFnPMetadata = 0x0C017002,

        #region MLS
        /// <summary>
        /// Underscores and a dropped leading zero do not change a hexadecimal value: 0x0901_3102
        /// equals 0x09013102, and 0x9018003 equals 0x09018003.
        /// </summary>
        MLS_LOCKED = 0x0901_3102,
        #endregion MLS

        #region Workorder Error codes
        UNKNOWN_ERROR_IN_CHANGING_WORKORDER_STATUS = 0x09014001,
        UNKNOWN_ERROR_IN_CREATING_WORKORDER = 0x09014101,
        WORKORDER_REQUIRED_DETAILS_MISSING_ERROR = 0x09014102,
        UNKNOWN_ERROR_IN_DELETING_WORKORDER = 0x09014201,

        UNKNOWN_ERROR_IN_CREATING_IMAGE = 0x09018001,
        ADDING_IMAGE_ON_INACTIVE_WORKORDER_ERROR = 0x09018002,
        IMAGE_REQUIRED_DETAILS_MISSING_ERROR = 0x9018003,
        TEMPLATE_REQUIRED_DETAILS_MISSING_ERROR = 0x9018403,
        IMAGE_NAME_ALREADY_EXIST= 0x9018004,
        IMAGEDATA_INITIALIZATION_FAILED = 0x09018005,

        ACTIVE_WORKORDER_IMAGE_ERROR = 0x09018102,
        IMAGE_IMPORT_FAILED_ERROR = 0x09018201,
        CORRUPT_IMAGE_IMPORT_ERROR = 0x09018202,
        INCOMPATIBLE_IMAGE_IMPORT_ERROR = 0x09018203,

        EXPORT_IMAGE_FAILED = 0x09018301,
        EXPORT_IMAGE_ALREADY_EXIST = 0x09018302,

        FAILED_TO_CONNECT_TO_IMAGE = 0x0901000F,

        FAILED_TO_CREATE_TEMPLATE = 0x09018401,
        TEMPLATE_ALREADY_EXIST = 0x09018402,
        CORRUPT_TEMPLATE_IMPORT_ERROR = 0x9019102,
        INCOMPATIBLE_TEMPLATE_IMPORT_ERROR = 0x9019104,
        OVERRIDE_TEMPLATE = 0x9019103,
        OVERRIDE_IMAGE = 0x09018204,

        EXPORT_TEMPLATE_UNKNOWN_ERROR = 0x9019201,
        EXPORT_TEMPLATE_ALREADY_EXIST = 0x9019202,

        SEND_TO_SCM_UNKNOWN_ERROR = 0x9019301,
        SEND_TO_SCM_PARAMETER_WRITE_FAILED = 0x9019302,

        NOT_ENOUGH_DISK_SPACE = 0x9000201,
        ACCESS_TO_DISK_IS_DENIED = 0x9000202,

        TEMPLATE_IMPORT_FAILED = 0x9019101,

        /// <summary>
        /// ErrorCodes casts these pack-data values and the disk codes below for its own members.
        /// </summary>
        UNKNOWN_ERROR_WHILE_APPLYING_PACK_DATA = 0x0E_01B001,
        PARAMETER_WRITE_FAILED = 0x0E_01B002,
        INVALID_PACK_DATA_FILE = 0x0E_01B003,

        UNKNOWN_ERROR_WHILE_EXTRACTING_PACK_DATA = 0x0E_01B101,
        PARAMETER_READ_FAILED = 0x0E_01B102,

        INSUFFICIENT_DISK_SPACE = 0x0E_000201,
        DISK_ACCESS_DENIED = 0x0E_000202,

        #endregion Workorder

        /// <summary>
        /// Name used where loading a metadata file fails.
        /// </summary>
        FILE_NOT_FOUND = FailedToLoadMetadata,
        /// <summary>
        /// WriteNotAllowed takes the value after RoutineNotExists, 0x0E_000302; the other names on
        /// these lines alias existing codes.
        /// </summary>
        RoutineNotExists = 0x0E_000301, WriteNotAllowed, FEATURE_UNAVAILABLE = FeatureNotSupported, NullOrEmptyParameter = InvalidArgument,
        INVALID_PARAMETER_PASSED_TO_FN = InvalidArgument, INVALID_PARAMS = InvalidArgument, BadArgument = InvalidArgument, PARAMETER_IS_NULL = InvalidArgument, NotImplemented = APINotImplemented,
        NoError = Unknown, success = Unknown, WritePackMigrationError = PARAMETER_READ_FAILED, PmuExpDirectoryError = DISK_ACCESS_DENIED, PmuExpDirectoryDisk = INSUFFICIENT_DISK_SPACE, ParameterioException = UNKNOWN_ERROR_WHILE_EXTRACTING_PACK_DATA,
        failure_to_show_dialog_window__orphanedprocess_exception = PARAMETER_WRITE_FAILED, failure_to_parse_with_extractor__stream_exception = INVALID_PACK_DATA_FILE, failure_to_parse_with_extractor__malformedpackageexception = INVALID_PACK_DATA_FILE, failure_to_authenticate_cyclic_redundancy_check = DISK_ACCESS_DENIED,
        /// <summary>
        /// GENERAL_ERROR and WriteError follow as 0x0E_000304 and 0x0E_000305, so a new implicit
        /// member here takes the value after them.
        /// </summary>
        CommunicationAdapterIsBusy = 0x0E_000303,
        GENERAL_ERROR, WriteError,
        ErrorWritingSRecord = UNKNOWN_ERROR_WHILE_EXTRACTING_PACK_DATA, NoDiskPermission = DISK_ACCESS_DENIED, NoDiskSpace = INSUFFICIENT_DISK_SPACE, ErrorReadingParams = PARAMETER_READ_FAILED,
    }
}
