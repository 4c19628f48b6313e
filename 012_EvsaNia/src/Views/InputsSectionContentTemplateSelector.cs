namespace EvsaNia.Views
{
    using BaseServices.Models;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// This class defines the inputs section content template selector.
    /// </summary>
    public class InputsSectionContentTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// Gets or sets the LabelTemplate
        /// </summary>
        public DataTemplate LabelTemplate { get; set; }

        /// <summary>
        /// Gets or sets the CheckboxTemplate
        /// </summary>
        public DataTemplate CheckboxTemplate { get; set; }

        /// <summary>
        /// Gets or sets templat for toggleButton
        /// </summary>
        public DataTemplate ToggleButtonTemplate { get; set; }

        /// <summary>
        /// Gets or sets the ButtonTemplate
        /// </summary>
        public DataTemplate ButtonTemplate { get; set; }

        /// <summary>
        /// Gets or sets the DropDownTemplate
        /// </summary>
        public DataTemplate DropDownTemplate { get; set; }

        /// <summary>
        /// Gets or sets the TextBoxTemplate
        /// </summary>
        public DataTemplate TextBoxTemplate { get; set; }

        /// <summary>
        /// Gets or sets the RealTimeClockTemplate
        /// </summary>
        public DataTemplate RealTimeClockTemplate { get; set; }

        /// <summary>
        /// Gets or sets the BP97HistogramDataTemplate
        /// </summary>
        public DataTemplate BP97HistogramDataTemplate { get; set; }

        /// <summary>Gets or sets the IxdalinCCUCertificate</summary>
        public DataTemplate IxdalinCCUCertificate { get; set; }

        /// <summary>
        /// This class does not override SelectTemplate, so as a selector it always defers to the
        /// base and returns null. Its properties only carry templates that other code or markup
        /// reads.
        /// </summary>
        public DataTemplate EVCCIDTemplate { get; set; }
    }
}
