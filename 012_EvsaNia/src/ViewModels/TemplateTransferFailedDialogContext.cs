/*
 * Backs a dialog that lists parameters whose template transfer or write failed, with a header and
 * footer. The OK button is relabelled to save a report, and Cancel is relabelled to close. On OK,
 * each PostWriteResult becomes a row of name, write value and unit in one table section titled
 * with the header. The section is sent with the footer as a CSV export through a ReportGenerator.
 */
using EltaNia.Models.Feature;
using EltaNia.Models.Reports;
using Applications.Core;
using System.Collections.Generic;
using System.Data;
using System.Windows;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class TemplateTransferFailedDialogContext : ZenvivanDialogContextViewModel
    {
        /// <summary>
        /// Information type, OkCancel options and OK as the default result are fixed here. The
        /// result list may be null.
        /// </summary>
        public TemplateTransferFailedDialogContext(string parametersFailedToWriteHeader = "", string parametersFailedToWriteFooter = "", List<PostWriteResult> postWriteResult = null, MessageType messageType = MessageType.Information)
            : base(string.Empty,
                   messageType,
                   ResultSelectionOptions.OkCancel,
                   DialogResult.OK)
        {
            ViewModelType = "TemplateTransferFailedDialogContext";
            OverrideButtonDisplayText(DialogResult.OK, Application.Current.Resources["SAVEREPORT"].ToString().ToUpper());
            OverrideButtonDisplayText(DialogResult.Cancel, Application.Current.Resources["UI.DialogOptions.OverrideCancelToClose"].ToString());
            ParametersPostWriteResult = postWriteResult;
            ParametersDialogHeader = parametersFailedToWriteHeader;
            ParametersDialogFooter = parametersFailedToWriteFooter;
        }

        /// <summary>
        ///  Execute handlers for Ok button click
        /// </summary>
        protected override void OnExecute_OKCommand(object commandParameter)
        {
            DataTable parameterResultTable = new DataTable();
            List<ReportTableSection> dtCTableSection = new List<ReportTableSection>();
            // With a null or empty list, no section is added and the request is built with an
            // empty section list.
            if (ParametersPostWriteResult != null && ParametersPostWriteResult.Count > 0)
            {
                parameterResultTable.Columns.Add(Application.Current.Resources["PARAMETER"].ToString().ToUpper(), typeof(string));
                parameterResultTable.Columns.Add(Application.Current.Resources["VALUECOLUMNTITLE"].ToString().ToUpper(), typeof(string));
                parameterResultTable.Columns.Add(Application.Current.Resources["UNIT"].ToString().ToUpper(), typeof(string));

                foreach (PostWriteResult postWriteParam in ParametersPostWriteResult)
                {
                    // The columns follow the order added above: Name, then WriteValue, then Unit.
                    parameterResultTable.Rows.Add(postWriteParam.Name, postWriteParam.WriteValue, postWriteParam.Unit);
                }

                // The dialog header is reused as the section title in the exported report.
                dtCTableSection.Add(new ReportTableSection(parameterResultTable, ParametersDialogHeader));
            }
            var parameterResult = new ReportGenerationRequest(string.Empty, dtCTableSection, EltaNia.Services.ReportType.CsvExport, null, "TemplateTransferFailedDialogContext", ParametersDialogFooter);
            var transferFailedReport = new ReportGenerator(Application.Current.Resources["WRITE_FAILED_TITLE"].ToString());
            // Result is set before the report is generated, so it is OK even if GenerateReport
            // throws.
            Result = DialogResult.OK;
            transferFailedReport.GenerateReport("TemplateTransferFailedDialogContext", parameterResult);

        }

        public List<PostWriteResult> ParametersPostWriteResult
        {
            get; set;
        }

        public string ParametersDialogHeader { get; private set; }
        public string ParametersDialogFooter { get; private set; }
    }
}
