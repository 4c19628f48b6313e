namespace CommServices.Services
{
    /// <summary>
    /// None is zero, and the other codes are spread over 0x1010001 to 0x101000F in no sorted order;
    /// 0x1010002 is not used by any member. The codes from 0x1010010 on are those the other parts give.
    /// </summary>
    public enum CommsErrorCode
    {
        None,

        OpenConnectionFailed = 0x1010004,

        SimulationNotSupported = 0x1010003,

        FailedToLoadCANChannel = 0x1010008,

        ConnectionRequestAborted = 0x1010006,

        InvalidController = 0x1010009,

        UnknownError = 0x1010001,

        FailedGettingVehicleSystem = 0x101000A,

        SystemMismatchError = 0x1010005,

        FailedToLoadVehicleSystem = 0x101000B,

        FailedToIdentifyTheSystem = 0x101000E,

        SystemInBootState = 0x1010007,

        SystemInBadState = 0x101000F,

        VCINotSelectedForConnection = 0x101000C,

        InvalidConnectionConfigs = 0x101000D,

        Success = None,

        GeneralFailure = UnknownError,

        OperationFailure = 0x1010010,

        // Names the other parts use for the values above.
        SUCCESS = None, AllOk = None, NoError = None, NoErrors = None, OK = None, ErrorCode_Success = None, ERRCD_NO_ERROR = None, Undefined = None,
        IsInBootState = SystemInBootState, SystemInBootloader = SystemInBootState, IsInBadState = SystemInBadState, IsInRunState = SystemInApplication,
        SystemMismatchFound = SystemMismatchError, E_GENERAL_ERROR_1 = UnknownError,
        // The connection's failed identification (ConnectionService), as the scan and the connection dialog read it.
        SystemIdentificationFailed = ConnectionSystemIdentificationFailed, UNABLE_TO_IDENTIFY_SYSTEM = ConnectionSystemIdentificationFailed,

        // Codes that only the other parts give.
        AbortedByUser = 0x1010011, BusNotOperational, CANTransactionTimedOut, CannotCreateSystemService, ComTCPConnectionOpenFail,
        CommunicationAdapterIsBusy, CommunicationConnectionOverwritten, ConnectionCancelledByUser, ConnectionFailedCauseOfInvalidComMode,
        ConnectionSystemIdentificationFailed, ControllerOperationCancelled, CouldNotVerifyConnection, ERRCDGP_CONNECTION_01,
        ERRCDGP_DEVICE_IS_IN_APPLICATION_MODE, ERRCDGP_DEVICE_NOT_SUPPORTED, ERRCDGP_OPERATION_CANCELLED, ERRCD_GP_EXCEPTION,
        ErrorCode_OpenSystemNegGeneralFailure, FAILURE_DIAGNOSTICSESSION, FAILURE_IDENTIFY_MULTIPLE_SYSTEM, FAILURE_NO_RESPONSE,
        FAILURE_NO_RESPONSE_EXT, FailedToOpenChannelDrewTech, FailedToOpenChannelDrewTechLiNK2, FailedToOpenChannelPassThru,
        FailedToOpenSessionDrewTech, FailedToOpenSessionDrewTechLiNK2, FailedToOpenSessionPassThru, MODULE_DISCOVERY_FAILED,
        MetadataForControllerNotFound, OperationFailed, SystemIdentificationMissmatchOverride, SystemInApplication,
        UnableToReadGateway, VCIChannelScanFailed,
        COMMSRESULTOK = None, CONNECTFAILED = OpenConnectionFailed
    }
}
