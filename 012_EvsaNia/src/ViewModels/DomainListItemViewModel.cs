using Applications.Core;
using Common;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Adapter for SecurityDomain objects contained in a domain selection list
    /// </summary>
    public class DomainListItemViewModel : CollectionItemViewModel
    {
        /// <summary>
        /// Contained domain
        /// </summary>
        public SecurityDomain Domain { get; }

        /// <summary>
        /// Backing field for LockStatus. It is written only through the property setter, so the
        /// list row always gets a change notification.
        /// </summary>
        private Common.LockStatus _lockStatus;
        /// <summary>
        /// UI status, if these domains are locked or not
        /// </summary>
        public Common.LockStatus LockStatus
        {
            get
            {
                return _lockStatus;
            }
            set
            {
                SetPropertyValue(ref _lockStatus, value);
            }
        }

        private string _displayText;
        /// <summary>
        /// Text value displayed for user selection
        /// </summary>
        public string DisplayText
        {
            get
            {
                return _displayText;
            }
            set
            {
                SetPropertyValue(ref _displayText, value);
            }
        }

        /// <summary>
        /// Initializes a new instance of DomainListItemViewModel
        /// </summary>
        /// <param name="domain">Security domain</param>
        /// <param name="displayText">Text value</param>
        /// <param name="initialStatus">Initial lock status</param>
        public DomainListItemViewModel(SecurityDomain domain, string displayText, Common.LockStatus initialStatus)
        {
            // Domain is get-only and fixed for the item's lifetime. Only the display text and lock
            // state can change later.
            Domain = domain;
            DisplayText = displayText;
            LockStatus = initialStatus;
        }
    }
}
