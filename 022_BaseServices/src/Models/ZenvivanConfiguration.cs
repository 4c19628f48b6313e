/*
 * Holds the tool name, tool ID, user type and user ID that AuditTrailItem copies.
 */
namespace BaseServices.Models
{
    public class ZenvivanConfiguration
    {
        public string ToolName { get; set; }
        public string ToolID { get; set; }
        public string UserType { get; set; }
        public string UserID { get; set; }
    }
}
