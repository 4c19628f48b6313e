/*
 * Result of one parameter operation: its id, outcome status and integer error code.
 */
namespace Common.Models
{
    public interface IParameterOperationResult
    {
        string Id { get; }

        Status OperationStatus { get; }

        int ErrorCode { get; }
    }    
}
