/*
 * Asks the user for a destination through the dialog service, then writes a text file holding the
 * header names, each grid item's name, value and unit, and the raw usage data in hex. The writing
 * runs on a background task while the calling side shows an indeterminate progress dialog. The
 * task ends that dialog by setting its Result, and it records success in the shared result object
 * that the method returns once the progress dialog's ShowDialog call comes back. Failures are
 * logged: a too-long path updates the test status, and any other error shows a modal error dialog.
 */
namespace BMSServices.Services.Features.DTSF
{
    using EltaNia.Models.Feature.DTSF;
    using EltaNia.Services.DTSF;
    using Applications.Core;
    using Common;
    using Common.Models;
    using MetadataServices.Metadata;
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading.Tasks;

    /// <summary>
    /// This service provides the Histogram reading functionality and recording it in a file from Simics DUT
    /// </summary>
    internal partial class Histograms : DTSFService
    {
        /// <summary>
        /// Writes the Histogram usage data of the BMS to a file chosen by the user.
        /// </summary>
        /// <returns>Returns a DTSFResult to indicate the success or otherwise of writing the file.</returns>
        public async Task<DTSFResult> ReadFromCSV()
        {
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Entering", this.ClassName, "ReadFromCSV"), LogLevel.Detail);

            // открыть на получение папки
            var fileDialog = new FileDialogContext
            {
                CheckFileExists = false,
                FileDialogType = FileDialogType.OpenFolder,
                FileMode = DialogFileMode.OpenForWrite,
                FileName = "Histograms_" + DateTime.Now.Year.ToString("00") + "_" + DateTime.Now.Month.ToString("00") + "_" + DateTime.Now.Day.ToString("00") + "_" + DateTime.Now.Hour.ToString("00") + "_" + DateTime.Now.Minute.ToString("00") + "_" + DateTime.Now.Second.ToString("00") + ".txt",
                Filter = "All Files (*.txt) | *.txt",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Message = this._metadataService.TranslationMetadata.Get("SelectDestinationFolder", TargetMetadataType.Application)
            };
            var fileDialogToOpen = this.DialogService.CreateDialog(fileDialog);
            var fileDialogToOpenResult = fileDialogToOpen.ShowDialog();

            // подготовка ответа
            var result = new DTSFResult
            {
                Success = false
            };

            // On cancel no file is written and the returned result keeps Success false.
            if (DialogResult.OK == fileDialogToOpenResult)
            {
                // Read back from the context after the dialog closes, so any name the dialog
                // stored there replaces the preset timestamped one.
                var fileName = fileDialog.FileName;
                var message = this._metadataService.TranslationMetadata.Get("ReadingHistorgramLogFile", TargetMetadataType.Application);
                // Indeterminate because the writer reports no progress amounts, only completion
                // through Result.
                var progressDialog = new DialogContext(message, MessageType.Ok, ResultSelectionOptions.None, DialogResult.None)
                {
                    ShowProgress = true,
                    IsProgressIndeterminate = true
                };

                // диалог для сообщения
                var progressIndicator = this.DialogService.CreateDialog(progressDialog);

                // вывод диалога записи в отдельном потоке
                _ = Task.Run(async () =>
                {
                    // The task is discarded rather than awaited, so every exception has to be
                    // handled inside it or it would go unobserved.
                    try
                    {
                        // File.CreateText creates the file or overwrites an existing one, writing
                        // UTF-8.
                        var stream = File.CreateText(fileName);
                        var outputLog = new StringBuilder();
                        // Each name is followed by ", ", so headers A and B give "A, B, " with a
                        // trailing separator.
                        for (var j = 0; j < this.HeaderItems.Count; j++)
                        {
                            _ = outputLog.Append(this.HeaderItems[j].Name + ", ");
                        }

                        _ = outputLog.Append(Environment.NewLine);
                        for (var j = 0; j < this.GridItems.Count; j++)
                        {
                            // All grid items go on one line as "name, value, unit, " triples, e.g.
                            // "Temp, 25, C, ". The cast throws InvalidCastException for an item of
                            // another type, and the general handler below catches it.
                            _ = outputLog.Append(this.GridItems[j].Name + ", " + this.GridItems[j].Value + ", "
                                + ((GridItemAddOnProperties)this.GridItems[j]).Unit + ", ");
                        }

                        _ = outputLog.Append(Environment.NewLine);
                        _ = outputLog.Append("Raw Log Data: ");
                        foreach (var i in this.ReadUsageData)
                        {
                            // Convert.ToString with base 16 gives lowercase digits without
                            // padding, so 255 becomes "0xff, ".
                            _ = outputLog.Append("0x" + Convert.ToString(i, 16) + ", ");
                        }

                        // The whole text goes out in one WriteLine, which ends the file with a
                        // newline after the raw data.
                        stream.WriteLine(outputLog.ToString());
                        _ = outputLog.Clear();
                        stream.Close();
                        // Set only after Close succeeds, on the object captured from the outer
                        // method.
                        result.Success = true;
                    }
                    catch (PathTooLongException ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error reading working set.", this.ClassName, "ReadFromCSV", exception: ex), LogLevel.Error);
                        // This path reports through the test status and shows no error dialog.
                        this.UpdateTestStatus("Could not create file. File and path name is too long");
                    }
                    catch (Exception ex)
                    {
                        // Releases the progress dialog before the modal error dialog opens, so the
                        // two are not shown together.
                        progressDialog.Result = DialogResult.OK;
                        var fileCreationMessage = this._metadataService.TranslationMetadata.Get("FileCreation", TargetMetadataType.Application);
                        var diag = new DialogContext(fileCreationMessage, MessageType.ErrorWithOk, ResultSelectionOptions.Ok, DialogResult.OK);
                        var newNotificationDialog = this.DialogService.CreateDialog(diag);

                        // changed as show dialog as we need modal as the error need to be acknowledged 
                        newNotificationDialog.ShowDialog();
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Error reading working set.", this.ClassName, "ReadFromCSV", exception: ex), LogLevel.Error);
                    }
                    finally
                    {
                        // Runs on every path, so the progress dialog is always given a result and
                        // can end.
                        progressDialog.Result = DialogResult.OK;
                    }

                    // задержка терпения
                    await Task.Delay(10);

                    // запись в log
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exit", this.ClassName, "ReadFromCSV"), LogLevel.Detail);

                    // Nothing observes this value because the task is discarded.
                    return true;
                });

                // закрытие диалога
                _ = progressIndicator.ShowDialog();
            }

            // задержка терпения
            await Task.Delay(10);

            // запись в log
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, "Exit", this.ClassName, "ReadFromCSV", returnValue: new ReturnValue { Type = "CSVServiceResult", Value = result }), LogLevel.Detail);

            // Success is true only if the background writer reached the end of its try block.
            return result;
        }
    }
}
