using EvsaNia.ViewModels;
using Applications.Core;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// Available Button Options for the generic dialog is
    /// defined in an enum. These options has be to converted
    /// to the corresponding DataTemplate.
    /// </summary>
    public class ResultOptionsTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The DataTemplate for Ok option.
        /// </summary>
        public DataTemplate OkOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for Ok and Cancel option.
        /// </summary>
        public DataTemplate OkCancelOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for Abort Retry and Ignore option.
        /// </summary>
        public DataTemplate AbortRetryIgnoreOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for Yes No and Cancel option.
        /// </summary>
        public DataTemplate YesNoCancelOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for Yes and No option.
        /// </summary>
        public DataTemplate YesNoOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for Retry and Cancel option.
        /// </summary>
        public DataTemplate RetryCancelOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for Cancel Try and Continue option.
        /// </summary>
        public DataTemplate CancelTryContinueOptionTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for New select and Cancel option.
        /// </summary>
        public DataTemplate NewSelectCancelOptionTemplate { get; set; }

        /// <summary>
        /// Maps the dialog's ResultOptions to a button layout template. The result is null when the
        /// item is not an IDialogContext or the option is not listed. It is also null when Custom
        /// is used with any context other than WorkorderModeDialogContext.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Stays null unless a case below assigns a template, so callers get no button layout
            // in that situation.
            DataTemplate template = default(DataTemplate);
            IDialogContext dialogContext = item as IDialogContext;
            if (dialogContext != null)
            {
                switch (dialogContext.ResultOptions)
                {
                    case ResultSelectionOptions.OkButton:
                        template = OkOptionTemplate;
                        break;
                    case ResultSelectionOptions.OkAndCancelButtons:
                        template = OkCancelOptionTemplate;
                        break;
                    case ResultSelectionOptions.AbortAndRetryAndIgnoreButtons:
                        template = AbortRetryIgnoreOptionTemplate;
                        break;
                    case ResultSelectionOptions.YesAndNoAndCancelButtons:
                        template = YesNoCancelOptionTemplate;
                        break;
                    case ResultSelectionOptions.YesAndNoButtons:
                        template = YesNoOptionTemplate;
                        break;
                    case ResultSelectionOptions.RetryAndCancelButtons:
                        template = RetryCancelOptionTemplate;
                        break;
                    case ResultSelectionOptions.CancelAndTryAndContinueButtons:
                        template = CancelTryContinueOptionTemplate;
                        break;
                    // Custom has a layout only for the workorder mode dialog. Other dialogs that
                    // use Custom get no button template.
                    case ResultSelectionOptions.Custom:
                        if (dialogContext is WorkorderModeDialogContext)
                        {
                            template = NewSelectCancelOptionTemplate;
                        }
                        break;
                }
            }

            return template;
        }
    }
}
