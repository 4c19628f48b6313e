/*
 * Base for parameter read and write results. Subclasses set the id, status and error code through
 * the protected constructor, and only subclasses can change them afterwards.
 */
namespace Common.Models
{
    public abstract class ParameterOperationResult : IParameterOperationResult
    {
        public string Id { get; protected set; }
        public Status OperationStatus { get; protected set; }
        public int ErrorCode { get; protected set; }

        protected ParameterOperationResult(string id, Status status, int errorCode)
        {
            Id = id;
            OperationStatus = status;
            ErrorCode = errorCode;
        }
    }
}
