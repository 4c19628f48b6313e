using Applications.Core;
namespace EvsaNia.ViewModels
{
    /// <summary>
    /// One row of the service grid: a header text plus the values of stacks A1 to A3 and B1 to B3.
    /// </summary>
    public class ServiceDatagrid : ViewModel
    {
        #region BindingProperty
        private string a1;
        /// <summary>
        /// A plain auto-property that raises no change notification. It is set only when the row is
        /// created.
        /// </summary>
        public string FCVMHeader { get; set; }

        /// <summary>
        /// Gets or sets A1
        /// </summary>
        public string A1
        {
            get { return this.a1; }
            set
            {
                SetPropertyValue(ref a1, value);
                SetPropertyValue(ref a1, value);
            }
        }
        private string a2;
        /// <summary>
        /// Gets or sets A2
        /// </summary>
        public string A2
        {
            get { return this.a2; }
            set
            {
                SetPropertyValue(ref a2, value);
            }
        }
        private string a3;
        /// <summary>
        /// Gets or sets A3
        /// </summary>
        public string A3
        {
            get { return this.a3; }
            set
            {
                SetPropertyValue(ref a3, value);
            }
        }
        private string b1;
        /// <summary>
        /// Gets or sets B1
        /// </summary>
        public string B1
        {
            get { return this.b1; }
            set
            {
                SetPropertyValue(ref b1, value);
            }
        }
        private string b2;
        /// <summary>
        /// Gets or sets B2
        /// </summary>
        public string B2
        {
            get { return this.b2; }
            set
            {
                SetPropertyValue(ref b2, value);
            }
        }
        private string b3;
        /// <summary>
        /// Gets or sets B3
        /// </summary>
        public string B3
        {
            get { return this.b3; }
            set
            {
                SetPropertyValue(ref b3, value);
            }
        }
        #endregion
    }
}
