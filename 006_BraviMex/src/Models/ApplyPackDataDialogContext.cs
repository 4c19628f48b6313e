/*
 * Applies parameter values from a password-protected archive file to one selected node. The
 * constructor turns the data service's cached nodes into rows and sets up one command, which can
 * run only when a detected node is selected and a dialog service was found. The command asks for a
 * file and shows a busy dialog. A background task then picks a migration parameter set from the
 * node's metadata version, extracts the archive, reads its first entry as an XML DataSet and
 * writes each matching numeric parameter. Results go into two dictionaries, and any non-success
 * error code is raised through ErrorOccurred after the task ends.
 */
using Applications.Core;
using Applications.Core.DataModel;
using Ionic.Zip;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using BraviMex.Extensions;
using BraviMex.Services;
using Common;
using Common.Models;
using Common.Exceptions;
using BaseServices.Models;
using IOPath = System.IO.Path;
using System.ComponentModel;

namespace BraviMex.Models
{
    /// <summary>
    /// Dialog context holding the node rows, the selected row, the per-parameter write results and
    /// the command that applies the archive.
    /// </summary>
    public class ApplyPackDataDialogContext : DialogContext
    {
        /// <summary>
        /// A null data service gives an empty row list instead of an exception; the other
        /// collections are created empty here and filled only by the command.
        /// </summary>
        internal ApplyPackDataDialogContext(BP74EDataService dataService, IMetadataService metadataService)
        {
            _compName = nameof(ApplyPackDataDialogContext);
            bp74EDataService = dataService;
            _metadataService = metadataService;
            // If the locator has no dialog service, _dialogService stays null and
            // CanExecutePackData returns false, so the command can never run.
            ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out _dialogService);
            _columnBindingMetadatas = new List<ColumnBindingMetadata>();
            // ColumnBindings is a read-only view over a list that this class never adds to, so it
            // stays empty.
            ColumnBindings = _columnBindingMetadatas.AsReadOnly();
            // Rows are taken once from NodesCache at construction; nodes added to the cache later
            // do not appear here.
            _BP74ENodeRows = new ObservableCollection<BP74ENodeRow>((dataService?.NodesCache.Values ?? Enumerable.Empty<BP74ENode>()).Select(n => new BP74ENodeRow { Node = n }));
            Rows = new ReadOnlyObservableCollection<BP74ENodeRow>(_BP74ENodeRows);
            _parametersFailedToWrite = new ObservableDictionary<string, object>();
            _parametersWrittenSuccessfully = new ObservableDictionary<string, object>();
            // The same CanExecutePackData predicate is checked again inside the execute method, so
            // a direct call with no valid selection does nothing.
            ApplyPackDataCommand = new RelayCommandBase<object>(Execute_ApplyPackDataCommand, CanExecutePackData);
        }

        #region fields

        private readonly string _compName;
        /// <summary>
        /// Raised once per command run, after the background work finishes, and only when the run
        /// ended with a non-success code.
        /// </summary>
        public event EventHandler<DiagnosticErrorCodes> ErrorOccurred;

        private string _fileName;

        private readonly BP74EDataService bp74EDataService;
        private readonly IDialogService _dialogService;
        private readonly IMetadataService _metadataService;
        private IReadOnlyCollection<ColumnBindingMetadata> _columnBindingMetadataCollection;
        private readonly List<ColumnBindingMetadata> _columnBindingMetadatas;
        private readonly ObservableCollection<BP74ENodeRow> _BP74ENodeRows;
        private ReadOnlyObservableCollection<BP74ENodeRow> _readOnlyBP74ENodeRowsCollection;
        private BP74ENodeRow _selectedBP74ENodeRow;
        /// <summary>
        /// Keyed by parameter display name; holds the display value of each parameter whose write
        /// returned false.
        /// </summary>
        private readonly ObservableDictionary<string, object> _parametersFailedToWrite;
        /// <summary>
        /// Keyed by parameter display name; holds the display value of each parameter whose write
        /// returned true.
        /// </summary>
        private readonly ObservableDictionary<string, object> _parametersWrittenSuccessfully;
        private IRelayCommand<object> _applyPackDataCommand;
        #endregion

        #region properties

        /// <summary>
        /// Holds only the file name and extension of the last chosen archive, not its full path;
        /// set from inside the background task.
        /// </summary>
        public string FileName
        {
            get { return _fileName; }
            private set { _fileName = value; }
        }

        public IReadOnlyCollection<ColumnBindingMetadata> ColumnBindings
        {
            get { return _columnBindingMetadataCollection; }
            private set { _columnBindingMetadataCollection = value; }
        }

        public ReadOnlyObservableCollection<BP74ENodeRow> Rows
        {
            get { return _readOnlyBP74ENodeRowsCollection; }
            private set { _readOnlyBP74ENodeRowsCollection = value; }
        }

        /// <summary>
        /// Changing the selection changes what CanExecutePackData returns, since that check depends
        /// entirely on this row.
        /// </summary>
        public BP74ENodeRow SelectedRow
        {
            get { return _selectedBP74ENodeRow; }
            set
            {
                // The message string records the old and new row values, for example "[rowA] to
                // [rowB]".
                SetPropertyValue(ref _selectedBP74ENodeRow, value, true, $"[{_selectedBP74ENodeRow}] to [{value}]");
            }
        }

        /// <summary>
        /// Callers get a read-only view of the dictionary the command writes to.
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersFailedToWrite => _parametersFailedToWrite;

        public IReadOnlyDictionary<string, object> ParametersWrittenSuccessfully => _parametersWrittenSuccessfully;

        public IRelayCommand<object> ApplyPackDataCommand
        {
            get { return _applyPackDataCommand; }
            private set { _applyPackDataCommand = value; }
        }

        #endregion

        #region commands

        /// <summary>
        /// All four checks must pass: a row is selected, its node was detected, the node exists,
        /// and a dialog service is available.
        /// </summary>
        private bool CanExecutePackData(object arg)
        {
            return SelectedRow != null && SelectedRow.IsNodeDetected && SelectedRow.Node != null && _dialogService != null;
        }
        /// <summary>
        /// Runs on the UI thread up to the busy dialog, then moves the file work onto a task.
        /// errorCode is a local that the task's lambda captures and changes, and it is read again
        /// only after the task is awaited.
        /// </summary>
        private async void Execute_ApplyPackDataCommand(object commandParameter)
        {
            var errorCode = DiagnosticErrorCodes.success;
            var methodName = nameof(Execute_ApplyPackDataCommand);
            try
            {
                // Builds the trace entry only when trace logging is on, so argument formatting is
                // skipped otherwise.
                if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
                {
                    var arguments = new List<Argument>{
                                new Argument { Name = $"{nameof(commandParameter)}", Value = commandParameter, Type = $"{commandParameter.GetUnderlyingTypeFullName()}" },
                };
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", _compName, methodName, arguments), LogLevel.Trace);
                }
                errorCode = DiagnosticErrorCodes.success;

                // Re-checks the same predicate the command uses, because the selection or dialog
                // service may have changed since the command was enabled.
                if (!CanExecutePackData(commandParameter) )
                {
                    // no need to execute as the command wont execute in the given situation
                }
                else
                {
                    // Only existing files that pass the archive extension filter can be picked,
                    // starting from the user's desktop folder.
                    var openFileDlgCtx = new FileDialogContext { FileDialogType = FileDialogType.OpenFileDialog, CheckFileExists = true, FileMode = DialogFileMode.Open, Filter = DialogKeys.PackCalFileExtensionFilter, InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) };
                    var result = _dialogService.CreateDialog(openFileDlgCtx).ShowDialog();
                    // Any result other than OK, such as a cancelled picker, ends the command with
                    // errorCode still success.
                    if (DialogResult.OK == result)
                    {
                        var busyMsg = _metadataService.TranslationMetadata.Get(TranslationConstants.BusyMessages.CreatingPackCalFile, TargetMetadataType.UI);
                        var dlgContext = new DialogContext(busyMsg, MessageType.None, ResultSelectionOptions.None, DialogResult.None)
                        {
                            IsProgressIndeterminate = true,
                            ShowProgress = true
                        };
                        // The busy dialog is created here but shown only after the task has
                        // started, so the work runs while it is open.
                        var closeButtonBusyDialog = _dialogService.CreateDialog(dlgContext);
                        // Every path through this task reaches the finally block, which sets the
                        // busy dialog's Result to OK. Exceptions thrown inside are logged and
                        // turned into the malformed-package error code rather than escaping.
                        var cmdTask = Task.Run(async () =>
                        {
                            try
                            {
                                #region get metadata parameters
                                IParameter metadataVersion = null;
                                // A cached version parameter is used first; the data service is
                                // read only when the cache has no entry for it.
                                if (!SelectedRow.Node.ParametersCache.TryGetValue(MetadataConstants.SidebandMetadataVersion.Id, out metadataVersion))
                                {
                                    metadataVersion = bp74EDataService.Read(MetadataConstants.SidebandMetadataVersion.Id, SelectedRow.Node.Id, ReadWriteFlags.Semantic);
                                }

                                // If no version parameter can be found, nothing is extracted or
                                // written, errorCode stays success and only the finally block
                                // runs.
                                if (null != metadataVersion)
                                {
                                    // A display value that is not a valid version string throws
                                    // here and goes to the outer catch.
                                    Version ver = new Version(metadataVersion.DisplayValue);
                                    byte dataMigrationVersion = 0;
                                    // The major version picks the migration set. For example,
                                    // "8.1.0" has major 8 and selects SyleZa_6_9. Majors 9 and
                                    // above map to SyleZa_8_5_1, and majors below 7 leave the
                                    // value at 0.
                                    switch (ver.Major)
                                    {
                                        case 7:
                                            {
                                                dataMigrationVersion = (byte)PMUMigrationVersion.SyleZa_6_2;
                                            }
                                            break;
                                        case 8:
                                            {
                                                dataMigrationVersion = (byte)PMUMigrationVersion.SyleZa_6_9;
                                            }
                                            break;
                                        case 9:
                                            {
                                                dataMigrationVersion = (byte)PMUMigrationVersion.SyleZa_8_5_1;
                                            }
                                            break;
                                    }
                                    if (9 < ver.Major)
                                    {
                                        dataMigrationVersion = (byte)PMUMigrationVersion.SyleZa_8_5_1;
                                    }
                                    // The returned list decides which rows from the file are
                                    // applied; a null result sends control to the corrupt-data
                                    // branch below.
                                    var pmuDataMigrationParameters = bp74EDataService.GetPMUDataMigrationParameters(dataMigrationVersion, SelectedRow.Node.Id);
                                    #endregion
                                    _fileName = IOPath.GetFileName(openFileDlgCtx.FileName);

                                    var packcalFilePath = openFileDlgCtx.FileName;
                                    // Writing goes ahead only when migration parameters exist, the
                                    // file still exists and its extension matches in lower case,
                                    // so ".PACKCAL" style names are accepted.
                                    if (null != pmuDataMigrationParameters && System.IO.File.Exists(packcalFilePath) && FileExtensions.PackCal == IOPath.GetExtension(packcalFilePath).ToLower())
                                    {
                                        #region read packcal(zip) file and extract csv file
                                        var packCalDataFilePath = "";
                                        // GetTempPath already ends with a directory separator, so
                                        // appending the identifier gives a folder inside the temp
                                        // directory.
                                        string extractFolder = $"{Path.GetTempPath()}{Global.Guids.PssgMetadataMigrationDataFileExtractIdent}";
                                        try
                                        {
                                            // The archive is opened with UTF-8 entry names and a
                                            // fixed password. Existing files in the extract folder
                                            // are overwritten without prompting.
                                            using (ZipFile zip = new ZipFile(packcalFilePath, Encoding.UTF8))
                                            {
                                                zip.Password = Global.Guids.PssgMetadataMigrationDataFileZipKeyIdent;
                                                zip.ExtractAll(extractFolder, ExtractExistingFileAction.OverwriteSilently);
                                                // Only the first entry is used. An empty archive
                                                // leaves the path empty, File.Exists returns false,
                                                // and the method writes nothing without setting an
                                                // error code.
                                                if (zip.EntryFileNames.Count > 0)
                                                {
                                                    packCalDataFilePath = Path.Combine(extractFolder, zip.EntryFileNames.ElementAt(0));
                                                }
                                            }
                                            if (System.IO.File.Exists(packCalDataFilePath))
                                            {
                                                #region read and write data
                                                var dataset = new DataSet();
                                                // DTD processing is prohibited and no XmlResolver is
                                                // set, so the reader neither processes DTDs nor
                                                // fetches external resources while loading the
                                                // DataSet.
                                                using (var xmlReader = XmlReader.Create(packCalDataFilePath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                                                {
                                                    dataset.ReadXml(xmlReader);
                                                }

                                                // The file counts as valid only if it has the
                                                // migration table with its ID, value and Value1
                                                // columns; otherwise the corrupt-data error is
                                                // logged.
                                                if (
                                                    null != dataset &&
                                                    dataset.Tables.Contains(Global.Constants.PMUMigration.PmuMigrationDataSet) &&
                                                    dataset.Tables[Global.Constants.PMUMigration.PmuMigrationDataSet].Columns.Contains(Global.Constants.PMUMigration.PmuMigrationDataSetParameterIdColumn) &&
                                                    dataset.Tables[Global.Constants.PMUMigration.PmuMigrationDataSet].Columns.Contains(Global.Constants.PMUMigration.PmuMigrationDataSetParameterValueColumn) &&
                                                    dataset.Tables[Global.Constants.PMUMigration.PmuMigrationDataSet].Columns.Contains(Global.Constants.PMUMigration.PmuMigrationDataSetParameterValue1ColumnName)
                                                    )
                                                {
                                                    StringBuilder sbWriteFailedList = new StringBuilder();
                                                    StringBuilder sbWriteSuccessList = new StringBuilder();

                                                    MessageType msgType = MessageType.Information;
                                                    // Rows are handled in file order. A row whose ID
                                                    // matches no migration parameter, or whose parameter
                                                    // is not numeric, is skipped without being recorded.
                                                    foreach (DataRow row in dataset.Tables[Global.Constants.PMUMigration.PmuMigrationDataSet].Rows)
                                                    {
                                                        var paramID = row[Global.Constants.PMUMigration.PmuMigrationDataSetParameterIdColumn].ToString();
                                                        // Only the first migration parameter with a matching
                                                        // ID is used when IDs repeat.
                                                        var migrationParameter = pmuDataMigrationParameters.FirstOrDefault(e => e.Parameter.ID == paramID);
                                                        if (null != migrationParameter)
                                                        {
                                                            if (Global.Constants.DataType.Numeric == migrationParameter.AccessType)
                                                            {
                                                                // Value1 is split on the separator, empty pieces are
                                                                // dropped, and each piece is parsed as hex. For
                                                                // example, "0A", separator, "FF" gives bytes 10 and
                                                                // 255. An invalid or oversized piece throws, which
                                                                // ends the loop, but writes already made stay
                                                                // applied.
                                                                byte[] data = row[Global.Constants.PMUMigration.PmuMigrationDataSetParameterValue1ColumnName].ToString().Split(Global.Constants.PMUMigration.PmuMigrationDataSetParameterValue1ColumnValueSeperator.ToCharArray(), StringSplitOptions.RemoveEmptyEntries).Select(hex => Convert.ToByte(hex, 16)).ToArray();

                                                                // The write's boolean result alone decides which
                                                                // list and dictionary the parameter is added to.
                                                                if (bp74EDataService.Write(migrationParameter.Parameter.ID, SelectedRow.Node.Id, data, ReadWriteFlags.Semantic))
                                                                {
                                                                    sbWriteSuccessList.AppendLine($"{Global.Messages.ParameterName}{migrationParameter.Parameter.DisplayName}{Global.Messages.WriteParameterSuccess}");
                                                                    // Both dictionaries are keyed by display name, and
                                                                    // only the first entry for a name is kept. The
                                                                    // stored value is the parameter's DisplayValue, not
                                                                    // the bytes just written. The dialog's view model
                                                                    // clears both before each run of the command.
                                                                    if (!_parametersWrittenSuccessfully.ContainsKey(migrationParameter.Parameter.DisplayName))
                                                                    {
                                                                        _parametersWrittenSuccessfully.Add(migrationParameter.Parameter.DisplayName, migrationParameter.Parameter.DisplayValue);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    sbWriteFailedList.AppendLine($"{Global.Messages.ParameterName}{migrationParameter.Parameter.DisplayName}{Global.Messages.WriteParameterFailed}");
                                                                    if (!_parametersFailedToWrite.ContainsKey(migrationParameter.Parameter.DisplayName))
                                                                    {
                                                                        _parametersFailedToWrite.Add(migrationParameter.Parameter.DisplayName, migrationParameter.Parameter.DisplayValue);
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }

                                                    var content = new StringBuilder();

                                                    // The failure builder is only appended to when a
                                                    // write fails, so a length above two means at least
                                                    // one failure line with text was recorded.
                                                    if (2 < sbWriteFailedList.Length)
                                                    {
                                                        // On any failed write, this context's Result becomes
                                                        // Cancel, no confirmation is shown, and the error
                                                        // code is raised to listeners after the task ends.
                                                        Result = DialogResult.Cancel;
                                                        dlgContext.Result = DialogResult.OK;
                                                        errorCode = DiagnosticErrorCodes.failure_to_show_dialog_window__orphanedprocess_exception;
                                                    }
                                                    else
                                                    {
                                                        // Reached when no write failed, including when no
                                                        // row matched a parameter, so the "pack applied"
                                                        // message also appears when nothing was written.
                                                        msgType = MessageType.Information;
                                                        content.AppendLine(_metadataService.TranslationMetadata.Get(TranslationMetadata.PackApplied, TargetMetadataType.UI));
                                                        dlgContext.Result = DialogResult.OK;
                                                        var dialog = new DialogContext(content.ToString(), msgType, ResultSelectionOptions.CancelOnly, DialogResult.OK);
                                                        // This confirmation dialog is created and shown from
                                                        // the background task, not from the UI thread.
                                                        _dialogService.CreateDialog(dialog).ShowDialog();
                                                    }
                                                }
                                                else
                                                {
                                                    // A missing table or column is logged as corrupt
                                                    // data, and the busy dialog's Result is set to OK.
                                                    dlgContext.Result = DialogResult.OK;
                                                    errorCode = DiagnosticErrorCodes.failure_to_parse_with_extractor__stream_exception;
                                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Global.Messages.PmuDataMigrationDataSetCorrupt, _compName, methodName), LogLevel.Error);
                                                }
                                                #endregion
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // Extraction, XML parsing or hex parsing failures land
                                            // here and are reported as a malformed package.
                                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Global.Exceptions.CloneParamsPackcalFileExceptionMsg, _compName, methodName, null, null, ex), LogLevel.Error);
                                            dlgContext.Result = DialogResult.OK;
                                            errorCode = DiagnosticErrorCodes.failure_to_parse_with_extractor__malformedpackageexception;
                                        }
                                        #endregion
                                    }
                                    else
                                    {
                                        // Reached when migration parameters are missing, the file
                                        // has vanished or the extension does not match; all three
                                        // cases get the same corrupt-data error.
                                        dlgContext.Result = DialogResult.OK;
                                        errorCode = DiagnosticErrorCodes.failure_to_parse_with_extractor__stream_exception;
                                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Global.Messages.PmuDataMigrationDataSetCorrupt, _compName, methodName), LogLevel.Error);
                                    }
                                }
                                // Short delay at the end of the task body, before the finally
                                // block sets the busy dialog's Result.
                                await Task.Delay(10);
                            }
                            catch (Exception ex)
                            {
                                // Catches failures from outside the archive block, such as version
                                // lookup or parsing, using the same error code as the inner catch.
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Global.Exceptions.CloneParamsPackcalFileExceptionMsg, _compName, methodName, null, null, ex), LogLevel.Error);
                                dlgContext.Result = DialogResult.OK;
                                errorCode = DiagnosticErrorCodes.failure_to_parse_with_extractor__malformedpackageexception;
                            }
                            finally
                            {
                                // Sets Result to OK on every path, including when no version
                                // parameter was found and no other branch set it.
                                dlgContext.Result = DialogResult.OK;
                            }
                        });

                        // The task is already running when the busy dialog is shown; the command
                        // awaits the task only after ShowDialog returns.
                        closeButtonBusyDialog.ShowDialog();
                        await cmdTask;
                    }
                }
            }
            catch (UnauthorizedAccessException unAuthEx)
            {
                // Only UnauthorizedAccessException is caught at this level. Exceptions inside the
                // task are handled inside it.
                errorCode = DiagnosticErrorCodes.failure_to_authenticate_cyclic_redundancy_check;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error occurred when applying cached parameters, exceptions: ", _compName, methodName, null, null, unAuthEx), LogLevel.Error);
            }

            // Listeners hear about a run only when it failed; successful and cancelled runs raise
            // nothing.
            if (DiagnosticErrorCodes.success != errorCode)
            {
                ErrorOccurred?.Invoke(this, errorCode);
            }
            // This closing trace line is written on every path that reaches the end of the method,
            // including failed runs.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "", _compName, methodName), LogLevel.Trace);
        }
        #endregion
    }
}
