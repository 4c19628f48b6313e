/*
 * Shows a warning dialog after an image was created from a machine but some parameters or fault
 * codes could not be read. The OK button is relabelled to save a report, and Cancel is relabelled
 * to close. On OK, the failed parameter names and failed fault codes are turned into up to two
 * table sections. These go into a CSV export request for a ReportGenerator. The lists come from
 * CreateImageFailedData at construction and are not changed afterwards.
 */
using EltaNia.Models.Feature;
using EltaNia.Models.Reports;
using EltaNia.Models.Workorder;
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows;

namespace EvsaNia.ViewModels
{
    public class CreateImageFailedParamDialogContext : ZenvivanDialogContextViewModel
    {
        private string _className = "CreateImageFailedParamDialogContext";

        /// <summary>
        /// Warning type, OkCancel options and Cancel as the default result are fixed here. When
        /// data is null, ReadParameters and DTCs stay null, and OK then builds a request with no
        /// sections.
        /// </summary>
        public CreateImageFailedParamDialogContext(CreateImageFailedData data, string iName = "")
            : base(string.Empty,
                Applications.Core.MessageType.Warning,
                Applications.Core.ResultSelectionOptions.OkCancel,
                Applications.Core.DialogResult.Cancel)
        {
            ViewModelType = "CreateImageFailedParamDialogContext";
            global::Common.MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Entered ", _className, ViewModelType));
            OverrideButtonDisplayText(Applications.Core.DialogResult.OK, Application.Current.Resources["SAVEREPORT"].ToString().ToUpper());
            OverrideButtonDisplayText(Applications.Core.DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString().ToUpper());

            // Width 400 and height 800, in that order, as the Size constructor takes them.
            WindowSize = new Size(400, 800);
            if (data != null)
            {
                ReadParameters = data.FailedToReadParams;
                DTCs = data.FFFailedDTC;
            }
            // iName fills the format placeholder of the localised success text; with the default
            // empty string that slot is left blank.
            ImageCreationMessage = string.Format(Application.Current.Resources["IMAGE_CREATION_SUCCESSFULL"].ToString(), iName);
            global::Common.MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.INFO, "Exiting ", _className, ViewModelType));
        }

        /// <summary>
        ///     Execute Handler for OK button 
        /// </summary>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            // Both tables are always created, but each one is only added as a section when its
            // list has entries. With both lists empty, the request carries an empty section list.
            DataTable readParamsTable = new DataTable();
            DataTable ffFailedDtcTable = new DataTable();
            List<ReportTableSection> reportTableSection = new List<ReportTableSection>();
            if (ReadParameters != null && ReadParameters.Count > 0)
            {
                // A single upper-cased "parameter" column; each failed name becomes one row.
                readParamsTable.Columns.Add(Application.Current.Resources["PARAMETER"].ToString().ToUpper(), typeof(string));
                foreach (string readParam in ReadParameters)
                {
                    readParamsTable.Rows.Add(readParam);
                }
                reportTableSection.Add(new ReportTableSection(readParamsTable, Application.Current.Resources["IMAGE_CREATION_FAILED_PARAMETER"].ToString()));
            }
            if (DTCs != null && DTCs.Count > 0)
            {
                // Two columns, the fault code and its description. The rows use each element's Id
                // and Description, and the dictionary key is not written.
                ffFailedDtcTable.Columns.Add(Application.Current.Resources["IMAGE_CREATION_FAULT_CODE"].ToString().ToUpper(), typeof(string));
                ffFailedDtcTable.Columns.Add(Application.Current.Resources["DESCRIPTION"].ToString().ToUpper(), typeof(string));
                foreach (KeyValuePair<long, DTCElement> dTCElement in DTCs)
                {
                    ffFailedDtcTable.Rows.Add(dTCElement.Value.Id, dTCElement.Value.Description);
                }
                reportTableSection.Add(new ReportTableSection(ffFailedDtcTable, Application.Current.Resources["IMAGE_CREATION_FAILED_FAULTS"].ToString()));
            }
            // CsvExport format; the class name is passed as the source, and the header and footer
            // texts are empty.
            ReportGenerationRequest readParamReportGenerationRequest = new ReportGenerationRequest(string.Empty, reportTableSection, EltaNia.Services.ReportType.CsvExport, null, _className, string.Empty);
            ReportGenerator readParamsReports = new ReportGenerator(Application.Current.Resources["IMAGE_CREATION_FAILED_DATA"].ToString());
            // Result is set to OK before GenerateReport runs, so the dialog result is already OK
            // even if report generation throws.
            Result = Applications.Core.DialogResult.OK;
            readParamsReports.GenerateReport("CreateImageFailedParamDialogContext", readParamReportGenerationRequest);
        }
        /// <summary>
        /// list of failed parameters to read
        /// </summary>
        public List<string> ReadParameters
        {
            get; private set;
        }

        /// <summary>
        /// List of DTCs that failed while creating image from machine
        /// </summary>
        public Dictionary<long, DTCElement> DTCs
        {
            get; private set; 
        }

        /// <summary>
        /// Generated image information like name of image
        /// </summary>
        public string ImageCreationMessage
        {
            get; private set;
        }
    }
}
