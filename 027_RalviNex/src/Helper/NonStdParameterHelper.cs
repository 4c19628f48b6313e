/*
 * Writes values into non-standard parameters by following each parameter's write expression, with
 * every read and write going through the injected data service. A write first reads each input
 * that the write expression names, and it goes on only when the expression has no inputs or at
 * least one input reads without error. An expression holding the marker "write by std:" names a
 * target. A plain id is written directly; a "mux->element" form reads the mux parameter, sets the
 * matching element and writes the whole structure back. The string methods return the id that was
 * written and the Ex methods return an operation result. The string path re-reads the non-standard
 * parameter after a failed write, and the Ex path re-reads it after a successful one.
 */
namespace RalviNex.Helper
{
    #region Standard using directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    #endregion

    #region Other using directives

    using Applications.Core;

    using BaseServices.ExpressionEvaluator;
    using BaseServices.ExpressionEvaluator.ExpressionEvaluator.Expressions;
    using BaseServices.Models;
    using BaseServices.Services;

    using Common;
    using Common.Models;
    using MetadataServices.Models;

    using RalviNex.Models;
    using RalviNex.Services;
    #endregion

    /// <summary>
    /// Keeps no per-call state; the only fields are the data service and the class name used in log
    /// messages.
    /// </summary>
    internal class NonStdParameterHelper
    {
        /// <summary>Prefix of the ids of the non-standard (multiplexed) parameters.</summary>
        internal const string NON_STD_PARAM_LABEL = RalviNex.Constants.NonStdPrefix;
        /// <summary>
        /// Name of the class for logging purpose
        /// </summary>
        protected string _className;
        /// <summary>
        /// Every read and write in this class goes through this service; the constructor stores it
        /// as given.
        /// </summary>
        private readonly IOTISDataService _dataService;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="dataService">instance of the class <see cref="IOTISDataService">IOTISDataService</see>.<br></br>
        /// It is assumed that the dataservice instance is fully populated with all config data.</param>
        public NonStdParameterHelper(IOTISDataService dataService)
        {
            // GetType returns the runtime type, so a derived class logs under its own name rather
            // than NonStdParameterHelper.
            this._className = this.GetType().Name;
            this._dataService = dataService;
        }


        /// <summary>
        /// Writes the value for non standard parameter. <br></br>
        /// Value will be written based on the NONSTD_PARAM_WRITE_LIST, query paramater 
        /// params: Para to be modified. 
        /// [<see cref="Build(ParameterValue)">Build</see>()]
        /// </summary>
        /// <param name="parameterProperties">Instance of the class [<see cref="Common.Models.ParameterProperties">ParameterProperties</see>].<br></br>
        /// This is parameter based on which the non standard parameter will be modified.
        /// </param>
        /// <param name="value">Value to be updated.</param>
        /// <returns>DID of the parameter that was modified.</returns>
        /// <param name="flags">Flags to use to read parameter values.</param>
        public string WriteNonStdParameter(TELMERIOParameterProperties parameterProperties, Object value, ReadWriteFlags flags)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            // The argument list is built only when entry logging is enabled, which saves its
            // allocations on ordinary calls; each exit path then logs its return value with code
            // 172.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = nameof(parameterProperties), Value = parameterProperties, Type = nameof(ParameterProperties) }, new Argument() { Name = nameof(value), Value = value, Type = nameof(Object) }, new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            // Check whether the current parameter that needs to be written is part of query param
            //  In this case we can write it straight away
            if (parameterProperties.WriteExp.ExpParameters.Values.Contains(parameterProperties.Id))
            {
                // Nothing is read or written on this path; the caller simply gets the parameter's
                // own id back.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = parameterProperties.Id }), LogLevel.Entry);
                return parameterProperties.Id;
            }
            else if (parameterProperties.WriteExp.Exp == "null")
            {
                // A write expression whose text is exactly "null" also returns the own id before
                // any input is read; the comparison is exact and case-sensitive.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = parameterProperties.Id }), LogLevel.Entry);
                return parameterProperties.Id;
            }
            else
            {

                // Create context
                Context context = new Context();
                // Only the values of ExpParameters are used as ids and the keys play no part. An
                // input that fails to read, or that is not a Parameter, is skipped silently.
                foreach (var id in parameterProperties.WriteExp.ExpParameters.Values)
                {
                    var param = _dataService.Read(id, flags, true) as Parameter;
                    if (param != null && param.ReadStatus.Status == Status.NoError)
                    {
                        // A pending unsaved value takes priority over the stored raw value, so an
                        // edit that has not been saved yet is what goes into the context.
                        var paramVal = param.HasUnsavedValue ? param.UnsavedValue : param.RawValue;
                        // Build turns the value into floats and drops unparsable parts, so an
                        // entry may hold no numbers and still be added to the context.
                        var ruleParameterValue = Build(paramVal);
                        context.AddParameter(id, ruleParameterValue);
                    }
                }


                // The write goes ahead when the write rule has no inputs, or when at least one
                // write rule input was read successfully. If every input read fails and the write
                // rule has inputs, nothing is written and the parameter's own id is returned.
                if (parameterProperties.WriteExp.ExpParameters.Count == 0 || context.ParamterCount() > 0)
                {
                    // For example, with inputs A and B where A reads with NoError and B fails, the
                    // context holds one entry and the write goes ahead. If both fail, this line is
                    // not reached and the own id is returned instead.
                    var did = WriteParameter(parameterProperties, value, flags);
                    // An empty or whitespace id from WriteParameter counts as a failed write; the
                    // parameter is then read again and the result of that read is discarded.
                    if (string.IsNullOrWhiteSpace(did))
                    {
                        // Write fails
                        _dataService.Read(parameterProperties.Id, flags, true);
                    }
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = did }), LogLevel.Entry);
                    // Depending on the write expression, the id can be the own id (no marker), the
                    // id returned for a direct target write, or the id returned for a mux write.
                    return did;
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = parameterProperties.Id }), LogLevel.Entry);
                return parameterProperties.Id;
            }
        }

        /// <summary>
        /// Writes the value for non standard parameter. <br></br>
        /// Value will be written based on the NONSTD_PARAM_WRITE_LIST, query paramater 
        /// params: Para to be modified. 
        /// [<see cref="Build(ParameterValue)">Build</see>()]
        /// </summary>
        /// <param name="did">DID of the non standard parameter to be modified.</param>
        /// <param name="value">Value to be updated.</param>
        /// <returns>Result of the write operation.</returns>
        /// <param name="flags">Flags to use to read parameter values.</param>
        public IParameterOperationResult WriteNonStdParameterEx(string did, Object value, ReadWriteFlags flags)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = nameof(did), Value = did, Type = nameof(String) }, new Argument() { Name = nameof(value), Value = value, Type = nameof(Object) }, new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            // Check whether the current parameter that needs to be written is part of query param
            IParameterOperationResult reply = new ParameterWriteResult(did, Status.DriverError, 0x7F);
            // did must name a parameter whose properties are TELMERIOParameterProperties, because
            // the result of the as-cast is used directly on the next line.
            var parameterProperties = _dataService.GetProperties(did) as TELMERIOParameterProperties;
            // In this case we can write it straight away
            if (parameterProperties.WriteExp.ExpParameters.Values.Contains(parameterProperties.Id) || parameterProperties.WriteExp.Exp == "null")
            {
                // Unlike the string version, both short-cut cases return the initial DriverError
                // result with code 0x7F, even though the log records only the id.
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(IParameterOperationResult), Value = parameterProperties.Id }), LogLevel.Entry);
                return reply;
            }
            else
            {
                // Create context
                Context context = new Context();
                foreach (var id in parameterProperties.WriteExp.ExpParameters.Values)
                {
                    // The pattern match combines the null check and the type check of the string
                    // version into one condition.
                    if (_dataService.Read(id, flags, true) is Parameter param && param.ReadStatus.Status == Status.NoError)
                    {
                        var paramVal = param.HasUnsavedValue ? param.UnsavedValue : param.RawValue;
                        var ruleParameterValue = Build(paramVal);
                        context.AddParameter(id, ruleParameterValue);
                    }
                }


                // The write goes ahead when the write rule has no inputs, or when at least one
                // write rule input was read successfully; otherwise the initial DriverError result
                // is returned.
                if (parameterProperties.WriteExp.ExpParameters.Count == 0 || context.ParamterCount() > 0)
                {
                    // Without the marker nothing is written and reply keeps its DriverError value.
                    // The same happens when no input could be read.
                    if (parameterProperties.WriteExp.Exp.Contains("write by std:"))
                    {
                        // Replace removes every occurrence of the marker, not only a leading one,
                        // and Trim then drops the spaces around the target.
                        var writeExp = parameterProperties.WriteExp.Exp.Replace("write by std:", "").Trim();
                        // A target containing "->", such as "M->E", takes the mux path; any other
                        // text is treated as a single parameter id and passed to WriteEx.
                        reply = writeExp.Contains("->") ? WriteMuxParameterEx(parameterProperties, value, flags) : _dataService.WriteEx(writeExp, value, flags);
                        // Only a NoError reply triggers the re-read, so a failed write leaves the
                        // parameter unread. This is the reverse of WriteNonStdParameter, which
                        // re-reads only after a failure.
                        if (reply.OperationStatus == Status.NoError)
                        {
                            // Write was success, Read the data to update Cache
                            _dataService.Read(parameterProperties.Id, flags, true);
                        }
                    }
                }
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(IParameterOperationResult), Value = reply }), LogLevel.Entry);
                return reply;
            }
        }

        /// <summary>
        /// Action to perform a nonstd parameter write.
        /// </summary>
        private string WriteParameter(TELMERIOParameterProperties parameterProperties, Object value, ReadWriteFlags flags)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = nameof(parameterProperties), Value = parameterProperties, Type = nameof(ParameterProperties) }, new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            // This is the default result: when the expression lacks the write marker, no write
            // happens and the own id comes back. The caller cannot tell that apart from a real
            // write that returned the same id.
            String writeParam = parameterProperties.Id;
            if (parameterProperties.WriteExp.Exp.Contains("write by std:"))
            {
                // For "write by std: T", syncParam becomes "T".
                var syncParam = parameterProperties.WriteExp.Exp.Replace("write by std:", "").Trim();
                if (syncParam.Contains("->"))
                {
                    writeParam = WriteMuxParameter(parameterProperties, value, flags);
                }
                else
                {
                    // The string from Write is returned unchanged; if it is empty or blank,
                    // WriteNonStdParameter re-reads the parameter.
                    writeParam = _dataService.Write(syncParam, value, flags);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = writeParam }), LogLevel.Entry);
            return writeParam;
        }

        /// <summary>
        /// Action to perform a nonstd parameter write.
        /// </summary>
        private IParameterOperationResult WriteParameterEx(TELMERIOParameterProperties parameterProperties, Object value, ReadWriteFlags flags)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = nameof(parameterProperties), Value = parameterProperties, Type = nameof(ParameterProperties) }, new Argument() { Name = nameof(value), Value = value, Type = nameof(Object) }, new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            // reply is always replaced before the return, by the mux result, by the WriteEx result
            // or by the DriverError result below.
            IParameterOperationResult reply = null;
            if (parameterProperties.WriteExp.Exp.Contains("write by std:"))
            {
                var syncParam = parameterProperties.WriteExp.Exp.Replace("write by std:", "").Trim();
                if (syncParam.Contains("->"))
                {
                    reply = WriteMuxParameterEx(parameterProperties, value, flags);
                }
                else
                {
                    reply = _dataService.WriteEx(syncParam, value, flags);
                }
            }
            else
            {
                // With no marker the result is DriverError with code 0x00, keyed by DID, whereas
                // WriteNonStdParameterEx uses code 0x7F in its short-cut cases.
                reply = new ParameterWriteResult(parameterProperties.DID, Status.DriverError, 0x00);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(IParameterOperationResult), Value = reply }), LogLevel.Entry);
            return reply;
        }


        /// <summary>
        /// Ex counterpart of WriteMuxParameter. It reads the mux named before "-&gt;", sets the
        /// element named after it to the value and writes the whole structure back, returning the
        /// operation result instead of an id.
        /// </summary>
        private IParameterOperationResult WriteMuxParameterEx(TELMERIOParameterProperties parameterProperties, Object value, ReadWriteFlags flags)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = nameof(parameterProperties), Value = parameterProperties, Type = nameof(ParameterProperties) }, new Argument() { Name = nameof(value), Value = value, Type = nameof(Object) }, new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            IParameterOperationResult reply = null;
            var syncParam = parameterProperties.WriteExp.Exp.Replace("write by std:", "").Trim();
            // Split treats '-' and '>' as separate delimiters, so "MUX->EL" gives "MUX", "" and
            // "EL". Once the empty strings are removed, parts[0] is the mux id and parts[1] is the
            // element id. An id containing '-' or '>' would split into extra parts, and spaces
            // around the arrow remain inside the ids.
            var parts = (syncParam.Split(new char[] { '-', '>' })).ToList();
            parts.RemoveAll(e => (e == "")); //Removing empty space
            // The target needs text on both sides of the arrow; otherwise parts[1] does not exist
            // when the elements are compared below.
            var muxParameter = _dataService.Read(parts[0], flags, true);
            // The structure is written only when the mux reads with NoError and its RawValue
            // carries a non-null element collection.
            if (muxParameter != null && muxParameter.ReadStatus.Status == Status.NoError && muxParameter.RawValue.Elements != null)
            {
                var elements = muxParameter.RawValue;
                // Every element whose Id equals parts[1] gets the value, using exact
                // case-sensitive string equality. If none match, the structure is still written
                // back unchanged.
                foreach (var element in elements.Elements)
                {
                    if (element.Id == parts[1])
                    {
                        element.Value = value;
                    }
                }
                // The whole RawValue, including the elements that were not touched, is written
                // under the mux id, so changing one element means writing the full structure.
                reply = _dataService.WriteEx(muxParameter.ID, elements, flags);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(IParameterOperationResult), Value = reply }), LogLevel.Entry);
            }
            else
            {
                // When the read returned null, parts[0] serves as the id. The result carries
                // status InvalidParameter with code 0x7f, and nothing is written.
                reply = new ParameterWriteResult(muxParameter?.ID ?? parts[0], Status.InvalidParameter, 0x7f);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(IParameterOperationResult), Value = reply }), LogLevel.Entry);
            return reply;
        }

        /// <summary>
        /// Action to perform a nonstd parameter write when it is a multiplexer paramenter.
        /// </summary>
        private String WriteMuxParameter(TELMERIOParameterProperties parameterProperties, Object value, ReadWriteFlags flags)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                List<Argument> args = new List<Argument>() { new Argument() { Name = nameof(parameterProperties), Value = parameterProperties, Type = nameof(ParameterProperties) }, new Argument() { Name = nameof(value), Value = value, Type = nameof(Object) }, new Argument() { Name = nameof(flags), Value = flags, Type = nameof(ReadWriteFlags) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            var syncParam = parameterProperties.WriteExp.Exp.Replace("write by std:", "").Trim();
            // This is the same parsing as in WriteMuxParameterEx: "M->E" gives parts[0] = "M", the
            // mux id, and parts[1] = "E", the element id.
            var parts = (syncParam.Split(new char[] { '-', '>' })).ToList();
            parts.RemoveAll(e => (e == "")); //Removing empty space
            var muxParameter = _dataService.Read(parts[0], flags, true);
            // This check has the same conditions as the Ex version: a successful read and an
            // element collection that is not null.
            if (muxParameter != null && muxParameter.ReadStatus.Status == Status.NoError && muxParameter.RawValue.Elements != null)
            {
                var elements = muxParameter.RawValue;
                foreach (var element in elements.Elements)
                {
                    if (element.Id == parts[1])
                    {
                        element.Value = value;
                    }
                }
                // The caller receives whatever id string the data service returns for the mux
                // write, not the non-standard parameter's id.
                var result = _dataService.Write(muxParameter.ID, elements, flags);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = result }), LogLevel.Entry);
                return result;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(String), Value = parameterProperties.Id }), LogLevel.Entry);
            // After a failed mux read nothing is written and the non-standard parameter's own id
            // is returned. Unless that id is blank, WriteNonStdParameter does not re-read in this
            // case.
            return parameterProperties.Id;
        }

        /// <summary>
        /// Action to build a rule parameter from a ParameterValue.
        /// </summary>
        private RuleParameterValue Build(ParameterValue parameterValue)
        {
            var methodName = System.Reflection.MethodBase.GetCurrentMethod().Name;
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Entry))
            {
                var args = new List<Argument>() { new Argument() { Name = nameof(parameterValue), Value = parameterValue, Type = nameof(ParameterValue) } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "152", _className, methodName, args, null), LogLevel.Entry);
            }
            // The result starts empty, and values that fail to parse just leave the matching part
            // unset, so input with nothing numeric still yields an object.
            RuleParameterValue ruleParameterValue = new RuleParameterValue();
            // Only SynthesisArray and MultiValue read Elements; every other type reads Value
            // alone.
            switch (parameterValue.Type)
            {
                case ValueDataType.SynthesisArray:
                    for (Int32 i = 0; i < parameterValue.Elements.Count; i++)
                    {
                        var element = parameterValue.Elements[i];
                        // Each parsed element is stored in StructureValue under its Id. For
                        // example, elements X="2.5" and Y="n/a" yield only X mapped to 2.5f.
                        // float.TryParse follows the current culture, so the accepted decimal
                        // separator depends on it.
                        if (float.TryParse(element.Value.ToString(), out float parsedSinthensisValue))
                        {
                            ruleParameterValue.StructureValue.Add(element.Id, parsedSinthensisValue);
                        }
                    }
                    break;
                case ValueDataType.MultiValue:
                    for (Int32 i = 0; i < parameterValue.Elements.Count; i++)
                    {
                        // Unparsable entries are dropped rather than replaced by a placeholder, so
                        // positions shift: "1", "x", "3" give the list 1, 3.
                        if (float.TryParse(parameterValue.Elements[i].Value.ToString(), out float parsedMultiValue))
                        {
                            ruleParameterValue.MultiValue.Add(parsedMultiValue);
                        }
                    }
                    break;
                default:
                    // Every other value type goes through Value.ToString(), and SingleValue keeps
                    // its default when parsing fails.
                    if (float.TryParse(parameterValue.Value.ToString(), out float parsedSingleValue))
                    {
                        ruleParameterValue.SingleValue = parsedSingleValue;
                    }
                    break;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Entry, "172", _className, methodName, null, new ReturnValue() { Type = nameof(RuleParameterValue), Value = ruleParameterValue }), LogLevel.Entry);
            return ruleParameterValue;
        }
    }
}
