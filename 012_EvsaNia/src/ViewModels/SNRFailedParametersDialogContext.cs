/*
 * A dialog context that lists parameters that failed to be read and parameters that failed to be
 * written. OK is relabelled as a save-report action and Cancel as close. The constructor passes an
 * empty message, the message type, the OK/Cancel option and Cancelled as the starting result to
 * the base class. It overrides the button texts inside a try block, so a failure there is logged
 * and construction continues. OK builds up to two report table sections and passes them to a
 * ReportGenerator.
 */
using EvsaNia.Services;
using EltaNia.Models.Reports;
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Windows;
using Applications.Core.Presentation;
using EltaNia.Services;
using CCU1Services.Services.DTSF;

namespace EvsaNia.ViewModels
{
    public class SNRFailedParametersDialogContext : ZenvivanDialogContextViewModel
    {
        #region Fields

        private string _className = nameof(SNRFailedParametersDialogContext);
        #endregion

        #region Private Fields

        /// <summary>
        /// The constructor overwrites this initialised dictionary with its argument, which may be
        /// null. The OK handler therefore checks ParametersToRead for null.
        /// </summary>
        private readonly ObservableDictionary<string, object> _parametersToRead = new ObservableDictionary<string, object>();
        private bool _isValueCoulumnRequired = true;

        #endregion


        #region Public Properties
        /// <summary>
        /// Holds the parameters that failed to be written
        /// </summary>
        public ReadOnlyObservableCollection<IParameter> ParametersToWrite { get; }

        /// <summary>
        /// Holds the parameters that failed to be read
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersToRead => _parametersToRead;

        public string ParametersToReadHeader { get; private set; }

        public string ParametersToWriteHeader { get; private set; }

        public string ParametersDialogFooter { get; private set; }

        public bool IsValueCoulumnRequired
        {
            get
            {
                return _isValueCoulumnRequired;
            }
            set
            {
                SetPropertyValue(ref _isValueCoulumnRequired, value, true);
            }
        }
        #endregion
        #region Constructors

        public SNRFailedParametersDialogContext(string parametersFailedToReadHeader = "",
                                                ObservableDictionary<string, object>? parametersFailedToRead = null,
                                                string parametersFailedToWriteHeader = "",
                                                ReadOnlyObservableCollection<IParameter>? parametersFailedToWrite = null,
                                                string parametersFailedFooter = "",
                                                MessageType messageType = MessageType.ActionRequired) : base(string.Empty,
                                                messageType,
                                                ResultSelectionOptions.ShowOK_Cancel,
                                                DialogResult.Cancelled)
        {
            ViewModelType = nameof(SNRFailedParametersDialogContext);

            try
            {
                // The "SAVEREPORT" text is upper-cased, and the fallback is already in upper case.
                // The cancel text is used as stored.
                string okButtonText = (Application.Current.Resources["SAVEREPORT"] as string ?? "SAVE REPORT").ToUpper();
                string cancelButtonText = Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"] as string ?? "CLOSE";

                OverrideButtonDisplayText(DialogResult.OK, okButtonText);
                OverrideButtonDisplayText(DialogResult.Cancelled, cancelButtonText);
            }
            catch (Exception exc)
            {
                // If an override throws, the error is logged, and any button not yet overridden
                // keeps its default text.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                                                     $"Exception occurred while initializing new instance of {nameof(SNRFailedParametersDialogContext)} class",
                                                                     _className,
                                                                     nameof(SNRFailedParametersDialogContext),
                                                                     exception: exc));
            }
            // These assignments come after the try/catch, so they run even when a button override
            // fails.
            ParametersToWrite = parametersFailedToWrite;
            _parametersToRead = parametersFailedToRead;
            ParametersToReadHeader = parametersFailedToReadHeader;
            ParametersToWriteHeader = parametersFailedToWriteHeader;
            ParametersDialogFooter = parametersFailedFooter;

        }
        #endregion

        #region Protected Methods

        /// <summary>
        /// OK is always enabled, whatever the command parameter.
        /// </summary>
        protected override bool OnCanExecute_OKCommand(object commandParameter) => true;

        protected override void OnExecute_OKCommand(object commandParameter)
        {
           
            DataTable failedToWriteTable = new DataTable();
            DataTable failedToReadTable = new DataTable();
            var reportTableSections = new List<ReportTableSection>();
            // The read section is added only when the dictionary is non-null and non-empty. Its
            // table has one "Parameter" column holding the keys, and the dictionary values are not
            // used.
            if (ParametersToRead != null && ParametersToRead.Count > 0)
            {
                failedToReadTable.Columns.Add("Parameter", typeof(string));

                foreach (var parameter in ParametersToRead)
                {
                    failedToReadTable.Rows.Add(parameter.Key);
                }
                reportTableSections.Add(new ReportTableSection(failedToReadTable, ParametersToReadHeader));
            }

            // The write section has three columns titled from localised resources, each with an
            // English fallback.
            if (ParametersToWrite != null && ParametersToWrite.Count > 0)
            {
                string nameForParameter = (Application.Current.Resources["PARAMETER"] as string) ?? "Parameter";
                string nameForValue = (Application.Current.Resources["VALUECOLUMNTITLE"] as string ?? "Value");
                string nameForUnit = (Application.Current.Resources["UNIT"] as string ?? "Unit");

                failedToWriteTable.Columns.Add(nameForParameter, typeof(string));
                failedToWriteTable.Columns.Add(nameForValue, typeof(string));
                failedToWriteTable.Columns.Add(nameForUnit, typeof(string));
                
                foreach (var parameter in ParametersToWrite)
                {
                    // Rows follow the collection's order. For example, two failed reads and one
                    // failed write give a 2×1 read table and a 1×3 write table.
                    failedToWriteTable.Rows.Add(parameter.DisplayName, parameter.DisplayValue, parameter.DisplayUnit);
                }
                reportTableSections.Add(new ReportTableSection(failedToWriteTable, ParametersToWriteHeader));
            }
            // If both collections are null or empty, the section list is empty and the request is
            // still built and sent.
            var reportData = new ReportGenerationRequest(string.Empty, reportTableSections, EltaNia.Services.ReportType.Generic, (EltaNia.Services.ReportsHeaderData)null, _className, ParametersDialogFooter);
            // The generator receives the "SNR_FAILED" resource, or an empty string when that
            // resource is missing or not a string.
            ReportGenerator reportGenerator = new ReportGenerator(((Application.Current.Resources["SNR_FAILED"] as string) ?? string.Empty));
            // Result is set to OK before generation starts, so it stays OK even if GenerateReport
            // throws.
            Result = DialogResult.OK;
            reportGenerator.GenerateReport("SNRFailedParametersDialogContext", reportData);
            

        }
        #endregion
    }
}
