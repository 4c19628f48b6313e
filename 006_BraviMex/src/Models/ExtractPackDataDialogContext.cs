/*
 * Exports migration data for a selected, detected node into a password-protected zip archive and
 * reports the outcome. The constructor wraps the data service's cached nodes as rows, and the
 * command can run once a detected row with a node is selected and a dialog service was resolved.
 * Running the command asks for a save path. A background task then reads the node's version, maps
 * its major version to a migration version and reads each migration parameter while the node is
 * unlocked. Successful reads go into a template DataSet, which is written as XML to a temp file
 * and zipped to the chosen path while a progress dialog is shown. The task shares its error code
 * with the command through a captured local, which is raised through ErrorOccurred after the task
 * is awaited; per-parameter outcomes build up in the two read-only dictionaries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices;
using BaseServices.Models;
using Common;
using Common.Exceptions;
using Common.Models;
using BraviMex.Services;
using Ionic.Zip;
using MetadataServices.Metadata;

namespace BraviMex.Models
{
    /// <summary>
    /// Represents a ExtractPackDataDialogContext.
    /// </summary>
    public class ExtractPackDataDialogContext : DialogContext
    {
        /// <summary>
        /// A null dataService yields an empty row list rather than an exception, and a dialog
        /// service that is not found leaves dialogService null, which keeps the command disabled.
        /// </summary>
        internal ExtractPackDataDialogContext(BP74EDataService dataService, IMetadataService metadataService)
        {
            className = nameof(ExtractPackDataDialogContext);
            this.dataService = dataService;
            this.metadataService = metadataService;
            // TryGetInstance reports failure instead of throwing, so construction goes ahead
            // without a dialog service; CanExecute_ExtractPackDataCommand checks for that case.
            ApplicationContext.ServiceLocator.TryGetInstance<IDialogService>(out dialogService);
            columnBindings = new List<ColumnBindingMetadata>();
            // ColumnBindings is a read-only view over the private list, so anything later added to
            // columnBindings shows through it; the constructor leaves the list empty.
            ColumnBindings = columnBindings.AsReadOnly();
            // Rows are built once from a snapshot of NodesCache.Values at construction; nodes
            // cached later are not added here.
            rows = new ObservableCollection<BP74ENodeRow>((dataService?.NodesCache.Values ?? System.Linq.Enumerable.Empty<BP74ENode>()).Select(n => new BP74ENodeRow { Node = n }));
            Rows = new ReadOnlyObservableCollection<BP74ENodeRow>(rows);
            // Both dictionaries are filled by the export task and exposed read-only; nothing in
            // this class clears them, so entries stay across repeated exports.
            parametersFailedToRead = new ObservableDictionary<string, object>();
            parametersReadSuccessfully = new ObservableDictionary<string, object>();
            // The command is wired to the private execute and can-execute methods below;
            // CanExecute depends on SelectedRow and dialogService.
            ExtractPackDataCommand = new RelayCommandBase<object>(Execute_ExtractPackDataCommand, CanExecute_ExtractPackDataCommand);
        }

        #region --> Private Data Members <--

        private readonly string className;
        private readonly BP74EDataService dataService;
        private readonly IMetadataService metadataService;
        private readonly List<ColumnBindingMetadata> columnBindings;
        private readonly IDialogService dialogService;
        private readonly ObservableCollection<BP74ENodeRow> rows;
        /// <summary>
        /// Backing field for SelectedRow; the export reads the selected node through the property
        /// at each step.
        /// </summary>
        private BP74ENodeRow selectedRow;
        private readonly ObservableDictionary<string, object> parametersFailedToRead;
        private readonly ObservableDictionary<string, object> parametersReadSuccessfully;

        #endregion --> Private Data Members <--

        #region --> Public Data Members <--

        public IReadOnlyCollection<ColumnBindingMetadata> ColumnBindings { get; private set; }
        public ReadOnlyObservableCollection<BP74ENodeRow> Rows { get; private set; }

        /// <summary>
        /// Gets and sets SelectedRow.
        /// </summary>
        public BP74ENodeRow SelectedRow
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => selectedRow;
            // Assignments go through the base SetPropertyValue, which receives the backing field
            // by ref along with a name lookup and two flags.
            [MethodImpl(MethodImplOptions.NoInlining)]
            set => SetPropertyValue(ref selectedRow, value, true, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(8118), false);
        }

        /// <summary>
        /// Event raised to notify any subscribers of an error that occurred within this class.
        /// </summary>
        public event EventHandler<DiagnosticErrorCodes> ErrorOccurred;

        /// <summary>
        /// Gets parameters that failed to be read.
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersFailedToRead => parametersFailedToRead;

        /// <summary>
        /// Gets parameters successfully read.
        /// </summary>
        public IReadOnlyDictionary<string, object> ParametersReadSuccessfully => parametersReadSuccessfully;
        #endregion --> Public Data Members <--
        #region --> Commands <--

        public IRelayCommand<object> ExtractPackDataCommand { get; private set; }

        #endregion End Of Commands

        #region --> Private Command Methods <--

        /// <summary>
        /// All four conditions must hold: a selected row, a detected node on it, a non-null node
        /// and a resolved dialog service.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CanExecute_ExtractPackDataCommand(object e)
        {
            return null != SelectedRow && SelectedRow.IsNodeDetected && null != SelectedRow.Node
                && null != dialogService;
        }

        /// <summary>
        /// Runs on the calling thread up to the file dialog and then hands the device reads and
        /// file writing to Task.Run. It awaits that task, and only afterwards raises ErrorOccurred
        /// and writes the exit log.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private async void Execute_ExtractPackDataCommand(object commandParameter)
        {
            // methodName tags every log entry written by this method and by its background task.
            string methodName = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12578);

            // The entry log, with the command parameter as an argument, is built only when Info
            // level is enabled.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Info))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12096), Value = commandParameter,
                        Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12132) }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info,
                     j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(254), className, methodName, arguments, null, null),
                     LogLevel.Info);
            }

            // Starts as NoError; the background task may overwrite it, and it is read after the
            // task is awaited.
            DiagnosticErrorCodes errorCode = DiagnosticErrorCodes.NoError;

            try
            {
                // The conditions are checked again here because the command may be executed
                // without a prior CanExecute query.
                if (this.CanExecute_ExtractPackDataCommand(commandParameter))
                {
                    // Save dialog with overwrite mode, starting on the user's desktop; the chosen
                    // path is read back from FileName inside the task.
                    Applications.Core.FileDialogContext fileDialogContext =
                        new FileDialogContext
                        {
                            FileDialogType = FileDialogType.Save,
                            FileMode = DialogFileMode.Overwrite,
                            Filter = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12148),
                            InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop)
                        };

                    // Any result other than OK, such as a cancelled dialog, skips the whole export
                    // without setting an error code.
                    var fileDialogResult = dialogService.CreateDialog(fileDialogContext).ShowDialog();

                    // Check results.
                    if (DialogResult.OK == fileDialogResult)
                    {
                        // The progress text is taken from translation metadata by key.
                        string progressMessage = metadataService.TranslationMetadata.Get(
                            j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12642));

                        // The progress dialog has an indeterminate bar, no result buttons and an
                        // initial result of None; the task sets its Result when it ends.
                        DialogContext progressDialogContext = new
                            DialogContext(progressMessage, MessageType.None, ResultSelectionOptions.None,
                                DialogResult.None)
                            {
                                IsProgressIndeterminate = true,
                                ShowProgress = true
                            };

                        // The dialog is created here but shown only after the task has been
                        // started.
                        var progressDialog = dialogService.CreateDialog(progressDialogContext);

                        // Task.Run starts the work on the thread pool right away; the lambda
                        // writes to the outer errorCode local, which the caller reads after
                        // awaiting.
                        Task extractTask = Task.Run(async () =>
                        {
                            try
                            {
                                IParameter versionParameter = null;

                                // The cached version parameter is used first; only on a cache miss
                                // is it read from the node with IgnoreCache.
                                if (!SelectedRow.Node.ParametersCache.TryGetValue(
                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13036),
                                    out versionParameter))
                                {
                                    var readParameter = this.dataService.Read(
                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13036),
                                        SelectedRow.Node.Id, ReadWriteFlags.IgnoreCache);

                                    // A null read leaves versionParameter null, so the export is
                                    // skipped with no error code and the progress dialog still
                                    // finishes.
                                    if (null != readParameter)
                                        versionParameter = readParameter;
                                }

                                if (null != versionParameter)
                                {
                                    // Parses the display text, so "8.2.1" gives Major 8; text that
                                    // is not a valid version throws and ends in the task's catch
                                    // as ParameterioException.
                                    System.Version version = new System.Version(versionParameter.DisplayValue);
                                    byte migrationVersion = 0;

                                    // Major versions map as 7 to 4, 8 to 5 and 9 or above to 6, so
                                    // "10.0" gives 6; a major below 7, such as "6.3", leaves 0,
                                    // which is still passed on.
                                    switch (version.Major)
                                    {
                                        case 7:
                                            migrationVersion = 4;
                                            break;
                                        case 8:
                                            migrationVersion = 5;
                                            break;
                                        case 9:
                                            migrationVersion = 6;
                                            break;
                                        default:
                                            if (version.Major > 9)
                                                migrationVersion = 6;
                                            break;
                                    }

                                    // The migration version and node id pick the parameter list; a
                                    // null list skips the export with no error code.
                                    List<PMUDataMigrationParameter> migrationParameters =
                                        this.dataService.GetPMUDataMigrationParameters(migrationVersion,
                                            SelectedRow.Node.Id);

                                    if (null != migrationParameters)
                                    {
                                        // NewRow creates a row matching the header table's schema,
                                        // but the row stays detached until Rows.Add below.
                                        DataSet packMigrationData = this.dataService.GetPackMigrationTemplate();
                                        DataRow headerRow = packMigrationData.Tables[
                                            j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13522)].NewRow();
                                        headerRow[
                                            j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13550)] =
                                            SelectedRow.Node.Id;
                                        headerRow[
                                                j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13566)] =
                                            migrationVersion;
                                        // Version.ToString writes back the parsed components, so a
                                        // display value of "8.02" is stored as "8.2".
                                        headerRow[
                                                j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13588)] =
                                            version.ToString();
                                        // Stores the current UTC time as a tick count.
                                        headerRow[
                                            j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13612)] =
                                            DateTime.UtcNow.Ticks;
                                        headerRow[
                                            j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13634)] =
                                            AppSettingsHandler.Instance.CurrentSettings.AppConfiguration.UserName;
                                        // The header row is attached here, so the DataSet carries
                                        // one header row per export.
                                        packMigrationData.Tables[
                                            j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13522)].Rows.Add(headerRow);

                                        List<IParameter> readParameters =
                                            new List<IParameter>();

                                        // Keyed by parameter ID; a duplicate ID makes
                                        // Dictionary.Add throw, which leaves the loop, relocks the
                                        // node and ends in the task's catch as
                                        // ParameterioException with no file written.
                                        Dictionary<string, PMUDataMigrationParameter> readMigrationParameters =
                                            new Dictionary<string, PMUDataMigrationParameter>();

                                        // Each read outcome adds one line: a prefix, the display
                                        // name and a suffix, ended by AppendLine; the length of
                                        // failedParameters later decides the outcome.
                                        StringBuilder failedParameters = new StringBuilder();
                                        StringBuilder succeededParameters = new StringBuilder();

                                        MessageType messageType = MessageType.Error;

                                        // The node is unlocked only for the reads; the matching
                                        // LockNode sits in the finally below.
                                        this.dataService.UnlockNode(SelectedRow.Node.Id);

                                        try
                                        {
                                        foreach (PMUDataMigrationParameter migrationParameter in migrationParameters)
                                        {
                                            // Each parameter is read from the node with
                                            // IgnoreCache, never from the cache.
                                            var parameter = this.dataService.Read(migrationParameter.Parameter.ID,
                                                SelectedRow.Node.Id,
                                                ReadWriteFlags.IgnoreCache);

                                            // A read counts as successful only when a parameter
                                            // comes back and its ReadStatus is Success; a null
                                            // result falls through to the failure branch.
                                            if (null != parameter && Common.Status.Success ==
                                                parameter.ReadStatus.Status)
                                            {
                                                readParameters.Add(parameter);
                                                // The metadata parameter is replaced by the read
                                                // one, so the row building below uses the freshly
                                                // read ID, name and RawValue.
                                                migrationParameter.Parameter = parameter;
                                                readMigrationParameters.Add(migrationParameter.Parameter.ID, migrationParameter);

                                                succeededParameters.AppendLine(
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13224) +
                                                    migrationParameter.Parameter.DisplayName +
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13232));

                                                // Keyed by display name, so the first value seen for
                                                // a name is kept and later duplicates are ignored.
                                                if (!parametersReadSuccessfully.ContainsKey(migrationParameter.Parameter.DisplayName))
                                                    parametersReadSuccessfully.Add(migrationParameter.Parameter.DisplayName,
                                                        migrationParameter.Parameter.DisplayValue);
                                            }
                                            else
                                            {
                                                // In this branch migrationParameter.Parameter is
                                                // still the metadata entry, so its display name and
                                                // value are what get recorded.
                                                failedParameters.AppendLine(
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13224) +
                                                    migrationParameter.Parameter.DisplayName +
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13232));

                                                if (!parametersFailedToRead.ContainsKey(migrationParameter.Parameter.DisplayName))
                                                    parametersFailedToRead.Add(migrationParameter.Parameter.DisplayName,
                                                        migrationParameter.Parameter.DisplayValue);
                                            }
                                        }
                                        }
                                        finally
                                        {
                                            // Relocks the node even when a read or a duplicate-key
                                            // Add throws, so the node does not stay unlocked.
                                            this.dataService.LockNode(SelectedRow.Node.Id);
                                        }

                                        // With no file name the reads and dictionary updates still
                                        // happen, but no file, message or error code is produced.
                                        if (!string.IsNullOrEmpty(fileDialogContext.FileName))
                                        {
                                            foreach (PMUDataMigrationParameter readMigrationParameter in
                                                readMigrationParameters.Values)
                                            {
                                                // One parameter row is added per successful read, in
                                                // the order that the dictionary's values enumerate.
                                                DataRow parameterRow = packMigrationData.Tables[
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13130)
                                                ].NewRow();
                                                parameterRow[
                                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(708)]
                                                    = readMigrationParameter.Parameter.ID;
                                                parameterRow[
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13660)]
                                                    = readMigrationParameter.Parameter.DisplayName;
                                                parameterRow[
                                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13152)]
                                                    = readMigrationParameter.AccessType;
                                                // BitConverter.ToString gives hyphen-separated hex,
                                                // so raw bytes { 0x01, 0xAB } are stored as "01-AB".
                                                parameterRow[
                                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13176)]
                                                    = BitConverter.ToString(
                                                        readMigrationParameter.Parameter.RawValue.RawBytes);
                                                packMigrationData.Tables[
                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13130)
                                                ].Rows.Add(parameterRow);
                                            }

                                            try
                                            {
                                                // GetTempPath ends with a directory separator, so
                                                // concatenating a new GUID and the fixed suffix
                                                // gives a unique file name in the temp folder.
                                                string tempFilePath = System.IO.Path.GetTempPath() + Guid.NewGuid() +
                                                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(
                                                                        13672);

                                                // DataSet.WriteXml with only a path writes the
                                                // current data without an inline schema.
                                                packMigrationData.WriteXml(tempFilePath);

                                                // The parent directory of the chosen file is created
                                                // if missing; a denied access here is caught below
                                                // as PmuExpDirectoryError.
                                                string directory = System.IO.Path.GetDirectoryName(
                                                    fileDialogContext.FileName);
                                                if (!Directory.Exists(directory))
                                                    Directory.CreateDirectory(directory);

                                                // The archive is written to the chosen path by Save,
                                                // with UTF-8 used for entry names; the using block
                                                // disposes the ZipFile afterwards.
                                                using (ZipFile zipFile =
                                                    new ZipFile(fileDialogContext.FileName, Encoding.UTF8))
                                                {
                                                    // The password is set before AddFile, so the entry
                                                    // added next is encrypted with it.
                                                    zipFile.Password =
                                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13112);
                                                    // The second argument is the directory path inside
                                                    // the archive under which the temp file's entry is
                                                    // stored.
                                                    zipFile.AddFile(tempFilePath,
                                                        System.IO.Path.GetTempPath());
                                                    zipFile.Save();
                                                }

                                                // The temp file is deleted only after Save returns.
                                                File.Delete(tempFilePath);

                                                StringBuilder message = new StringBuilder();

                                                // With no failed reads the builder is empty (length
                                                // 0), so this branch runs. Otherwise the archive has
                                                // already been saved with only the successful
                                                // parameters, and the else branch marks the dialog
                                                // Cancel and reports WritePackMigrationError.
                                                if (2 >= failedParameters.Length)
                                                {
                                                    string successMessage = metadataService.TranslationMetadata.Get(
                                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13684));
                                                    messageType = MessageType.Error;
                                                    message.AppendLine(successMessage);

                                                    // Marks the progress dialog finished before the
                                                    // result message is shown.
                                                    progressDialogContext.Result = DialogResult.OK;

                                                    DialogContext messageDialogContext = new DialogContext(
                                                        message.ToString(), messageType,
                                                        ResultSelectionOptions.OK,
                                                        DialogResult.OK);

                                                    // The translated message dialog is created and shown
                                                    // from inside the background task, with OK as its
                                                    // only option.
                                                    dialogService.CreateDialog(messageDialogContext).ShowDialog();
                                                }
                                                else
                                                {
                                                    // Result here is this dialog context's own Result,
                                                    // not the progress dialog's.
                                                    Result = DialogResult.Cancel;
                                                    progressDialogContext.Result = DialogResult.OK;
                                                    errorCode = DiagnosticErrorCodes.WritePackMigrationError;
                                                }
                                            }
                                            catch (UnauthorizedAccessException ex)
                                            {
                                                // An access denial while creating the directory,
                                                // writing the temp file or saving the archive maps
                                                // to PmuExpDirectoryError; the task's finally still
                                                // completes the progress dialog.
                                                errorCode = DiagnosticErrorCodes.PmuExpDirectoryError;

                                                MsgLogger.Instance.WriteLine(
                                                    Conversions.BuildLogMsg(LogLevel.Error, j5wkyNJoEQPLa8Rspw
                                                        .HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12710),
                                                        className, methodName,
                                                        null, null, ex), LogLevel.Error);
                                            }
                                            catch (IOException ex)
                                            {
                                                // Only an IOException with this exact HResult maps
                                                // to PmuExpDirectoryDisk; any other IOException is
                                                // logged but leaves errorCode at NoError, so
                                                // ErrorOccurred is not raised for it.
                                                if (ex.HResult == -2147024784)
                                                    errorCode = DiagnosticErrorCodes.PmuExpDirectoryDisk;

                                                MsgLogger.Instance.WriteLine(
                                                    Conversions.BuildLogMsg(LogLevel.Error, j5wkyNJoEQPLa8Rspw
                                                        .HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12908),
                                                        className, methodName,
                                                        null, null, ex), LogLevel.Error);
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other failure while building or writing the
                                                // archive is logged and reported as
                                                // ParameterioException.
                                                MsgLogger.Instance.WriteLine(
                                                    Conversions.BuildLogMsg(LogLevel.Error,
                                                        j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13764),
                                                        className, methodName, null, null, ex), LogLevel.Error);
                                                progressDialogContext.Result = DialogResult.OK;
                                                errorCode = DiagnosticErrorCodes.ParameterioException;
                                            }
                                        }
                                    }
                                }

                                // A 10 ms asynchronous pause after the work, before the finally
                                // block sets the progress dialog's Result.
                                await Task.Delay(10);
                            }
                            catch (Exception ex)
                            {
                                // Catches exceptions from the task's body, such as version
                                // parsing, service reads or a duplicate ID, and reports them as
                                // ParameterioException.
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error,
                                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(13764),
                                    className, methodName, null, null, ex), LogLevel.Error);

                                progressDialogContext.Result = DialogResult.OK;
                                errorCode = DiagnosticErrorCodes.ParameterioException;
                            }
                            finally
                            {
                                // Runs on every exit from the task's try block, so the progress
                                // dialog's Result ends as OK on success and on each caught error
                                // alike.
                                progressDialogContext.Result = DialogResult.OK;
                            }
                        });

                        // Now show the progress dialog.
                        progressDialog.ShowDialog();

                        // Wait for the task to complete.
                        await extractTask;
                    }
                }
            }
            catch (UnauthorizedAccessException ex)
            {
                // Because the task body catches its own exceptions, these outer handlers mostly
                // see exceptions from the file dialog, translation lookup and dialog calls made
                // before and after Task.Run.
                errorCode = DiagnosticErrorCodes.PmuExpDirectoryError;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, j5wkyNJoEQPLa8Rspw
                        .HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12710),
                    className, methodName, null, null, ex), LogLevel.Error);
            }
            catch (IOException ex)
            {
                // As in the task, only this exact HResult selects the disk error code; other
                // IOExceptions are only logged.
                if (ex.HResult == -2147024784)
                    errorCode = DiagnosticErrorCodes.PmuExpDirectoryDisk;

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, j5wkyNJoEQPLa8Rspw
                        .HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(12908),
                    className, methodName, null, null, ex), LogLevel.Error);
            }

            // Read after the await, so codes set inside the task are included; NoError raises
            // nothing.
            if (errorCode != DiagnosticErrorCodes.NoError)
                ErrorOccurred?.Invoke(this, errorCode);

            // Unlike the entry log, the exit log is built and written without first checking
            // CanLogMsg.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Info,
                    j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(274),
                    className, methodName, null, null, null), LogLevel.Info);
        }
        #endregion End Of Private Command Methods
    }
}
