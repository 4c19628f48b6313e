/*
 * Produces a PDF or Excel report for the screen named by a view model type string. GenerateReport
 * first collects header data with GetHeaderData. It then either converts the grid or tree data
 * into a DataTable with the two formatter classes or takes a ready ReportGenerationRequest from a
 * dialog. Next it asks the user for a file name in a dated report folder, builds or completes the
 * request according to the chosen extension, and passes it to the report service before showing a
 * result message. GetHeaderData also stores the connection view model in a field that
 * GenerateReport reads for the folder and file name, so it must run first.
 */
using EltaNia.Models.Reports;
using EltaNia.Services;
using VelriVex;
using Applications.Core;
using Common;
using Common.Models;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace EvsaNia.ViewModels
{
    public class ReportGenerator
    {
        /// <summary>
        /// Set only in GetHeaderData when the service locator supplies a connection view model; it
        /// stays null until then and keeps its last value if a later lookup fails.
        /// </summary>
        IConnectionViewModel _connectionViewModel;
        /// <summary>
        /// The report name: it is used as the header title, as part of the default file name, and
        /// as the fileName key that the formatters compare with resource strings.
        /// </summary>
        private string Title { get; set; }

        private string _className = "ReportGenerator"; // Added to encapsulate the current class name

        public ReportGenerator(string name)
        {
            Title = name;

        }

        public ReportsHeaderData GetHeaderData()
        {
            ReportsHeaderData reportsHeaderData = new ReportsHeaderData();
            reportsHeaderData.Title = Title;
            string methodName = "GetHeaderData";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName), LogLevel.Info);
            // The dataplate tab is found among the main window's tab items by its content's
            // ViewModelType. If no tab matches, the view model is null and both header fields are
            // set empty.
            var mainWindowViewModel = ApplicationContext.ServiceLocator.GetInstance<MainWindowViewModel>();
            var dataPlateViewModel = (DataplateViewModel)mainWindowViewModel.ApplicationContent.Items
                .OfType<TabMenuItemViewModel>()
                .FirstOrDefault(x => ((ViewModel)x.Content)?.ViewModelType == "DataplateViewModel")?.Content;

            if (dataPlateViewModel != null && dataPlateViewModel.DataplateDashboardViewModel != null)
            {
                // Parameters with ID B925 and 0182 supply the hardware number and the calibration
                // ID. If the dataplate has neither ID, those fields are not assigned here, and a
                // later duplicate ID overwrites an earlier one.
                foreach (var param in dataPlateViewModel.DataplateDashboardViewModel.DataplateParameters)
                {
                    if (param.ID.Equals("B925"))
                    {
                        reportsHeaderData.HardwareNumber = param.DisplayValue;
                    }
                    else if (param.ID.Equals("0182"))
                    {
                        reportsHeaderData.CalibrationID = param.DisplayValue;
                    }
                }
            }
            else
            {
                reportsHeaderData.HardwareNumber = string.Empty;
                reportsHeaderData.CalibrationID = string.Empty;
            }

            IConnectionViewModel connectionViewModel;
            // If the lookup fails, the connection type is not assigned and _connectionViewModel
            // keeps its previous value.
            if (ApplicationContext.ServiceLocator.TryGetInstance<IConnectionViewModel>(out connectionViewModel))
            {
                _connectionViewModel = connectionViewModel;
                if (_connectionViewModel != null && _connectionViewModel.ConnectedItem != null)
                {
                    // In demo mode the connection type is SIM instead of the connected system's
                    // title.
                    reportsHeaderData.ConnectionType = EvsaNia.Common.GlobalData.DemoMode ? "SIM" : _connectionViewModel.ConnectedItem.System.Title;
                }
                else
                {
                    reportsHeaderData.ConnectionType = string.Empty;
                }
            }

            reportsHeaderData.ApplicationVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName), LogLevel.Info);
            return reportsHeaderData;
        }

        public void GenerateReport(string viewModelType, object dataToBePrinted)
        {
            string methodName = "GenerateReport";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                   new Argument { Name = "viewModelType", Value = viewModelType, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Entered ", _className, methodName, arguments), LogLevel.Info);
            }
            // The time is read once, so the folder date and the file name stamp come from the same
            // moment.
            DateTime now = DateTime.Now;
            // Must run before the path and the file name are built below, because it sets the
            // _connectionViewModel that both read. It also runs when the user later cancels the
            // save dialog.
            ReportsHeaderData reportsHeaderData = GetHeaderData();

            DataTable csvDataTable = null;
            ReportGenerationRequest request = null;
            var dataGridReportFormatter = new DataGridReportDataFormatter();

            // The three grid screens and the tree screen are converted to a DataTable here. The
            // three dialog contexts supply a prepared ReportGenerationRequest, and the as cast
            // gives null if dataToBePrinted is of another type. Any other type string leaves both
            // values null; the later switches then create no service, so nothing is generated.
            switch (viewModelType)
            {
                case "AuditTrailDashboardViewModel":
                    // Title is passed as fileName, so the report-specific rules in the formatter
                    // apply only when it equals resources such as FAULTSREPORT or AUDITTRAILEPORT.
                    csvDataTable = dataGridReportFormatter.ConvertToDataTable((System.Windows.Controls.DataGrid)dataToBePrinted, Title);
                    break;
                case "DataplateDashboardViewModel":
                    csvDataTable = dataGridReportFormatter.ConvertToDataTable((System.Windows.Controls.DataGrid)dataToBePrinted, Title);
                    break;
                case "FaultsDashBoardViewModel":
                    csvDataTable = dataGridReportFormatter.ConvertToDataTable((System.Windows.Controls.DataGrid)dataToBePrinted, Title);
                    break;
                case "FNPDashBoardViewModel":
                    FnPTreeReportDataFormatter fnpTreeReportDataFormatter = new FnPTreeReportDataFormatter();
                    csvDataTable = fnpTreeReportDataFormatter.ConvertTreeListViewToDataTable((EltaNia.Models.Feature.IFnPTree)dataToBePrinted, Title);
                    break;
                case "SNRFailedParametersDialogContext":
                    request = dataToBePrinted as ReportGenerationRequest;
                    break;
                case "CreateImageFailedParamDialogContext":
                    request = dataToBePrinted as ReportGenerationRequest;
                    break;
                case "TemplateTransferFailedDialogContext":
                    request = dataToBePrinted as ReportGenerationRequest;
                    break;
                default:
                    break;
            }
            string year = now.Year.ToString("D4");
            string month = now.Month.ToString("D2");
            string day = now.Day.ToString("D2");
            string lastHour = now.Hour.ToString("D2");
            string lastMinute = now.Minute.ToString("D2");
            string lastSecond = now.Second.ToString("D2");
            // Each part is zero-padded, so a time of 9:05:03 gives 09-05-03; the hyphens keep
            // colons, which Windows file names cannot hold, out of the stamp.
            string dateString = $"{year}-{month}-{day} {lastHour}-{lastMinute}-{lastSecond}";
            // Without a live connection the system description is left empty; the path is the report
            // root\EcuDiagnosticData\date\system description.
            string path = Common.GlobalData.ReportDiretoryPath + @"\EcuDiagnosticData\" + $"{year}-{month}-{day}" + $@"\{_connectionViewModel?.ConnectedItem?.System?.Description}";
            // CreateDirectory also creates any missing parent folders, so the dated folder is made
            // on the first report of each day.
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            string title = "SAVEFILE";
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = title;
            saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";

            // Only the faults screen offers Excel as a second choice; every other type, including
            // unknown ones, is limited to PDF.
            switch (viewModelType)
            {
                case "FaultsDashBoardViewModel":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf|Excel Workbook (*.xlsx)|*.xlsx";
                    break;
                case "AuditTrailDashboardViewModel":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
                case "DataplateDashboardViewModel":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
                case "FNPDashBoardViewModel":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
                case "SNRFailedParametersDialogContext":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
                case "CreateImageFailedParamDialogContext":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
                case "TemplateTransferFailedDialogContext":
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
                default:
                    saveFileDialog.Filter = "PDF (*.pdf)|*.pdf";
                    break;
            }

            saveFileDialog.InitialDirectory = path;
            // With no connected system the title part is null and concatenates as an empty string,
            // which leaves a leading space.
            string? saveFileDialogFileName = _connectionViewModel?.ConnectedItem?.System?.Title + " " + Title;
            string saveFileDialogFileNameWithTime = saveFileDialogFileName + " " + dateString + ".pdf";
            // Colons and slashes that come from the system title or Title become underscores, so a
            // title such as A/B yields A_B and the name stays a single file in the chosen folder.
            saveFileDialogFileNameWithTime = saveFileDialogFileNameWithTime.Replace(":", "_").Replace("/", "_").Replace(@"\", "_");
            saveFileDialog.FileName = saveFileDialogFileNameWithTime;
            // If the user cancels, nothing is generated or shown and only the exit message is
            // logged.
            if (saveFileDialog.ShowDialog() == true)
            {
                IReportGeneratorService? reportGeneratorService = null;
                string message = string.Empty;
                MessageType messageType = MessageType.Info;
                ResultSelectionOptions selectionOption = ResultSelectionOptions.Continue;
                DialogResult defaultDialogResult = DialogResult.Yes;
                bool overrideButton = false;
                string buttonOverrideText = string.Empty;
                // The extension of the chosen name decides the format, not the selected filter,
                // and ToLower lets .PDF match as well. Any other extension leaves the service
                // null.
                switch (Path.GetExtension(saveFileDialog.FileName).ToLower())
                {
                    case ".pdf":
                        message = Application.Current.Resources["PDFFileCreated"].ToString();
                        switch (viewModelType)
                        {
                            case "AuditTrailDashboardViewModel":
                                // Grid and tree screens get a new request that wraps their
                                // DataTable as a single table section.
                                request = new ReportGenerationRequest(
                                    saveFileDialog.FileName,
                                    new List<ReportTableSection> { new ReportTableSection(csvDataTable) },
                                    ReportType.vehicleAndSystemReport,
                                    reportsHeaderData,
                                    "AuditTrailDashboardViewModel"
                                );

                                reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                break;
                            case "DataplateDashboardViewModel":
                                request = new ReportGenerationRequest(
                                    saveFileDialog.FileName,
                                    new List<ReportTableSection> { new ReportTableSection(csvDataTable) },
                                    ReportType.vehicleAndSystemReport,
                                    reportsHeaderData,
                                    "DataplateDashboardViewModel"
                                );

                                reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                break;
                            case "FaultsDashBoardViewModel":
                                request = new ReportGenerationRequest(
                                    saveFileDialog.FileName,
                                    new List<ReportTableSection> { new ReportTableSection(csvDataTable) },
                                    ReportType.vehicleAndSystemReport,
                                    reportsHeaderData,
                                    "FaultsDashBoardViewModel"
                                );

                                reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                break;
                            case "FNPDashBoardViewModel":
                                request = new ReportGenerationRequest(
                                       saveFileDialog.FileName,
                                       new List<ReportTableSection> { new ReportTableSection(csvDataTable) },
                                       ReportType.vehicleAndSystemReport,
                                       reportsHeaderData,
                                       "FNPDashBoardViewModel"
                                   );

                                reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                break;
                            case "SNRFailedParametersDialogContext":
                                // Dialog contexts keep the request their caller built and only add
                                // the header data and the output path. A null request gets no
                                // service, so no report and no message appear, even though the
                                // message text is prepared.
                                if (request != null)
                                {
                                    request.Data = reportsHeaderData;
                                    request.OutputPath = saveFileDialog.FileName;
                                    reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                }
                                // REPORT_SAVE_SUCCESS is formatted with the bare file name as the
                                // first argument and the full path as the second.
                                message = string.Format(Application.Current.Resources["REPORT_SAVE_SUCCESS"].ToString(), Path.GetFileNameWithoutExtension(saveFileDialog?.FileName), saveFileDialog.FileName);
                                messageType = MessageType.Success;
                                // Only this screen renames the dialog's Yes button to the Continue
                                // resource text.
                                overrideButton = true;
                                buttonOverrideText = Application.Current.Resources["UI.DialogOptions.Continue"] as string;
                                break;
                            case "CreateImageFailedParamDialogContext":
                                if (request != null)
                                {
                                    request.Data = reportsHeaderData;
                                    request.OutputPath = saveFileDialog.FileName;
                                    reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                }
                                message = string.Format(Application.Current.Resources["REPORT_SAVE_SUCCESS"].ToString(), Path.GetFileNameWithoutExtension(saveFileDialog?.FileName), saveFileDialog.FileName);
                                messageType = MessageType.Success;
                                break;
                            case "TemplateTransferFailedDialogContext":
                                if (request != null)
                                {
                                    request.Data = reportsHeaderData;
                                    request.OutputPath = saveFileDialog.FileName;
                                    reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                }
                                message = string.Format(Application.Current.Resources["REPORT_SAVE_SUCCESS"].ToString(), Path.GetFileNameWithoutExtension(saveFileDialog?.FileName), saveFileDialog.FileName);
                                messageType = MessageType.Success;
                                break;
                            default:
                                reportGeneratorService = null;
                                break;
                        }

                        break;
                    case ".xlsx":
                        // Only the faults screen yields a service here; a name ending in .xlsx
                        // typed for any other screen produces nothing.
                        switch (viewModelType)
                        {
                            case "FaultsDashBoardViewModel":
                                request = new ReportGenerationRequest(
                                    saveFileDialog.FileName,
                                    new List<ReportTableSection> { new ReportTableSection(csvDataTable) },
                                    ReportType.excelReport,
                                    reportsHeaderData,
                                    "FaultsDashBoardViewModel"
                                );
                                reportGeneratorService = DiagnosticAPIs.Instance.ReportService.GetReportGeneratorService(request);
                                break;
                            default:
                                reportGeneratorService = null;
                                break;
                        }
                        // This message is set for every .xlsx case but is shown only when a
                        // service was created.
                        message = Application.Current.Resources["XLSFileCreated"].ToString();
                        break;
                    default:
                        reportGeneratorService = null;
                        break;
                }
                // The result dialog is created only after Generate returns.
                if (reportGeneratorService != null)
                {
                    reportGeneratorService.Generate(request);
                    ZenvivanDialogContextViewModel dialogContext = new ZenvivanDialogContextViewModel(message, messageType, selectionOption, defaultDialogResult);
                    if (overrideButton)
                    {
                        // The Yes result keeps its meaning; only the text shown on its button
                        // changes.
                        dialogContext.OverrideButtonDisplayText(DialogResult.Yes, buttonOverrideText);
                    }
                    dialogContext.DialogTitle = Application.Current.Resources["SYSTEMMESSAGE"].ToString();
                    ZenvivanDialogService dialogService = new ZenvivanDialogService();
                    dialogService.CreateDialog(dialogContext).ShowDialog();
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info, "Exiting ", _className, methodName), LogLevel.Info);
        }
    }
}
