/*
 * Pairs a string code with a Message description; both default to null when omitted.
 */
namespace BaseServices.Models
{
    public class AuditTrailCode
    {
        public string Code { get; set; }
        public Applications.Core.DataModel.Message Description { get; set; }

        public AuditTrailCode(string code = null, Applications.Core.DataModel.Message description = null)
        {
            Code = code;
            Description = description;
        }
    }
}
