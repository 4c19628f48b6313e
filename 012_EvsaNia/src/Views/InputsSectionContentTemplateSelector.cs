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
        /// Gets or sets the EVCCIDTemplate
        /// </summary>
        public DataTemplate EVCCIDTemplate { get; set; }

        /// <summary>
        /// Picks a grid input's template and builds its columns.
        /// </summary>
        public CollectionInputsContentTemplateSelector GridTemplateSelector { get; set; }

        /// <summary>
        /// Picks the template by the input's type; the panels' view models are made once and kept in the input's UIContext.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            switch (item)
            {
                case BMSServices.Services.Features.DTSF.BP97Histogram histogram:
                    if (histogram.UIContext == null)
                        histogram.UIContext = new EvsaNia.ViewModels.BP97HistogramViewModel(histogram);
                    return BP97HistogramDataTemplate;
                case VCCUServices.Services.Features.DTSF.IxdalinCCU ccu:
                    if (ccu.UIContext == null)
                        ccu.UIContext = new EvsaNia.ViewModels.IxdalinCCUViewModel(ccu);
                    return IxdalinCCUCertificate;
                case CCU1Services.Services.DTSF.EVCCIDInput evccId:
                    if (evccId.UIContext == null)
                        evccId.UIContext = new EvsaNia.ViewModels.EVCCIDViewModel(evccId);
                    return EVCCIDTemplate;
            }
            var input = item as EltaNia.Models.Feature.DTSF.DTSFInput;
            // An input's PerformActionCommand is no WPF command: buttons, check boxes and toggles bind this wrapper, kept in UIContext.
            if (input != null && (input.Type == EltaNia.Models.Feature.DTSF.DTSFInputType.BUTTON || input.Type == EltaNia.Models.Feature.DTSF.DTSFInputType.CHECKBOX || input.Type == EltaNia.Models.Feature.DTSF.DTSFInputType.TOGGLEBUTTON) && input.UIContext == null)
                input.UIContext = new Applications.Core.RelayCommand(p => input.PerformActionCommand?.Execute(p), p => input.PerformActionCommand?.CanExecute(p) ?? false);
            switch (input?.Type)
            {
                case EltaNia.Models.Feature.DTSF.DTSFInputType.LABEL: return LabelTemplate;
                case EltaNia.Models.Feature.DTSF.DTSFInputType.CHECKBOX: return CheckboxTemplate;
                case EltaNia.Models.Feature.DTSF.DTSFInputType.TOGGLEBUTTON: return ToggleButtonTemplate;
                case EltaNia.Models.Feature.DTSF.DTSFInputType.BUTTON: return ButtonTemplate;
                case EltaNia.Models.Feature.DTSF.DTSFInputType.DROPDOWN: return DropDownTemplate;
                case EltaNia.Models.Feature.DTSF.DTSFInputType.TEXTBOX: return TextBoxTemplate;
                case EltaNia.Models.Feature.DTSF.DTSFInputType.GRID: return GridTemplateSelector?.SelectTemplate(item, container);
                case EltaNia.Models.Feature.DTSF.DTSFInputType.SCMDATETIME:
                    if (input.UIContext == null)
                        input.UIContext = new EvsaNia.ViewModels.RealTimeClockViewModel();
                    return RealTimeClockTemplate;
            }
            return base.SelectTemplate(item, container);
        }
    }
}
