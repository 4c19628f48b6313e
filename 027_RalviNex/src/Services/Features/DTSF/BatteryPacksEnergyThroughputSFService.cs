/*
 * Reads a battery-pack status parameter from the locomotive hardware and turns its nested raw
 * value into numbered grid rows. On a start/stop request it writes those rows to a CSV file, under
 * a block of identifying header lines, in a folder the user picks. The base DTSF service drives
 * the flow through the overridden hooks. PopulateGridInput refills the shared items list through
 * BuildGridInputItems and AddParameterDataToGridItem. StartStopTest later reads that same list, so
 * a file is written only after the grid has been populated with at least one row.
 * PopulateMonitorSection reads the same parameter again and either defers to the base monitors or
 * adds an empty read-only section carrying an error message.
 */
using EltaNia.Models.Feature;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Models.Metadata;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;


namespace RalviNex.Services.Features.DTSF
{
    /// <summary>
    /// Overrides the grid, monitor, start/stop and precondition hooks of the base DTSF service, and
    /// keeps the built rows in a field between calls.
    /// </summary>
    public class BatteryPacksEnergyThroughputSFService : OTISDTSFService
    {
        /// <summary>
        /// Component label passed to every log call in this class; it is set once in the
        /// constructor.
        /// </summary>
        private string FunctionName;
        /// <summary>
        /// Rows shared by grid building and CSV export; the same list instance is handed to the
        /// grid input, so the grid and the file see identical rows.
        /// </summary>
        private readonly List<GridItem> items;
        /// <summary>
        /// Parameter path read both when building grid rows and when deciding how to populate the
        /// monitor section.
        /// </summary>
        public string Battery_Pack_Status_Enable;
        /// <summary>
        /// Resolved once in the constructor and only set when the service locator can supply an
        /// instance; GetCompleteFilePath uses it for the folder picker.
        /// </summary>
        private IDialogService dialogService;
        /// <summary>
        /// Holds the outcome of the most recent folder dialog opened by GetCompleteFilePath.
        /// </summary>
        private DialogResult dialogResult;
        public IDialog dialog;

        /// <summary>
        /// TryGetInstance lets construction finish with the dialog service left unset when none is
        /// registered; items starts empty until the grid is populated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public BatteryPacksEnergyThroughputSFService(string featureId, IDataService dataService, IMetadataService metadataService) : base(featureId, dataService, metadataService)
        {
            Battery_Pack_Status_Enable = "Locomotive_Bundle.Locomotive_AC_P_S1_Battery_Index.Battery_Pack_Status_Enable";
            FunctionName = "BatteryPacksFaultSFService";
            if (ApplicationContext.ServiceLocator.TryGetInstance(out IDialogService service))
            {
                dialogService = service;
            }
            items = new List<GridItem>();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFInput PopulateGridInput(DTSFInputMetadata inputMetadata)
        {
            string methodName = "PopulateGridInput";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> { new Argument { Name = "inputMetadata", Value = inputMetadata, Type = "DTSFInputMetadata" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments, null, null));
            }

            // Rows are only built when the base returns grid input; for any other input type the
            // base is called a second time and that result is returned unchanged.
            if (base.PopulateGridInput(inputMetadata) is DTSFGRidInput gridInput)
            {
                BuildGridInputItems(gridInput);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "DTSFInput", Value = gridInput }, null));
                return gridInput;
            }

            var result = base.PopulateGridInput(inputMetadata);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "DTSFInput", Value = result }, null));
            return result;
        }
        /// <summary>
        /// Refills items from a fresh hardware read and binds grid columns to GridItem properties
        /// by matching each column's translated display name.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BuildGridInputItems(DTSFGRidInput input)
        {
            string methodName = "BuildGridInputItems";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> { new Argument { Name = "input", Value = input, Type = "DTSFInput" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments, null, null));
            }

            // Clearing first means a failed read leaves the grid empty, which in turn makes
            // StartStopTest return the abort result.
            items.Clear();
            var parameter = _dataService.Read(Battery_Pack_Status_Enable, ReadWriteFlags.ReadInHardware);
            if (parameter != null && parameter.ReadStatus.Status == Status.Success)
            {               
                AddParameterDataToGridItem(parameter);
            }           
            foreach (var column in input.Columns)
            {
                // Matching uses the current translation of each label, so a column named with the
                // translated "Count" binds to "id"; columns matching none of the three labels keep
                // their existing binding.
                if (column.Name == _metadataService.TranslationMetadata.Get("Count", TargetMetadataType.Display))
                {
                    column.BindingPropertyName = "id";
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("Item", TargetMetadataType.Display))
                {
                    column.BindingPropertyName = "Name";
                }
                else if (column.Name == _metadataService.TranslationMetadata.Get("Value", TargetMetadataType.Display))
                {
                    column.BindingPropertyName = "Value";
                }
            }
            // The list reference itself is assigned, so later changes to items are visible through
            // input.Items.
            input.Items = items;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName));
        }
        /// <summary>
        /// Turns each two-part raw element into one row, with part 0 as the name and part 1 as the
        /// value, numbered from 1. Example: elements [[A,5],[B,7,x],[C,9]] give rows (1,A,5) and
        /// (2,C,9); the three-part element is skipped without advancing the counter, so ids stay
        /// consecutive.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddParameterDataToGridItem(IParameter parameter)
        {
            string methodName = "AddParameterDataToGridItem";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "IParameter" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments));
            }
            var rawValue = parameter.RawValue;
            var srNo = 1;
            // If the raw value or its element list is null, no rows are added and items stays
            // empty.
            if (rawValue != null && rawValue.Elements != null)
            {
                string unitMnemonic = null; 
                // One unit applies to every row; it comes from the second sub-element of the first
                // property element and is only read when that element has at least two
                // sub-elements.
                if (parameter?.Properties?.Elements != null && parameter.Properties.Elements.Count > 0)
                {
                    if (parameter.Properties.Elements[0]?.Elements?.Count > 1)
                    {
                        unitMnemonic = parameter.Properties.Elements[0].Elements[1].UnitMnemonic;
                    }
                }
                foreach(var item in rawValue.Elements)
                {
                    if (item.Elements.Count == 2)
                    {
                        var gridItem = new GridItem();
                        gridItem.Id = srNo.ToString();
                        gridItem.Name = item.Elements[0].Value.ToString();
                        gridItem.Value = item.Elements[1].Value.ToString();
                        // With no unit mnemonic, Unit is left unset rather than translated.
                        if (!string.IsNullOrEmpty(unitMnemonic))
                        {
                            gridItem.Unit = _metadataService.UnitTranslationMetadata.Get(unitMnemonic, TargetMetadataType.Display);
                        }
                        // items is cleared each time the grid is built, so these rows replace any
                        // from an earlier population in both the grid and the CSV.
                        items.Add(gridItem);
                        srNo++;
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName));
        }
        /// <summary>
        /// The start/stop action only exports the current rows to CSV. With no rows, with a
        /// cancelled folder choice, or after any exception, it returns the same failure result with
        /// the translated "Test Aborted by User" text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override DTSFResult StartStopTest(DTSFInput input)
        {
            string methodName = "StartStopTest";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> { new Argument { Name = "input", Value = input, Type = "DTSFInput" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments));
            }
            try
            {                
                if (items.Count> 0)
                {
                    // An empty serial number still yields a file name, for example
                    // "BatteryPackEnergyThroughput--yyyy-MM-dd-hh-mm-ss.csv" with the two hyphens
                    // adjacent.
                    var engineSrNo = GetEngineSerialNumber();
                    var defaultVideoFileName = GetUniqueFilename(engineSrNo);
                    var videoFilepath = GetCompleteFilePath(defaultVideoFileName);
                    // An empty path comes back when the dialog result is Cancel or anything other
                    // than Ok.
                    if (string.IsNullOrEmpty(videoFilepath))
                    {
                        var cancelledResult = new DTSFResult()
                        {
                            Success = false,
                            ErrorDesc = _metadataService.TranslationMetadata.Get("Test Aborted by User", TargetMetadataType.Display)
                        };
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "DTSFResult", Value = cancelledResult }));
                        return cancelledResult;
                    }
                    var csvContent = BuildCsvContent(engineSrNo);
                    // File.WriteAllText replaces any existing file at that path; an IO failure
                    // here is caught below and reported as the abort result.
                    File.WriteAllText(videoFilepath, csvContent.ToString(), Encoding.UTF8);
                    // The confirmation is shown only after the write has succeeded.
                    ShowSavedResultDialog(videoFilepath);
                    var result = new DTSFResult { Success = true };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "DTSFResult", Value = result }));
                    return result;
                   
                }
            }
            catch (Exception ex)
            {
                // The exception is logged at WARN, and control falls through to the shared abort
                // result below.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, "Exception", FunctionName, methodName, null, null, ex));
            }
            var abortResult = new DTSFResult
            {
                Success = false,
                ErrorDesc = _metadataService.TranslationMetadata.Get("Test Aborted by User", TargetMetadataType.Display)
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.WARN, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "DTSFResult", Value = abortResult }));
            return abortResult;
        }

        /// <summary>
        /// Shows the base monitors only when the status read succeeds and its raw value converts to
        /// a non-zero integer. A failed read, a zero value or a null raw value, which
        /// Convert.ToInt32 maps to 0, instead adds an empty read-only section with an error
        /// message.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void PopulateMonitorSection(DTSFSectionMetadata sectionMetadata)
        {
            string methodName = "PopulateMonitorSection";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> { new Argument { Name = "sectionMetadata", Value = sectionMetadata, Type = nameof(DTSFSectionMetadata) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments));
            }
            var parameter = _dataService.Read(Battery_Pack_Status_Enable, ReadWriteFlags.ReadInHardware);
            if (parameter != null && parameter.ReadStatus.Status == Status.Success && Convert.ToInt32(parameter.RawValue.Value) != 0)
            {
                base.PopulateMonitorSection(sectionMetadata);
            }
            else
            {
                
                // DisplayOrder 3 fixes where this placeholder section appears among the feature's
                // sections.
                var section = new DTSFMonitorSection { Type = DTSFFeatureSectionType.Monitor, DisplayOrder=3};
                section.Monitors = new ObservableCollection<IParameter>();
                section.IsReadOnly = true; 
                section.Message = new Message(_metadataService.TranslationMetadata.Get("No Monitoring Parameter", TargetMetadataType.Display), MessageType.Error);
                _feature.Sections.Add(section);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName));
        }

        /// <summary>
        /// Stopping monitoring is the only shutdown work done here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Shutdown()
        {
            StopMonitoring();
        }
        /// <summary>
        /// Starting monitoring is the only startup work done here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Startup()
        {
            StartMonitoring();
        }
        /// <summary>
        /// Reads the consist serial number from cache first, then hardware; returns an empty string
        /// when the read is null or unsuccessful.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetEngineSerialNumber()
        {            
            var serialNumber = _dataService.Read("Locomotive_Bundle.Locomotive_Unit.Consist_SerialNumber", ReadWriteFlags.CachedFirstThenHardware |ReadWriteFlags.LocoReadAll);
            if (serialNumber == null || serialNumber.ReadStatus.Status != Status.Success)
            {
                return string.Empty;
            }
            return serialNumber.DisplayValue;
        }
        /// <summary>
        /// Builds the export name from the serial number and the current local date and time. The
        /// time uses a TimeSpan custom format, where literal hyphens must be escaped, so 14:05:09
        /// becomes "14-05-09" and hh runs 00–23.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetUniqueFilename(string engineSrNo)
        {
            var date = DateTime.Now.ToString("yyyy-MM-dd");
            var time = DateTime.Now.TimeOfDay.ToString("hh\\-mm\\-ss");
            return "BatteryPackEnergyThroughput-" + engineSrNo + "-" + date + "-" + time + ".csv";

        }
        /// <summary>
        /// Returning true means the base never blocks the start on a precondition for this feature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override bool CheckStartPrecondition()
        {
            return true;
        }

        /// <summary>
        /// Opens a save-folder dialog starting under the application-data
        /// ThrottleControl\DTSFResult folder. On Ok it combines the chosen folder with the file
        /// name; on any other result it returns an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetCompleteFilePath(String fileName)
        {
            string methodName = "GetCompleteFilePath";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> { new Argument { Name = "fileName", Value = fileName, Type = "String" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments));
            }
            var completeFileName = string.Empty;
            var context = new FolderDialogContext()
            {
                FolderDialogType = Applications.Core.FolderDialogType.Save,
                Message = _metadataService.TranslationMetadata.Get("Choose output saving folder", TargetMetadataType.Display),
                InitialDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ThrottleControl", "DTSFResult")
            };
            dialog = dialogService.CreateDialog(context);
            dialogResult = dialog.ShowDialog();
            if (dialogResult == Applications.Core.DialogResult.Ok)
            {
                // Called with the selected folder itself, so the helper checks and creates that
                // folder's parent directory.
                createOutputLoggingFolder(context.SelectedPath);
                completeFileName = Path.Combine(context.SelectedPath, fileName);
            }
            else if (dialogResult == Applications.Core.DialogResult.Cancel)
            {
                completeFileName = string.Empty;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "String", Value = completeFileName }));
            return completeFileName;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void createOutputLoggingFolder(string path)
        {
            // GetDirectoryName strips the last path segment, so the parent of the given path is
            // the one created when absent.
            var directoryPath = Path.GetDirectoryName(path);
            if (!Directory.Exists(directoryPath))
            {
                Directory.CreateDirectory(directoryPath);
            }
        }

        /// <summary>
        /// Builds the CSV in a fixed order: the title line, then Date, Time, EngineSrNo and
        /// optional AAR, road and personnel lines. A blank line and a header row follow, then one
        /// "Name,Value" line per item; ids and units are not written.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private StringBuilder BuildCsvContent(string engineSrNo)
        {
            string methodName = "BuildCsvContent";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                var arguments = new List<Argument> { new Argument { Name = "engineSrNo", Value = engineSrNo, Type = "String" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Entry, FunctionName, methodName, arguments));
            }
            var csvContent = new StringBuilder();
            csvContent.AppendLine(_metadataService.TranslationMetadata.Get("BatteryPackEnergyThroughput", TargetMetadataType.Display));
            csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("Date", TargetMetadataType.Display)},{DateTime.Now.ToString("yyyy-MM-dd")}");
            // The default TimeSpan format is used here, so the time can carry fractional seconds,
            // for example 14:05:09.1234567, unlike the file name.
            var testTime = DateTime.Now.TimeOfDay.ToString();
            csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("Time", TargetMetadataType.Display)},{testTime}");
            csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("EngineSrNo", TargetMetadataType.Display)},{engineSrNo}");
            var locomotiveAARNumber = this.GetLocomotiveAARNumber();
            // Each optional identity line is omitted entirely when its lookup returns an empty
            // string.
            if (!string.IsNullOrEmpty(locomotiveAARNumber))
            {
                csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("Loco AAR Num", TargetMetadataType.Display)},{locomotiveAARNumber}");
            }
            var locomotiveRoadNumber = this.GetLocomotiveRoadNumber();
            if (!string.IsNullOrEmpty(locomotiveRoadNumber))
            {
                csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("Loco Road Num", TargetMetadataType.Display)},{locomotiveRoadNumber}");
            }
            var personnelId = this.GetPersonnelId();
            if (!string.IsNullOrEmpty(personnelId))
            {
                csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("Personnel ID", TargetMetadataType.Display)},{personnelId}");
            }
            csvContent.AppendLine();
            csvContent.AppendLine($"{_metadataService.TranslationMetadata.Get("Id", TargetMetadataType.Display)},{_metadataService.TranslationMetadata.Get("Value", TargetMetadataType.Display)}");
            // Rows are written in items order, which is the order they were added from the raw
            // value.
            foreach (var item in items)
            {
                var line = $"{item.Name},{item.Value}";
                csvContent.AppendLine(line);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogTextConstants.Exit, FunctionName, methodName, null, new ReturnValue { Type = "String", Value = csvContent }));
            return csvContent;
        }
        /// <summary>
        /// Returns the consist AAR id display value, or an empty string when the read is null or
        /// unsuccessful.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLocomotiveAARNumber()
        {
            var parameter = _dataService.Read("Locomotive_Bundle.Locomotive_Unit.Consist_AAR_Id", ReadWriteFlags.CachedFirstThenHardware | ReadWriteFlags.LocoReadAll);
            if (parameter == null || parameter.ReadStatus.Status != Status.Success)
            {
                return string.Empty;
            }
            return parameter.DisplayValue;
        }
        /// <summary>
        /// Returns an empty string only when the read returns null; otherwise the display value is
        /// used as returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLocomotiveRoadNumber()
        {
            var parameter = _dataService.Read("Locomotive_Bundle.Locomotive_Unit.Consist_Road_Id", ReadWriteFlags.CachedFirstThenHardware | ReadWriteFlags.LocoReadAll);
            if (parameter == null)
            {
                return string.Empty;
            }
            return parameter.DisplayValue;
        }
        /// <summary>
        /// Returns the head employee id display value, or an empty string when the read is null or
        /// unsuccessful.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetPersonnelId()
        {
            var parameter = _dataService.Read("sys.HeadEmployeeId", ReadWriteFlags.CachedFirstThenHardware | ReadWriteFlags.LocoReadAll);
            if (parameter == null || parameter.ReadStatus.Status != Status.Success)
            {
                return string.Empty;
            }
            return parameter.DisplayValue;
        }

        /// <summary>
        /// Resolves the dialog service again through GetInstance and shows an information message
        /// with the translated text, a newline and the saved path. It uses Show, not the ShowDialog
        /// call used by the folder picker.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowSavedResultDialog(string videoFilepath)
        {
            var dialogService = ApplicationContext.ServiceLocator.GetInstance<IDialogService>();          
            IDialogContext context = new DialogContext(string.Concat(_metadataService.TranslationMetadata.Get("Test Result saved in CSV file as", TargetMetadataType.Display), Environment.NewLine, videoFilepath), MessageType.Information, ResultSelectionOptions.Ok, DialogResult.Ok);
            context.Title = _metadataService.TranslationMetadata.Get("Saved Result", TargetMetadataType.Display);            
            dialogService.CreateDialog(context).Show();
        }

    }
}
