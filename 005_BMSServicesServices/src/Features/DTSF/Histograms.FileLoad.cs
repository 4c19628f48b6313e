/*
 * Loads a user-chosen CSV histogram file into the grid and chart collections of the Histograms
 * feature, behind a progress dialog. After the file picker returns OK, a background task resets
 * the shared lists and reads the file line by line, skipping the header. Lines starting with C go
 * to UpdateUsageDataFromFile; other lines add a grid item and matching X-axis, unit and N+1
 * entries. The task returns false if the file can't be opened, any row throws, or no usage data
 * was read. That value becomes the result's Success.
 */
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using EltaNia.Models;
using EltaNia.Services;
using EltaNia.Services.DTSF;
using BaseServices.Services;
using CommServices.Services;
using MetadataServices.Metadata;
using MetadataServices.Services;
using DiagnosticFrameworkStateMachine;
using System.Diagnostics;
using MetadataServices.Models;
using EltaNia.Models.Feature;
using System.Linq;
using BaseServices;
using EltaNia.Models.Feature.DTSF;

namespace BMSServices.Services.Features.DTSF
{
    internal partial class Histograms : DTSFService
    {
        // Loads the histogram data from a .csv file and extracts the data to display in the UI
        public async Task<DTSFResult> GetSpecificHistoDataFromFile()
        {
            // Passed to every trace and error log entry so they all name this method.
            string methodName = nameof(GetSpecificHistoDataFromFile);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", ClassName, methodName, null, null, null), LogLevel.Trace);
            // After an OK result, FileName holds the chosen path, which is read back below. Before
            // that it holds only the default text.
            var file = new FileDialogContext()
            {
                CheckFileExists = true,
                FileDialogType = FileDialogType.Open,
                FileMode = DialogFileMode.Open,
                FileName = "Histogram File",
                Filter = "CSV File |*.csv",
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                Message = _metadataService.TranslationMetadata.Get("Load Histogram Data", TargetMetadataType.Shared)
            };
            var dialog = DialogService.CreateDialog(file);
            // If the user doesn't answer OK, no file is read and the result goes back with Success
            // still false.
            var resultType = dialog.ShowDialog();
            // The result keeps Success = false unless changed later. The task's outcome is
            // also reported through the test status lines.
            DTSFResult result = new DTSFResult() { Success = false, };
            if (DialogResult.OK == resultType)
            {
                string path = file.FileName;
                string title = _metadataService.TranslationMetadata.Get("TestExecutingNotSaving", TargetMetadataType.Shared);
                // An indeterminate progress dialog with no real progress value. It is shown only
                // after the background task has been started.
                var dialogContext = new Applications.Core.DialogContext(title,
                       MessageType.Information, ResultSelectionOptions.OK_Cancel, DialogResult.None)
                {
                    ShowProgress = true,
                    IsProgressIndeterminate = true
                };
                dialog = DialogService.CreateDialog(dialogContext);
                // The parsing runs off the calling thread. Every change to GridItems and the axis
                // lists goes through TryInvokeActiveDispatcher.
                var executeCommandTask = Task.Run(async () =>
                {
                    try
                    {
                        try
                        {
                            bool hasError = false;
                            bool firstLine = true;

                            StreamReader sr;
                            try
                            {
                                // If opening fails, the method logs, reports a failed test and
                                // returns false. The finally below still sets the dialog result.
                                sr = new StreamReader(path);
                            }
                            catch (Exception ex)
                            {
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", ClassName, methodName, null, null, ex), LogLevel.Error);
                                UpdateTestStatus("Histogram file could not be opened");
                                UpdateTestStatus("<<Test Failed>>");
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", ClassName, methodName, null, null, null), LogLevel.Trace);
                                return false;
                            }

                            // Each list is created on first use and emptied on later loads.
                            // Without this, rows from an earlier file would be mixed into the new
                            // data.
                            if (ReadUsageData == null)
                            {
                                ReadUsageData = new List<byte>();
                            }
                            else
                            {
                                ReadUsageData.Clear();
                            }

                            if (XAxisValues == null)
                            {
                                XAxisValues = new List<string>();
                            }
                            else
                            {
                                XAxisValues.Clear();
                            }

                            if (ZAxisUnits == null)
                            {
                                ZAxisUnits = new List<string>();
                            }
                            else
                            {
                                ZAxisUnits.Clear();
                            }

                            if (NplusOneData == null)
                            {
                                NplusOneData = new List<(string, double[])>();
                            }
                            else
                            {
                                NplusOneData.Clear();
                            }

                            // Clears the grid every time new data is loaded
                            UpdateTestStatus("Loaded Histogram from File");
                            this.TryInvokeActiveDispatcher(() => GridItems.Clear());

                            string line;
                            string[] row;

                            while ((line = sr.ReadLine()) != null)
                            {
                                // Fields are split on plain commas, so quoted fields that contain
                                // commas aren't handled as one field.
                                row = line.Split(',');

                                // check if the line is empty, because of some files have empty lines at the end
                                if (row.Length == 0)
                                {
                                    continue;
                                }

                                // This firstLine is used to skip the header line of the file
                                if (firstLine)
                                {
                                    firstLine = false;
                                    continue;
                                }

                                // A failing row is logged and flagged, and the loop goes on with
                                // the next line. The whole load is then reported as false further
                                // down.
                                try
                                {
                                    StringBuilder unit = new StringBuilder();
                                    // The unit text is built from field 2 up to the second-to-last
                                    // field, and the last field is dropped. Example:
                                    // "A,10,1.5,2.5,mm,x" has 6 fields, so i runs from 0 to 2 and
                                    // appends "1.5,", "2.5," and "mm,". Trimming the trailing
                                    // comma gives "1.5,2.5,mm".
                                    if (row.Length > 4)
                                    {
                                        // A row that starts with C holds usage data
                                        if (row[0] != "C")
                                        {
                                            for (int i = 0; i < row.Length - 3; i++)
                                            {
                                                unit.Append($"{row[i + 2]},");
                                            }

                                            //need to remove the ',' at the last element of the string before saving it
                                            unit = unit.Remove(unit.Length - 1, 1);
                                        }
                                        else
                                        {
                                            // Usage rows leave unit empty, so they never reach the
                                            // grid.
                                            UpdateUsageDataFromFile(line);
                                        }
                                    }
                                    else if (row.Length >= 3)
                                    {
                                        // Rows with 3 or 4 fields use field 2 alone as the unit.
                                        // Rows with fewer than 3 fields leave unit empty and are
                                        // skipped.
                                        unit.Append(row[2]);
                                    }

                                    // This if is to avoid adding empty data to the grid, for example when the unit is empty, we don't want to add it to the grid
                                    if (unit.ToString() != "")
                                    {
                                        // The four collections are filled in the same dispatcher
                                        // call. This keeps their indexes lined up: grid item n, X
                                        // value n, unit n and N+1 entry n all come from the same
                                        // row.
                                        this.TryInvokeActiveDispatcher(() =>
                                        {
                                            // Field 0 becomes the name and field 1 the value.
                                            // Field 1 also becomes both the X-axis value and the
                                            // key of the N+1 tuple.
                                            var x = new GridItemAddOnProperties() { Name = row[0], Value = row[1], Unit = unit.ToString() };
                                            GridItems.Add(x);
                                            XAxisValues.Add(row[1]);
                                            // ExtractUnitFromData and ExtractFloatsFromData both
                                            // get the joined unit string. The float array is
                                            // stored with the row's X value.
                                            ZAxisUnits.Add(ExtractUnitFromData(unit.ToString()));
                                            NplusOneData.Add((row[1], ExtractFloatsFromData(unit.ToString())));
                                        });
                                    }
                                }
                                catch (Exception ex)
                                {
                                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", ClassName, methodName, null, null, ex), LogLevel.Error);
                                    hasError = true;
                                }
                            }

                            // Close is reached only when the loop finishes. Row-level exceptions
                            // are caught inside the loop, so they don't skip it.
                            sr.Close();

                            // When any row failed, the status lines report the histograms as
                            // loaded and executed, but the task still returns false.
                            if (hasError)
                            {
                                UpdateTestStatus("Histograms loaded");
                                UpdateTestStatus("<<Test Executed>>");
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", ClassName, methodName, null, null, null), LogLevel.Trace);
                                return false;
                            }

                            // A file with no usage rows counts as unusable. The grid is cleared
                            // again and the task returns false.
                            if (ReadUsageData.Count == 0)
                            {
                                ReadUsageData.Clear();
                                this.TryInvokeActiveDispatcher(() => GridItems.Clear());
                                UpdateTestStatus("Histograms loaded");
                                UpdateTestStatus("<<Test Executed>>");
                                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", ClassName, methodName, null, null, null), LogLevel.Trace);
                                return false;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception not caught above ends the progress dialog, shows an
                            // error dialog and logs the exception. Execution then goes on to the
                            // return true at the end of the task.
                            if (dialogContext != null)
                            {
                                dialogContext.Result = DialogResult.OK;
                            }

                            title = _metadataService.TranslationMetadata.Get("Error", TargetMetadataType.Shared);
                            var errorContext = new Applications.Core.DialogContext(title,
                                MessageType.Error, ResultSelectionOptions.OK, DialogResult.OK);
                            dialog = DialogService.CreateDialog(errorContext);
                            dialog.ShowDialog();

                            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Exception", ClassName, methodName, null, null, ex), LogLevel.Error);
                        }
                    }
                    finally
                    {
                        // This runs on every exit from the inner block, including the early
                        // returns of false. So the progress dialog's result is always set to OK.
                        if (dialogContext != null)
                        {
                            dialogContext.Result = DialogResult.OK;
                        }
                    }

                    await Task.Delay(10);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", ClassName, methodName, null, null, null), LogLevel.Trace);
                    return true;
                });
                // Shown while the task is already running; the task's outcome is awaited after
                // this call returns.
                dialog.ShowDialog();
                // The task's true or false value becomes the result's Success.
                result.Success = await executeCommandTask;
            }

            await Task.Delay(10);
            // The exit trace includes the returned result, so the logged Success matches what the
            // caller receives.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", ClassName, methodName, null, new ReturnValue() { Type = "DTSFResult", Value = result }, null), LogLevel.Trace);
            return result;
        }
    }
}
