/*
 * Chooses the DataTemplate that fills the generic dialog's content area from the string
 * ViewModelType carried by a DialogContextViewModel. WPF calls SelectTemplate with the bound item,
 * and the method compares that string with the nameof of each known dialog view-model class. It
 * returns the template property paired with the match. The template properties are plain settable
 * slots that the creating code or markup must fill, and the selector keeps no other state. Items
 * of any other type, or with an unrecognised type name, receive DefaultDataTemplate.
 */
using EvsaNia.ViewModels;
using Applications.Core.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace EvsaNia.Views
{
    /// <summary>
    /// A Template selector to set the Dynamic Content
    /// part based on the type of DataContext of the dialog.
    /// </summary>
    public class GenericDialogContentDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The DataTemplate for the adapter selection dialog.
        /// </summary>
        public DataTemplate DefaultAdapterSelectionContentTemplate { get; set; }

        /// <summary>
        /// The DataTemplate used when no other template matches.
        /// </summary>
        public DataTemplate DefaultDataTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for the connection progress dialog
        /// </summary>
        public DataTemplate ConnectionProgressDialogDataTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for the generic progress dialog.
        /// </summary>
        public DataTemplate ProgressDialogDataTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for the generic EULA dialog.
        /// </summary>
        public DataTemplate EULADialogDataTemplate { get; set; }

        /// <summary>
        /// The DataTemplates for all workorder messages.
        /// </summary>
        public DataTemplate WorkorderImageCreationContentTemplate { get; set; }
        /// <summary>
        /// Each workorder template here answers one ViewModelType case in SelectTemplate; if left
        /// unassigned, that case returns null rather than DefaultDataTemplate.
        /// </summary>
        public DataTemplate WorkorderTemplateCreationContentTemplate { get; set; }
        public DataTemplate WorkorderCreationContentTemplate { get; set; }
        public DataTemplate WorkorderModeContentTemplate { get; set; }
        public DataTemplate WorkorderProgressContentTemplate { get; set; }

        /// <summary>
        /// The DataTemplates for all export messages.
        /// </summary>
        public DataTemplate ExportImageContentTemplate { get; set; }
        /// <summary>
        /// Paired with ExportingImagesProgressDialogContext, while ExportImageContentTemplate above
        /// is paired with ExportImageDialogContext.
        /// </summary>
        public DataTemplate ExportingImagesProgressContentTemplate { get; set; }

        /// <summary>
        /// DataTemplate for save group messages
        /// </summary>
        public DataTemplate SaveGroupContentTemplate { get; set; }

        /// <summary>
        /// The DataTemplate for the generic certificate dialog CCU.
        /// </summary>
        public DataTemplate CertificateCCUDialogDataTemplate { get; set; }

        /// <summary>
        /// The datatemplates for the BP74E serial number and pack data dialogs.
        /// </summary>
        public DataTemplate BP74EChangeSerialNumberDataTemplate { get; set; }
        /// <summary>
        /// Paired with BP74EExtractPackDataDialogViewModel; the serial number template above is
        /// chosen for ChangeSerialNumberDialogViewModel, whose class name lacks the BP74E prefix.
        /// </summary>
        public DataTemplate BP74EExtractPackDataDataTemplate { get; set; }
        /// <summary>
        /// Paired with BP74EApplyPackDataDialogViewModel.
        /// </summary>
        public DataTemplate BP74EApplyPackDataDataTemplate { get; set; }

        /// <summary>
        /// The datatemplates for the generic parameter operations dialog
        /// </summary>
        public DataTemplate ParametersOperationFailedDataTemplate { get; set; }

        /// <summary>
        /// Paired with UnhandledErrorDialogContext.
        /// </summary>
        public DataTemplate UnhandledErrorDialogTemplate { get; set; }

        /// <summary>
        /// Paired with CalibrationCertificateSelectionDialogContext.
        /// </summary>
        public DataTemplate CalibrationCertificateSelectionDialogDataTemplate { get; set; }

        /// <summary>
        /// Paired with ParametersPostWriteDialogContext.
        /// </summary>
        public DataTemplate ParametersPostWriteDataTemplate { get; set; }

        /// <summary>
        /// Paired with SNRFailedParametersDialogContext.
        /// </summary>
        public DataTemplate SNRFailedParametersDataTemplate { get; set; }

        /// <summary>
        /// Paired with TemplateTransferFailedDialogContext; markup must assign it under this exact
        /// property name.
        /// </summary>
        public DataTemplate TempateTransferFailedDataTemplate { get; set; }

        /// <summary>
        /// Paired with CreateImageFailedParamDialogContext.
        /// </summary>
        public DataTemplate CreateImageFailedDataViewDataTemplate { get; set; }
        /// <summary>
        /// Returns one template per recognised dialog type name; each name appears in only one
        /// case, and a match returns immediately, so the order of the cases does not change the
        /// result.
        /// </summary>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // The as-cast yields null for a null item or for any type outside
            // DialogContextViewModel, which sends it straight to the default template.
            DialogContextViewModel viewItem = item as DialogContextViewModel;
            if (viewItem != null)
            {
                // Matching is an exact, case-sensitive string comparison against unqualified class
                // names: a ViewModelType of "ConnectionProgressViewModel" selects
                // ConnectionProgressDialogDataTemplate, while a namespace-qualified string, a
                // differently cased one, or null matches no case.
                switch (viewItem.ViewModelType)
                {
                    case (nameof(ConnectionProgressViewModel)):
                        return ConnectionProgressDialogDataTemplate;
                    case (nameof(DatalinkAdapterSelectionViewModel)):
                        return DefaultAdapterSelectionContentTemplate;
                    case (nameof(ProgressDialogContextViewModel)):
                        return ProgressDialogDataTemplate;
                    case (nameof(WorkorderImageCreationDialogContext)):
                        return WorkorderImageCreationContentTemplate;
                    case (nameof(WorkorderTemplateCreationDialogContext)):
                        return WorkorderTemplateCreationContentTemplate;
                    case (nameof(WorkorderCreationDialogContext)):
                        return WorkorderCreationContentTemplate;
                    case (nameof(WorkorderModeDialogContext)):
                        return WorkorderModeContentTemplate;
                    case (nameof(WorkorderProgressDialogContext)):
                        return WorkorderProgressContentTemplate;
                    case (nameof(ExportImageDialogContext)):
                        return ExportImageContentTemplate;
                    case (nameof(ExportingImagesProgressDialogContext)):
                        return ExportingImagesProgressContentTemplate;
                    case (nameof(EULADialogContext)):
                        return EULADialogDataTemplate;
                    case (nameof(SaveGroupDialogContext)):
                        return SaveGroupContentTemplate;
                    // CertificateDialogContextViewModel receives the CCU certificate template.
                    case (nameof(CertificateDialogContextViewModel)):
                        return CertificateCCUDialogDataTemplate;
                    case (nameof(BP74EApplyPackDataDialogViewModel)):
                        return BP74EApplyPackDataDataTemplate;
                    case (nameof(BP74EExtractPackDataDialogViewModel)):
                        return BP74EExtractPackDataDataTemplate;
                    case (nameof(ChangeSerialNumberDialogViewModel)):
                        return BP74EChangeSerialNumberDataTemplate;
                    // Every ParametersOperationDialogContext receives
                    // ParametersOperationFailedDataTemplate, whatever its other state.
                    case (nameof(ParametersOperationDialogContext)):
                        return ParametersOperationFailedDataTemplate;
                    case (nameof(UnhandledErrorDialogContext)):
                        return UnhandledErrorDialogTemplate;
                    case (nameof(CalibrationCertificateSelectionDialogContext)):
                        return CalibrationCertificateSelectionDialogDataTemplate;
                    case (nameof(ParametersPostWriteDialogContext)):
                        return ParametersPostWriteDataTemplate;
                    case (nameof(SNRFailedParametersDialogContext)):
                        return SNRFailedParametersDataTemplate;
                    case (nameof(TemplateTransferFailedDialogContext)):
                        return TempateTransferFailedDataTemplate;
                    case (nameof(CreateImageFailedParamDialogContext)):
                        return CreateImageFailedDataViewDataTemplate;

                }
            }
            // Reached for null or non-DialogContextViewModel items and for unmatched type names;
            // it is itself null if DefaultDataTemplate was never assigned.
            return DefaultDataTemplate;
        }
    }
}
