/*
 * Holds one parameter entry for display: a display name, a UserControlType and the Parameter model
 * it shows, each a property that reports changes through SetPropertyValue. It derives from
 * CollectionItemViewModel and is the base of UCBP74ETableViewModel.
 */
using Applications.Core;
using EvsaNia.Models;
using BaseServices.Models;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class ParameterViewModel :CollectionItemViewModel
    {
        #region properties

        string displayName;
        public string DisplayName
        {
            get { return displayName; }
            set { SetPropertyValue(ref displayName, value, "DisplayName"); }
        }

        private UserControlType controlType;

        public UserControlType ControlType
        {
            get { return controlType; }
            set { SetPropertyValue(ref controlType, value, "ControlType"); }
        }

        Parameter _data;

        public Parameter Content
        {
            get { return _data; }
            set { SetPropertyValue(ref _data, value, "Content"); }
        }
        #endregion
    }
}
