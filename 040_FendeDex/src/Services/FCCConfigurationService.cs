/*
 * Moves the values of a feature's Galrotec parameter rows between a text file, the in-memory
 * parameter model and the radio, which it reaches through the data service. Every operation walks
 * this._feature.Sections, and each section's Rows, in order and acts only on GalrotecStdRow rows,
 * so the inherited _feature must already hold its sections. Loading splits lines at '=' and stores
 * the number in RawValue of the row whose DisplayName matches, saving writes DisplayName and
 * DisplayValue per row, and ClearData sets each RawValue to 0. Writing and reading cast the data
 * service to GalrotecDataService, which throws InvalidCastException for any other IDataService;
 * only WriteFCCConfiguration catches and logs that. Each method reports a running count to the
 * given IProgress and writes trace entries on entry and exit.
 */
namespace FendeDex.Services
{
    using Applications.Core;
    using FendeDex.Services.Feature;
    using BaseServices.Models;
    using BaseServices.Services;
    using Common;
    using Common.Models;
    using MetadataServices.Metadata;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Text;
    using Models;
    using System.Runtime.CompilerServices;
    
    /// <summary>
    /// A FCCConfigurationService instance implementing IFCCConfigurationService.
    /// </summary>
    public class FCCConfigurationService : GalrotecFeatureService, IFCCConfigurationService
    {
        /// <summary>
        /// The class name.
        /// </summary>
        private string className;

        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="FCCConfigurationService"/> class.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="dataService">The data service.</param>
        /// <param name="metadataService">The metadata service.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public FCCConfigurationService(string featureId, IDataService dataService, IMetadataService metadataService):base(featureId, dataService, metadataService) 
        {GQDo1JHu0SZaSVZYoH.y9QxMPcmpsyFBxX5WF.hCF4ZAVzIPRci();className=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 768), Value = featureId, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 440) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 790), Value = dataService, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 816) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 844), Value = metadataService, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 878) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), className, methodName, logArguments), Applications.Core.LogLevel.Trace);} _featureType=featureId;
            // The exit trace is built and written on every call, outside the CanLogMsg check that
            // guards the entry trace.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), className, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Loads the FCC configuration data.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="progress">The progress.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void LoadFCCConfigurationData(string filePath, IProgress<int> progress) 
        {string typeName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 914);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 966), Value = filePath, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 440) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 986), Value = progress, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1006) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), typeName, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // A missing file is not an error: the method logs its exit and returns with no
            // parameter changed. File.Exists also returns false for a null or empty path, so those
            // take the same route.
            if (File.Exists(filePath))
            {
                // counter is passed by value and never advanced here, so the progress reports for
                // every line start again at 1 inside UpdateParameterValue.
                int counter = 1;
                // The whole file is read into memory at once and each line is handled on its own,
                // so a later line with the same name overwrites the value set by an earlier one.
                string[] fileLines = File.ReadAllLines(filePath);
                foreach (string line in fileLines)
                {
                    // Only empty lines are skipped; whitespace-only lines are still passed on and
                    // matched by name like any other.
                    if (!string.IsNullOrEmpty(line))
                    {
                        // One call per non-empty line, and each call scans every row of every
                        // section, so the work grows with lines times rows.
                        this.UpdateParameterValue(line, progress, counter);
                    }
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), typeName, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Update the Parameter value based on the response.
        /// </summary>
        /// <param name="line">The line.</param>
        /// <param name="progress">The progress.</param>
        /// <param name="count">Total item count.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] private void UpdateParameterValue(string line, IProgress<int> progress, int count) 
        {string typeName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1038);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1082), Value = line, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 440) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 986), Value = progress, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1006) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1094), Value = count, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1108) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), typeName, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // Splits at every '=': option[0] is the name and option[1] the text up to any second
            // '='. For example "X=3.5" gives ["X","3.5"], and "X=1=2" uses "1". A line with no '='
            // yields a single element, and option[1] then throws IndexOutOfRangeException, but
            // only if some row's DisplayName equals the whole line.
            string[] option = line.Split('=');
            // The break below leaves only the current section's row loop, so a row with the same
            // DisplayName in a later section is also set from this line.
            foreach (var section in this._feature.Sections)
            {
                foreach (var row in section.Rows)
                {
                    // Progress is reported for every row visited, matching or not, before the type
                    // and name test, counting up from the count passed in.
                    progress.Report(count++);
                    // Rows that are not GalrotecStdRow, or whose DisplayName differs from the name
                    // in the line, are passed over.
                    if (!(row is GalrotecStdRow galrotecRow) || galrotecRow.ValueParameter.DisplayName != option[0])
                    {
                        continue;
                    }
                   ((Parameter)galrotecRow.ValueParameter).RawValue = new ParameterValue(null) { Id = galrotecRow.ValueParameter.ID, Type = galrotecRow.ValueParameter.DataType, Value = double.Parse(option[1]) };
                    // Stops scanning this section once the first matching row has been set.
                    break;
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), typeName, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Save the FCC configuration data files.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="progress">The progress.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void SaveFCCConfigurationData(string filePath, IProgress<int> progress) 
        {string typeName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1118);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 966), Value = filePath, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 440) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 986), Value = progress, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1006) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), typeName, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // Only the empty string is skipped; a null path passes this test, and the StreamWriter
            // constructor then throws ArgumentNullException.
            if (filePath != "")
            {
                // StreamWriter with a path creates the file, or overwrites an existing one, and
                // writes UTF-8.
                StreamWriter streamWriter = new StreamWriter(filePath);
                StringBuilder builder = new StringBuilder();
                // Progress counts written rows only, starting at 1.
                int counter = 1;
                foreach (var section in this._feature.Sections)
                {
                    foreach (var row in section.Rows)
                    {
                        // Only GalrotecStdRow rows are written, giving one name=value line each in
                        // section and row order, the same format LoadFCCConfigurationData reads
                        // back.
                        if (!(row is GalrotecStdRow galrotecRow))
                        {
                            continue;
                        }
                        // The value written is DisplayValue, the text form, not RawValue; loading
                        // the file again sends that text through double.Parse, so it reads back
                        // only if it is plain numeric text in the current culture.
                        streamWriter.WriteLine(galrotecRow.ValueParameter.DisplayName + j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1170) + galrotecRow.ValueParameter.DisplayValue);
                        progress.Report(counter++);
                    }
                }
                // Close flushes buffered lines to disk and releases the file; until this call,
                // written rows may not be on disk yet.
                streamWriter.Close();
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), typeName, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Write the FCC UI setting to the radio.
        /// </summary>
        /// <param name="values">The values.</param>
        /// <param name="progress">The progress.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void WriteFCCConfiguration(Dictionary<string, object> values, IProgress<int> progress) 
        {string typeName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1176);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 222), Value = values, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1222) }); logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 986), Value = progress, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1006) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), typeName, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // The try covers the whole loop, so the first write that throws ends all later writes;
            // the exception is logged at Error level and the method returns normally. A null
            // values dictionary also ends up here, as a NullReferenceException from values.Count.
            try
            {
                // An empty dictionary sends nothing and reports no progress.
                if (values.Count > 0)
                {
                    int progressCount = 1;
                    // Entries go out in the dictionary's enumeration order, one
                    // WriteFCCConfigurationParameter call per key, with its value passed on
                    // unchanged.
                    foreach (var param in values)
                    {
                        if (param.Key != null)
                        {
                            ((GalrotecDataService)this._dataService).WriteFCCConfigurationParameter(param.Key, param.Value);
                            // Progress counts completed writes from 1 and is reported only after a
                            // call returns.
                            progress.Report(progressCount++);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The caller learns of the failure only through this log entry; no exception
                // leaves the method.
                Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Error, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1276), typeName, methodName, null, null, ex), Applications.Core.LogLevel.Error);            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), typeName, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Read the FCC configuration data settings.
        /// </summary>
        /// <param name="progress">The progress.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void ReadFCCConfiguration(IProgress<int> progress) 
        {string typeName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1330);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 986), Value = progress, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1006) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), typeName, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // Progress counts GalrotecStdRow rows only, starting at 1, one read request per row.
            int counter = 1;
            foreach (var section in this._feature.Sections)
            {
                foreach (var row in section.Rows)
                {
                    if (row is GalrotecStdRow galrotecRow)
                    {
                        GalrotecParameterProperties properties = galrotecRow.ValueParameter.Properties as GalrotecParameterProperties;
                        // Stays 0 when the parameter has no Galrotec properties or an empty Mux
                        // list.
                        byte muxValue = 0;
                        if (properties != null && properties.Mux.Count > 0)
                        {
                            // Only the first Mux entry is used. For a numeric value outside 0 to
                            // 255, Convert.ToByte throws OverflowException; nothing here catches
                            // it, so rows later in the walk are not read.
                            muxValue = Convert.ToByte(properties.Mux[0].Value);
                        }
                        ((GalrotecDataService)this._dataService).Read(0x000000000000f0, 0, new byte[] { 0x01, muxValue, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 } ); // reads data from the radio
                        // Each row sends the same address 0xf0 and second argument 0, with an
                        // eight-byte payload whose first byte is 0x01 and second the mux value;
                        // mux 3 gives 01 03 00 00 00 00 00 00. Nothing from the call is used here,
                        // and progress follows each call.
                        progress.Report(counter++);
                    }
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), typeName, methodName, null), Applications.Core.LogLevel.Trace);}

        /// <summary>
        /// Clear the UI parameter data.
        /// </summary>
        /// <param name="progress">The progress.</param>
        [MethodImpl(MethodImplOptions.NoInlining)] public void ClearData(IProgress<int> progress) 
        {string typeName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 718);string methodName=j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1330);if (Common.MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.Trace))  { List<Argument> logArguments=new List<Argument>();logArguments.Add(new Common.Models.Argument() { Name = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 986), Value = progress, Type = j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb( 1006) }); Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(62), typeName, methodName, logArguments), Applications.Core.LogLevel.Trace);}
            // Progress counts GalrotecStdRow rows only, starting at 1.
            int counter = 1;
            // Values change only in memory; nothing is sent to the radio or written to a file.
            foreach (var section in this._feature.Sections)
            {
                foreach (var row in section.Rows)
                {
                    // Every GalrotecStdRow gets a new raw value of 0 that keeps the parameter's ID
                    // and DataType; other rows are left as they are.
                    if (row is GalrotecStdRow galrotecRow)
                    {
                       ((Parameter)galrotecRow.ValueParameter).RawValue = new ParameterValue(null) { Id = galrotecRow.ValueParameter.ID, Type = galrotecRow.ValueParameter.DataType, Value = 0 };
                        progress.Report(counter++);
                    }
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.Trace, j5wkyNJoEQPLa8Rspw.HRi1oSK7k1NQfXUmwB.jaF3pdf1Vb(82), typeName, methodName, null), Applications.Core.LogLevel.Trace);}
    }
}
