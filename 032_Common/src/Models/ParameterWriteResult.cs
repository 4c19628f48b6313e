/*
 * A write result carries only the inherited id, status and error code.
 */
namespace Common.Models
{
    public class ParameterWriteResult : ParameterOperationResult
    {
        public ParameterWriteResult(string id, Status readWriteStatus, int errorCode)
            :base(id, readWriteStatus, errorCode)
        { }
    }
}
