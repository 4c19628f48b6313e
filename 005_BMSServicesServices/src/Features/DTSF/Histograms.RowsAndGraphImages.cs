/*
 * Decodes big-endian numbers from a device byte buffer into named display rows for usage
 * histograms and contactor counters, and turns the histogram rows a user selected into bitmap
 * graphs by running an external plotting program. The two row methods share a byte cursor passed
 * by ref, so consecutive calls continue reading where the previous call stopped. Comma-separated
 * usage rows also add their scaled numbers to _histogramData. For graphs, the title and axis
 * lookups resolve axis names, bin lists and units from the class's match tables and _axisData.
 * QuoteArgument then quotes each value, and the method waits for each program run to exit before
 * recording the expected .BMP path in _histogram.GraphImagePaths.
 */
using Applications.Core;
using BaseServices.Services;
using Common;
using Common.Models;
using EltaNia.Models.Feature.DTSF;
using BMSServices.Services.Features;
using EltaNia.Services.DTSF;
using BaseServices.Models;
using MetadataServices.Metadata;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;

namespace BMSServices.Services.Features.DTSF
{
    internal partial class Histograms : DTSFService
    {
        /// <summary>
        /// Decodes RowCount rows, named by readHistogram from index InitialCount onward, starting
        /// at displayData[byteCount], and adds each display name with its formatted text to result.
        /// byteCount is left just past the last byte consumed. Dictionary.Add throws
        /// ArgumentException when a display name is already in result, so the dictionary must not
        /// already hold these names.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddUsageRows(List<byte> displayData, Dictionary<string, string> result, ref int byteCount, UsageRowParameters parameters)
        {
            string methodName = nameof(AddUsageRows);

            // The argument list is only built when detail logging is enabled, while the exiting
            // message below is written on every call.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = nameof(displayData), Value = displayData, Type = "List<byte>"},
                    new Argument{Name = nameof(result), Value = result, Type = "Dictionary<string, string>"},
                    new Argument{Name = nameof(byteCount), Value = byteCount, Type = "int"},
                    new Argument{Name = nameof(parameters), Value = parameters, Type = "UsageRowParameters"},
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }
            // value is a uint, so when more than four bytes are read, the earliest bytes shift out
            // of the top.
            uint value;
            double scaledValue;
            // Created once per call rather than per row, so in comma-separated mode it collects
            // every value of every row in read order.
            var deviceParameters = new List<double>();
            for (int j = parameters.InitialCount; j < parameters.InitialCount + parameters.RowCount; j++)
            {
                // Single-value mode: each row consumes exactly DataBytesCount bytes.
                if (!parameters.CommaSeperated)
                {
                    value = 0;
                    for (int i = 0; i < parameters.DataBytesCount; i++)
                    {
                        // Big-endian accumulation: with DataBytesCount 2 and bytes 0x01, 0x2C the
                        // value goes 0, then 1, then (1 << 8) + 44 = 300.
                        value = (value << 8) + displayData[byteCount];
                        byteCount++;
                    }

                    // The scaled result is cast to uint before being stored, so the fraction is
                    // dropped: 301 with Multiplier 0.5 and Constant 0 gives 150.5, stored as 150.
                    // The comma-separated branch keeps the fraction.
                    scaledValue = (uint)(value * parameters.Multiplier + parameters.Constant);
                    var resultString = FormatValue(scaledValue, parameters.DisplayFormat);
                    // Units is a translation key; its translated text is appended directly after
                    // the formatted number with no separator added here.
                    result.Add(readHistogram[j].DisplayName, resultString + _metadataService.TranslationMetadata.Get(parameters.Units));
                }
                else
                {
                    StringBuilder valueWithUnits = new StringBuilder("");
                    // Integer division sets how many numbers a row holds: TotalBytesCount 6 with
                    // DataBytesCount 2 reads three 2-byte values and consumes six bytes, while
                    // bytes left over from an uneven division are not read.
                    for (int i = 0; i < parameters.TotalBytesCount / parameters.DataBytesCount; i++)
                    {
                        value = 0;
                        for (int k = 0; k < parameters.DataBytesCount; k++)
                        {
                            value = (value << 8) + displayData[byteCount];
                            byteCount++;
                        }
                        scaledValue = value * parameters.Multiplier + parameters.Constant;
                        deviceParameters.Add(scaledValue);
                        var resultString = FormatValue(scaledValue, parameters.DisplayFormat);
                        valueWithUnits.Append(resultString + _metadataService.TranslationMetadata.Get(parameters.Units) + ", ");
                    }
                    // Strips the ", " left after the last value, so three values produce text such
                    // as "1V, 2V, 3V".
                    valueWithUnits = valueWithUnits.Remove(valueWithUnits.Length - 2, 2);
                    result.Add(readHistogram[j].DisplayName, valueWithUnits.ToString());
                }
            }

            // Only one _histogramData entry is added per call, titled with the first row's display
            // name and holding the values of all rows read in this call.
            if (parameters.CommaSeperated)
                _histogramData.Add((readHistogram[parameters.InitialCount].DisplayName, deviceParameters.ToArray()));

            //Msg Log - Exiting Method
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName), LogLevel.Detail); 
        }

        /// <summary>
        /// Reads rowCount big-endian unsigned numbers of dataBytesCount bytes each, advancing the
        /// shared byteCount cursor, and stores each one as plain decimal text under
        /// readContactor[j].DisplayName. Unlike AddUsageRows, no multiplier, constant, format or
        /// units are applied. A display name already in result makes Dictionary.Add throw.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddContactorRows(List<byte> displayData, Dictionary<string, string> result, ref int byteCount, int initialCount, int rowCount, int dataBytesCount)
        {
            string methodName = nameof(AddContactorRows);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = nameof(displayData), Value = displayData, Type = "List<byte>"},
                    new Argument{Name = nameof(result), Value = result, Type = "Dictionary<string, string>"},
                    new Argument{Name = nameof(byteCount), Value = byteCount, Type = "int"},
                    new Argument{Name = nameof(initialCount), Value = initialCount, Type = "int"},
                    new Argument{Name = nameof(rowCount), Value = rowCount, Type = "int"},
                    new Argument{Name = nameof(dataBytesCount), Value = dataBytesCount, Type = "int"}
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }

            uint value;
            for (int j = initialCount; j < initialCount + rowCount; j++)
            {
                value = 0;
                for (int i = 0; i < dataBytesCount; i++)
                {
                    value = (value << 8) + displayData[byteCount];
                    byteCount++;
                }
                result.Add(readContactor[j].DisplayName, value.ToString());
            }

            //Msg Log - Exiting Method
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName), LogLevel.Detail);
        }

        /// <summary>
        /// Rebuilds _histogram.GraphImagePaths from the current selection by running AccMatlab.exe
        /// once per chart or heading row and recording the bitmap path for each run. With no
        /// selected rows the list is simply left empty and no folder or process work happens. Each
        /// path is added after its process exits, without checking that the file exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ProcessGraphImagesFromHistogramSelectedRows(DialogContext dialogContext)
        {
            string methodName = nameof(ProcessGraphImagesFromHistogramSelectedRows);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = nameof(dialogContext), Value = dialogContext, Type = "DialogContext"}
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }

            // Cleared first so paths from an earlier selection never survive, even when nothing is
            // selected now.
            _histogram.GraphImagePaths.Clear();
            if (0 < _histogram.SelectedRows.Count)
            {
                string destinationFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "EltaNia", "Temp", "Graphs");
                if (!Directory.Exists(destinationFolder))
                {
                    Directory.CreateDirectory(destinationFolder);
                }
                else
                {
                    // Old images are removed before new ones are drawn. A delete that throws ends
                    // the cleanup loop, leaving any remaining files; the exception is logged and
                    // graph generation still goes ahead.
                    try
                    {
                        string[] files = Directory.GetFiles(destinationFolder);
                        if (files != null)
                        {
                            foreach (var finame in files)
                            {
                                File.Delete(finame);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, "Failed to remove files", strClassName_BMSService, methodName, null, null, ex), LogLevel.Error);
                    }
                }

                bool validRowExists = true;

                // Rows that are not GridItem instances are skipped without affecting
                // validRowExists.
                for (int i = 0; i < _histogram.SelectedRows.Count; i++)
                {
                    if (_histogram.SelectedRows[i] is GridItem gridItem)
                    {
                        // Chart rows are drawn with three axes: x and y names come from the 3D
                        // match table with their bin lists, and the third axis carries the units
                        // label and the data values.
                        if (gridItem.Name == "HeadingChartRowView")
                        {
                            string mainTitle = gridItem.Value;
                            string xaxisTitle = GetXAxisFromGraphName(mainTitle);
                            string xaxisBins = GetAxisValuesFromAxisName(xaxisTitle);
                            string yaxisTitle = GetYAxisFromGraphName(mainTitle);
                            string yaxisBins = GetAxisValuesFromAxisName(yaxisTitle);
                            // The title is the translated Units label, two spaces, then the units
                            // looked up by graph title; an unknown title leaves only the label and
                            // spaces.
                            string zaxisTitle = _metadataService.TranslationMetadata.Get(BaseServices.Enums.ResourceKeys.Units) + ":  " + GetUnitsFromGraphName(mainTitle);
                            string zaxisData = GetAxisValuesFromGraphName(mainTitle);
                            float xaxisDeltaValue = GetDeltaValueForAxis(xaxisTitle);
                            float yaxisDeltaValue = GetDeltaValueForAxis(yaxisTitle);
                            Process process = new Process();
                            process.StartInfo.FileName = "AccMatlab.exe";
                            // Arguments are positional: flag 0, output path without extension, x,
                            // y and z titles, x bins, y bins, data, then the two deltas unquoted.
                            // Each text value goes through QuoteArgument so spaces, quotes and
                            // backslashes keep it a single argument.
                            process.StartInfo.Arguments = "0 " + QuoteArgument(destinationFolder + "\\" + mainTitle) + " " + QuoteArgument(xaxisTitle) + " " + QuoteArgument(yaxisTitle) + " " + QuoteArgument(zaxisTitle) + " " + QuoteArgument(xaxisBins) + " " + QuoteArgument(yaxisBins) + " " + QuoteArgument(zaxisData) + " " + xaxisDeltaValue.ToString() + " " + yaxisDeltaValue.ToString();
                            process.Start();

                            // Polls in 500 ms slices with no upper limit, so this call blocks
                            // until the program exits and graphs are produced one after another.
                            while (!process.WaitForExit(500))
                            { }
                            // The recorded path is the output path given on the command line with
                            // .BMP appended.
                            string destinationFilePath = destinationFolder + "\\" + mainTitle + ".BMP";
                            _histogram.GraphImagePaths.Add(destinationFilePath);
                        }
                        else if (gridItem.Name == "HeadingRowView")
                        {
                            // Heading rows are drawn with two axes: the y title is the units
                            // label, and only the x axis supplies bins and a delta, so the
                            // argument list is shorter: 0, output path, x title, y title, x bins,
                            // data, x delta.
                            string mainTitle = gridItem.Value;
                            string xaxisTitle = GetXAxisFromGraphName(mainTitle);
                            string xaxisBins = GetAxisValuesFromAxisName(xaxisTitle);
                            string yaxisTitle = _metadataService.TranslationMetadata.Get(BaseServices.Enums.ResourceKeys.Units) + ":  " + GetUnitsFromGraphName(mainTitle);
                            string zaxisData = GetAxisValuesFromGraphName(mainTitle);
                            float xaxisDeltaValue = GetDeltaValueForAxis(xaxisTitle);
                            Process process = new Process();
                            process.StartInfo.FileName = "AccMatlab.exe";
                            process.StartInfo.Arguments = "0 " + QuoteArgument(destinationFolder + "\\" + mainTitle) + " " + QuoteArgument(xaxisTitle) + " " + QuoteArgument(yaxisTitle) + " " + QuoteArgument(xaxisBins) + " " + QuoteArgument(zaxisData) + " " + xaxisDeltaValue.ToString();
                            process.Start();

                            while (!process.WaitForExit(500))
                            { }
                            string destinationFilePath = destinationFolder + "\\" + mainTitle + ".BMP";
                            _histogram.GraphImagePaths.Add(destinationFilePath);
                        }
                        else if (gridItem.Name == "SubHeadingRowView")
                        {
                            //Do not add if Subheading is selected
                        }
                        else
                        {
                            // A selected row with any other name marks the selection invalid, but
                            // the loop continues and images for the other rows are still generated
                            // and recorded.
                            validRowExists = false;
                        }
                    }
                }

                // Checked only after every process has run, so a mixed selection both produces
                // images and shows the warning.
                if (!validRowExists)
                {
                    // Result is set on the context that was passed in; the local variable is then
                    // pointed at a new context for the warning dialog.
                    dialogContext.Result = DialogResult.OK;
                    dialogContext = new DialogContext(_metadataService.TranslationMetadata.Get(BaseServices.Enums.ResourceKeys.AtleastOnegraphTobeSelected)
                    , MessageType.Exclamation, ResultSelectionOptions.OK, DialogResult.OK);

                    dialogService.CreateDialog(dialogContext).ShowDialog();
                }
                //Msg Log - Exiting Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName), LogLevel.Detail);
            }
        }

        /// <summary>
        /// Wraps one value in double quotes following the Windows command-line parsing rules, so
        /// the receiving program sees it as one argument with the original text. Backslashes are
        /// counted and written only once the next character is known. Before a quote they are
        /// doubled plus one to escape it, before any other character they stay literal, and at the
        /// end they are doubled so the closing quote is not escaped. Example: a\"b becomes
        /// "a\\\"b", and C:\dir\ becomes "C:\dir\\".
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            // Null and empty both yield an empty quoted pair, which still fills its position in
            // the argument list.
            if (string.IsNullOrEmpty(argument))
                return "\"\"";

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument)
            {
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (c == '"')
                    quoted.Append('\\', backslashes * 2 + 1);
                else
                    quoted.Append('\\', backslashes);
                quoted.Append(c);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        /// <summary>
        /// Finds the first exact, case-sensitive match of mainTitle in NPS_PH5H_titles and returns
        /// the ZAxisUnits entry at the same index, so the two lists must stay in matching order.
        /// Without a match, an empty string is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetUnitsFromGraphName(string mainTitle)
        {
            string methodName = nameof(GetUnitsFromGraphName);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = nameof(mainTitle), Value = mainTitle, Type = "string"}
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }
            string retVal = "";
            for (int i = 0; i < NPS_PH5H_titles.Count; i++)
            {
                if (NPS_PH5H_titles[i] == mainTitle)
                {
                    retVal = ZAxisUnits[i];
                    break;
                }
            }

            //Msg Log - Exiting Method
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName, null, new ReturnValue { Type = "string", Value = retVal }), LogLevel.Detail);
            return retVal;
        }
        /// <summary>
        /// Returns the full _axisData name for a graph's x axis, using the Item2 prefix of the
        /// match entry, or an empty string when neither table yields one. A title found in the 3D
        /// table whose prefix matches no _axisData name also falls through to the 2D table, because
        /// the fallback only tests whether axisTitle is still empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetXAxisFromGraphName(string mainTitle)
        {
            string methodName = nameof(GetXAxisFromGraphName);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = nameof(mainTitle), Value = mainTitle, Type = "string"}
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }
            // The 3D match table is tried first and the 2D table is used only when nothing was
            // found. The axis title is the first _axisData entry whose name starts with the
            // matched prefix, so the order of _axisData decides between overlapping prefixes.
            string axisTitle = "";
            foreach (var entry in MatchedAxes3D)
            {
                if (mainTitle == entry.Item1)
                {
                    foreach (var axes in _axisData)
                    {
                        if (axes.Item1.StartsWith(entry.Item2))
                        {
                            axisTitle = axes.Item1;
                            break;
                        }
                    }
                    break;
                }
            }
            if (axisTitle == "")
            {
                foreach (var entry in MatchedAxes2D)
                {
                    if (mainTitle == entry.Item1)
                    {
                        foreach (var axes in _axisData)
                        {
                            if (axes.Item1.StartsWith(entry.Item2))
                            {
                                axisTitle = axes.Item1;
                                break;
                            }
                        }
                        break;
                    }
                }
            }

            //Msg Log - Exiting Method
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName, null, new ReturnValue { Type = "string", Value = axisTitle }), LogLevel.Detail);
            return axisTitle;
        }

        /// <summary>
        /// Only the 3D table is searched, using the Item3 prefix, so a title listed only in the 2D
        /// table, or not listed at all, gives an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetYAxisFromGraphName(string mainTitle)
        {
            string methodName = nameof(GetYAxisFromGraphName);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = "displayData", Value = ReadContactorData, Type = "List<byte>"},
                    new Argument{Name = nameof(mainTitle), Value = mainTitle, Type = "string"}
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }
            string axisTitle = "";
            foreach (var entry in MatchedAxes3D)
            {
                if (mainTitle == entry.Item1)
                {
                    foreach (var axes in _axisData)
                    { 
                        if (axes.Item1.StartsWith(entry.Item3))
                        {
                            axisTitle = axes.Item1;
                            break;
                        }
                    }
                    break;
                }
            }

            //Msg Log - Exiting Method
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName, null, new ReturnValue { Type = "string", Value = axisTitle }), LogLevel.Detail);
            return axisTitle;
        }

        /// <summary>
        /// Builds the bin list text for the _axisData entry whose name equals axisTitle exactly:
        /// each stored value followed by a comma, then one extra value a step past the last. The
        /// first matching entry is used, and the step needs at least two stored values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetAxisValuesFromAxisName(string axisTitle)
        {
            string methodName = nameof(GetAxisValuesFromAxisName);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Detail))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument{Name = nameof(axisTitle), Value = axisTitle, Type = "string"}
                };

                //Msg Log - Entering Method
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.EnteringMethodText, strClassName_BMSService, methodName, arguments), LogLevel.Detail);
            }

            // If no entry in _axisData matches axisTitle, only "[" is returned.
            string xaxes = "[";
            foreach (var axes in _axisData)
            {
                if (axes.Item1 == axisTitle)
                {
                    for (int i = 0; i < axes.Item2.Length; i++)
                        xaxes += axes.Item2[i].ToString() + ",";

                    // The extra value repeats the final spacing: for values 0, 10, 25 it is 25 +
                    // (25 - 10) = 40, so the result is "[0,10,25,40" with no closing bracket added
                    // here.
                    xaxes += (axes.Item2[axes.Item2.Length - 1] + (axes.Item2[axes.Item2.Length - 1] - axes.Item2[axes.Item2.Length - 2])).ToString();
                    break;
                }
            }

            //Msg Log - Exiting Method
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Detail, Helpers.ExitingMethodText, strClassName_BMSService, methodName, null, new ReturnValue { Type = "string", Value = xaxes }), LogLevel.Detail);
            return xaxes;
        }
    }
}
