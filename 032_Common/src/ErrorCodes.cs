/*
 * Application error codes: implicit values from zero, then aliases, then explicit continuations
 * and members taken from DiagnosticErrorCodes. Aliases share a value, so any of their names
 * compare equal.
 */
namespace Common
{
    /// <summary>
    /// Defines the error codes
    /// </summary>
    public enum ErrorCodes
    {
        NoError,

        NoActiveComms,

        ConfigDataMissing,

        FailedRead,

        FailedWrite,

        ReadBlocked,

        WriteBlocked,

        UnableToReadFile,

        UnableToWriteFile,

        SaveChangesFailed,

        VehicleSpeedDetected,

        SafetyCheckFailed,

        ConnectionFailed,

        ImageImportFailed,

        ImageExportFailed,

        TemplateImportFailed,

        TemplateExportFailed,

        TemplateCreationFailed,
        NoActiveConnectionFound,
        TemplateTransferFailed,
        TemplateIsNotWriteable,
        InsufficiantDataInTemplateToWrite,
        ConnectionAlreadyActive,
        SCMLockedWriteNotAllowed,
        SCMMLSLocked,

        /// <summary>
        /// ExecuteRoutineFailed is 25; the unaliased names on the next line follow as 26 through
        /// 35.
        /// </summary>
        ExecuteRoutineFailed,
        // Further names TemplateServices and DTCService use.
        fail, GENERIC_ERROR, FEATURE_NOT_PRESENT, notEnoughSpace, SERVICE_FAIL, NOT_VALID_STATE, INFO_PASSWORD_REQUIRED_TO_WRITE, CalibratonIncompatible, CalibrationNotFound, EcuCommunicationError,
        SUCCESS = NoError, success = NoError, INFO_0_OPERATIONSUCCEEDED = NoError, notAllowedtoWrite = WriteBlocked,
        templateImportFailed = TemplateImportFailed, templateExportFailed = TemplateExportFailed,
        ImportImageFilesFailed = ImageImportFailed, ExportImageFilesFailed = ImageExportFailed, None = NoError,
        /// <summary>
        /// Set explicitly from EcuCommunicationError (35) because an implicit member here would
        /// follow the alias None (0) and collide with NoActiveComms (1); these take 36 to 38.
        /// </summary>
        DueToCameraError = EcuCommunicationError + 1, FailedToReadParameter, TemplateTransfernNotExecuted,
        /// <summary>
        /// FailedAsVehicleSpeedDetected equals NOT_VALID_STATE (31), not VehicleSpeedDetected (10),
        /// and TemplateTransfernNotWritable equals SERVICE_FAIL (30).
        /// </summary>
        Success = NoError, FailedAsVehicleSpeedDetected = NOT_VALID_STATE, TemplateTransfernNotWritable = SERVICE_FAIL,
        // The BMS pack-data errors, reported as DiagnosticErrorCodes (BP74EApplyPackDataDialogViewModel casts them).
        BP74EApplyPackDataError = (int)Exceptions.DiagnosticErrorCodes.UNKNOWN_ERROR_WHILE_APPLYING_PACK_DATA, BP74EInvalidPackDataFile = (int)Exceptions.DiagnosticErrorCodes.INVALID_PACK_DATA_FILE,
        /// <summary>
        /// These hold DiagnosticErrorCodes values, so a cast between the two enums keeps the same
        /// member for them.
        /// </summary>
        BP74ENoDiskPermission = (int)Exceptions.DiagnosticErrorCodes.DISK_ACCESS_DENIED, CP558CFeatureStateChangeFailure = (int)Exceptions.DiagnosticErrorCodes.PARAMETER_WRITE_FAILED
    }
}
