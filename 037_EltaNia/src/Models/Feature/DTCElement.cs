using Applications.Core.DataModel;
using BaseServices.Models;
using System.Collections.Generic;

namespace EltaNia.Models.Feature
{
    /// <summary>
    /// Represents a DTC element thats displayable in the DTC UI
    /// This is needed because internally entire lot of DTC data getting parsed as expected and we wont get output in agreed way for UI visualization so intentionlly we have created this class to handle UI display
    /// </summary>
    public class DTCElement : Applications.Core.ObservableObject
    {
        string id;
        string status;
        string description;
        string spn;
        string fmi;
        string first;
        string last;
        string color;
        string count;
        Message mesg;
        List<DTCFreezeFrameRecord> dataRecords;

        /// <summary>
        /// In TSR based UI this would normally be the activations (could be multiple comma separated values)
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        /// <summary>
        /// In TSR based UI this would normally be "HistoryStatus" for historic DTCs and "CurrentStatus" for current DTCs
        /// </summary>
        public string Status
        {
            get { return status; }
            set { status = value; }
        }
        /// <summary>
        /// Normal DTC description based on the calbration
        /// </summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        /// <summary>
        /// SPN of the DTC
        /// </summary>
        public string SPN
        {
            get { return spn; }
            set { spn = value; }
        }
        /// <summary>
        /// FMI of the DTC
        /// </summary>
        public string FMI
        {
            get { return fmi; }
            set { fmi = value; }
        }
        /// <summary>
        /// First active time
        /// </summary>
        public string First_Occurrence
        {
            get { return first; }
            set { first = value; }
        }
        /// <summary>
        /// Last active time
        /// </summary>
        public string Last_Occurrence
        {
            get { return last; }
            set { last = value; }
        }
        /// <summary>
        /// Lamp status of the DTC : Red/Amber-Permanant or Flashing/Blank
        /// </summary>
        public string LampColor
        {
            get { return color; }
            set { color = value; }
        }
        /// <summary>
        /// Activation count
        /// </summary>
        public string Count
        {
            get { return count; }
            set { count = value; }
        }
        /// <summary>
        /// Freeze frame status, success or failed
        /// </summary>
        public Message FFReadMessageStatus
        {
            get { return mesg; }
            set { mesg = value; }
        }
        /// <summary>
        /// List of frame data
        /// </summary>
        public List<DTCFreezeFrameRecord> DataRecords
        {
            get { return dataRecords; }
            // Only this setter goes through SetPropertyValue; the other properties assign their
            // fields directly.
            set { SetPropertyValue(ref dataRecords, value); }
        }

        public override bool Equals(object obj)
        {
            DTCElement e = obj as DTCElement;
            if (e == null)
            {
                return false;
            }
            // && binds tighter than ||, so elements are equal either when they share a non-empty
            // Id or when both SPN and FMI match. For example, two elements with SPN 100 and FMI 1
            // are equal even if their Ids differ.
            return (!string.IsNullOrEmpty(Id) && Id.Equals(e.Id)) || e.SPN == SPN && e.FMI == FMI;
        }

        public override int GetHashCode()
        {
            // Elements are equal on a shared Id or on matching SPN and FMI, so no single field can
            // be hashed consistently with Equals; every element therefore shares one hash code.
            return 0;

        }
    }
}
