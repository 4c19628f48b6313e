/*
 * Models one audit trail record: tool and user identity, two ECM time strings, a list of
 * AuditTrailCode entries and two raw time values. The constructor copies identity from an optional
 * ZenvivanConfiguration. Both raw values start at Constants.NotValidECMTimeValue, and the
 * constructor takes no argument for them.
 */
using System.Collections.Generic;

namespace BaseServices.Models
{
    public class AuditTrailItem
    {
        public string RecordNumber { get; set; }
        public string ToolName { get; set; }
        public string ToolID { get; set; }
        public string ToolFamily { get; set; }
        public string UserType { get; set; }
        public string UserID { get; set; }
        public string ECMTime { get; set; }
        public string ECMRealTime { get; set; }
        public List<AuditTrailCode> AuditTrailCodes { get; set; }
        public string ECMKeyOnTimeRawValue { get; set; }
        public string RealTimeClockRawValue { get; set; }

        public AuditTrailItem(ZenvivanConfiguration zenvivanConfiguration = null, string recordNumber = null,
            string eCMTime = null, string eCMRealTime = null,
            List<AuditTrailCode> auditTrailCodes = null
            )
        {
            AuditTrailCodes = new List<AuditTrailCode>();
            ECMKeyOnTimeRawValue = Constants.NotValidECMTimeValue;
            RealTimeClockRawValue = Constants.NotValidECMTimeValue;

            RecordNumber = recordNumber;
            // Without a configuration, ToolName, ToolID, UserType and UserID stay null; ToolFamily
            // is not set by this constructor in either case.
            if (zenvivanConfiguration != null)
            {
                ToolName = zenvivanConfiguration.ToolName;
                ToolID = zenvivanConfiguration.ToolID;
                UserType = zenvivanConfiguration.UserType;
                UserID = zenvivanConfiguration.UserID;
            }
            ECMTime = eCMTime;
            ECMRealTime = eCMRealTime;
            // A null codes argument yields an empty list, so AuditTrailCodes is not null right
            // after construction.
            AuditTrailCodes = auditTrailCodes ?? new List<AuditTrailCode>();
        }
    }
}
