/*
 * Bindable pair of a check state and an ID; both setters go through ObservableObject's
 * SetPropertyValue.
 */
using Applications.Core;
namespace EvsaNia.ViewModels
{
    public class ReadFingerStatus : ObservableObject
    {
        #region BindingProperty

        /// <summary>
        /// The backing fields are public, so code that writes isChecked or id directly skips the
        /// setter path.
        /// </summary>
        public bool isChecked;
        /// <summary>
        /// Gets or sets IsChecked
        /// </summary>
        public bool IsChecked
        {
            get { return this.isChecked; }
            set
            {
                SetPropertyValue(ref isChecked, value);
            }
        }
        public string id;
        /// <summary>
        /// Gets or sets ID
        /// </summary>
        public string ID
        {
            get { return this.id; }
            set
            {
                SetPropertyValue(ref id, value);
            }
        }
        #endregion
    }
}
