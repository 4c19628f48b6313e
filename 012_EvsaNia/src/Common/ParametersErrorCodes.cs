/*
 * Parameter read and write error codes. Explicit values let
 * NULL_OR_EMPTY_PARAMETERS_RECEIVED_FROM_CONTROLLER keep 0x0C017102 even though it is listed after
 * the write codes. VEHICLE_SPEED_IS_GREATER_THAN_ZERO has a different value here than in
 * WorkorderErrorCodes.
 */
namespace EvsaNia.Common
{
    public enum ParametersErrorCodes
    {
        //Parameter Error codes
        UNKNOWN_ERROR_IN_READING_PARAMETERS = 0x0C017001,
        FAILURE_IN_READING_METADATA = 0x0C017002,
        UNKNOWN_ERROR_IN_LOADING_READ_PARAMETERS = 0x0C017101,
        UNKNOWN_ERROR_IN_PARAMETER_WRITE = 0x0C017201,
        PARAMETER_WRITE_PARTIALLY_FAILED = 0x0C017202,
        UNKNOWN_ERROR_IN_KEY_CYCLE_OPERATION = 0x0C017203,
        WRITE_OPERATION_NOT_SUPPORTED = 0x0C017204,
        NULL_OR_EMPTY_PARAMETERS_RECEIVED_FROM_CONTROLLER = 0x0C017102,
        VEHICLE_SPEED_IS_GREATER_THAN_ZERO = 0x0C017206
    }
}
