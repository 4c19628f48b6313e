/*
 * Result of a comms call, carrying its connection ID and a CommsErrorCode alongside success.
 */
namespace CommServices.Services
{
    public interface ICommsResult
    {
        bool IsSuccess { get; }

        uint ConnectionID { get; }

        CommsErrorCode ErrorCode { get; }
    }
}
