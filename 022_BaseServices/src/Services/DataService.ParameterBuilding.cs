/*
 * Builds parameter objects from property metadata and a value, optionally registers them in the
 * parameter cache, and formats their display text. Each BuildAndUpdateCachedParameter overload
 * logs its arguments, fills an omitted read or write status with a new GOOD status and an omitted
 * node id with 0, and then forwards to the six-argument overload. That overload builds through
 * BuildDisposableParameter and then caches the result. The shorter BuildDisposableParameter
 * overloads default their statuses in the same way before delegating to the four-argument form.
 * UpdateDisplayValue routes each parameter to exactly one formatter, and the array formatter gets
 * each element's text by building a throwaway parameter for that element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using DiagnosticFrameworkStateMachine;
using MetadataServices.Models;

namespace BaseServices.Services
{
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Keeps the caller's node id and sets both statuses to GOOD, creating new status objects
        /// on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildAndUpdateCachedParameter(ParameterProperties properties, ParameterValue value, byte nodeId, bool updateCache = true)
        {
            string functionName = "BuildAndUpdateCachedParameter";
            // The argument list is built only when service-level logging is enabled, which skips
            // the allocations otherwise. The return-value log further down is written without this
            // check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                args.Add(new Argument { Name = "nodeId", Value = nodeId, Type = "byte" });
                args.Add(new Argument { Name = "updateCache", Value = updateCache, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }
            // For example, a call with nodeId 3 reaches the six-argument overload as (properties,
            // value, 3, GOOD, GOOD, updateCache).
            IParameter retval = BuildAndUpdateCachedParameter(properties, value, nodeId, new ReadWriteStatus { Status = Status.GOOD }, new ReadWriteStatus { Status = Status.GOOD }, updateCache);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
            return retval;
        }

        /// <summary>
        /// Variant without a node id: it keeps the caller's read status, supplies a new GOOD write
        /// status and uses node id 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildAndUpdateCachedParameter(ParameterProperties properties, ParameterValue value, ReadWriteStatus readStatus, bool updateCache = true)
        {
            string functionName = "BuildAndUpdateCachedParameter";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                args.Add(new Argument { Name = "readStatus", Value = readStatus, Type = "ReadWriteStatus" });
                args.Add(new Argument { Name = "updateCache", Value = updateCache, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }

            // Node id 0 is what AddOrUpdateCache receives when this path caches the parameter.
            IParameter retval = BuildAndUpdateCachedParameter(properties, value, 0, readStatus, new ReadWriteStatus() { Status = Status.GOOD }, updateCache);
            
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
            
            return retval;
        }

        /// <summary>
        /// Keeps both the node id and the read status, and supplies only a new GOOD write status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildAndUpdateCachedParameter(ParameterProperties properties, ParameterValue value, byte nodeId, ReadWriteStatus readStatus, bool updateCache = true)
        {
            string functionName = "BuildAndUpdateCachedParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                args.Add(new Argument { Name = "nodeId", Value = nodeId, Type = "byte" });
                args.Add(new Argument { Name = "readStatus", Value = readStatus, Type = "ReadWriteStatus" });
                args.Add(new Argument { Name = "updateCache", Value = updateCache, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }

            IParameter retval = BuildAndUpdateCachedParameter(properties, value, nodeId, readStatus, new ReadWriteStatus() { Status = Status.GOOD }, updateCache);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);

            return retval;
        }

        /// <summary>
        /// Variant without a node id that passes both caller statuses through unchanged and uses
        /// node id 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildAndUpdateCachedParameter(ParameterProperties properties, ParameterValue value,
            ReadWriteStatus readStatus, ReadWriteStatus writeStatus, bool updateCache = true)
        {
            string functionName = "BuildAndUpdateCachedParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                args.Add(new Argument { Name = "readStatus", Value = readStatus, Type = "ReadWriteStatus" });
                args.Add(new Argument { Name = "writeStatus", Value = writeStatus, Type = "ReadWriteStatus" });
                args.Add(new Argument { Name = "updateCache", Value = updateCache, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }

            // Every other BuildAndUpdateCachedParameter overload ends up in the node-id,
            // read-status, write-status form called here.
            IParameter retval = BuildAndUpdateCachedParameter(properties, value, 0, readStatus, writeStatus, updateCache);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
            
            return retval;
        }

        /// <summary>
        /// Terminal overload: it builds the parameter and then, if allowed, caches it and returns
        /// the cached instance.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildAndUpdateCachedParameter(ParameterProperties properties, ParameterValue value, byte nodeId,
            ReadWriteStatus readStatus, ReadWriteStatus writeStatus, bool updateCache = true)
        {
            string functionName = "BuildAndUpdateCachedParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                args.Add(new Argument { Name = "nodeId", Value = nodeId, Type = "byte" });
                args.Add(new Argument { Name = "readStatus", Value = readStatus, Type = "ReadWriteStatus" });
                args.Add(new Argument { Name = "writeStatus", Value = writeStatus, Type = "ReadWriteStatus" });
                args.Add(new Argument { Name = "updateCache", Value = updateCache, Type = "bool" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }

            // Building comes first. If it yields null, nothing reaches the cache.
            IParameter parameter = BuildDisposableParameter(properties, value, readStatus, writeStatus);
            if (parameter != null && updateCache)
            {
                // The parameter is cached before the lookup, so the object returned is whatever
                // the cache holds for this ID after the update. That may be an existing instance
                // rather than the one just built. The new parameter is returned only when the
                // lookup leaves cached null.
                AddOrUpdateCache(parameter, nodeId);
                IParameter cached;
                ParametersCache.TryGetParameter(parameter.ID, out cached);
                IParameter retval = cached ?? parameter;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
                return retval;
            }
            // Reached when updateCache is false or the build returned null. The result is returned
            // exactly as built, possibly null, and the cache is not touched.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = parameter, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
            return parameter;
        }

        /// <summary>
        /// Sets both statuses to new GOOD objects and delegates to the four-argument form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildDisposableParameter(ParameterProperties properties, ParameterValue value)
        {
            string functionName = "BuildDisposableParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }
            IParameter retval = BuildDisposableParameter(properties, value, new ReadWriteStatus() { Status = Status.GOOD }, new ReadWriteStatus() { Status = Status.GOOD });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
            return retval;
        }

        /// <summary>
        /// Keeps the caller's read status and supplies a new GOOD write status.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected IParameter BuildDisposableParameter(ParameterProperties properties, ParameterValue value, ReadWriteStatus readStatus)
        {
            string functionName = "BuildDisposableParameter";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "properties_id", Value = properties?.Id, Type = "uint32_t" });
                args.Add(new Argument { Name = "value", Value = value, Type = "ParameterValue" });
                args.Add(new Argument { Name = "readStatus", Value = readStatus, Type = "ReadWriteStatus" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }
            IParameter retval = BuildDisposableParameter(properties, value, readStatus, new ReadWriteStatus() { Status = Status.GOOD });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, new ReturnValue() { Value = retval, Type = "IParameter" }, null), LogLevel.L6_SERVICE_LOG);
            return retval;
        }

        /// <summary>
        /// Chooses exactly one formatting path, and the order of the checks decides which one
        /// applies. SAE encoding comes first, then a unit mnemonic, then container, array and
        /// enum-array raw types, then the named read-code formatter, then an enumeration. A parameter that has both a
        /// unit mnemonic and an array raw value is therefore formatted by its unit, not as a list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void UpdateDisplayValue(Parameter parameter)
        {
            string functionName = "UpdateDisplayValue";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_SERVICE_LOG))
            {
                List<Argument> args = new List<Argument>();
                args.Add(new Argument { Name = "parameter", Value = parameter, Type = "Parameter" });
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, args, null, null), LogLevel.L6_SERVICE_LOG);
            }

            // The SAE and enum tests read parameter.DataType, while the container, array and
            // enum-array tests read RawValue.Type. Routing therefore depends on both the declared
            // type and the type of the value actually held.
            if (parameter.DataType == ValueDataType.SAE_ENCODED_VALUE)
            {
                UpdateDisplayValueForSaeEncodedValue(parameter);
            }
            else if (!string.IsNullOrEmpty(parameter.Properties.UnitMnemonic))
            {
                UpdateDisplayValueForUnitMnemonic(parameter);
            }
            else if (parameter.RawValue.Type == ValueDataType.VALUE_CONTAINER)
            {
                // A container raw value is formatted by its display format rather than element by
                // element.
                UpdateDisplayValueAccToDisplayFormat(parameter);
            }
            else if (parameter.RawValue.Type == ValueDataType.ARRAY)
            {
                UpdateDisplayValueForArray(parameter);
            }
            else if (parameter.RawValue.Type == ValueDataType.ENUM_ARRAY)
            {
                UpdateDisplayValueForEnumArray(parameter);
            }
            else if (parameter.Properties.DisplayFormat == "IgnitionReadCodeFormatter")
            {
                UpdateDisplayValueForReadCodeFormat(parameter);
            }
            else if (parameter.DataType == ValueDataType.ENUM && parameter.RawValue.Value != null)
            {
                // An enumeration shows its translated name and offers its choices, which the FnP edit picks from.
                BuildEnumDislayValue(parameter);
            }
            else if (parameter.RawValue.Value != null)
            {
                // An unsaved edit takes precedence over the stored value. For example, raw 5 with
                // unsaved 7 formats "7". If RawValue.Value is null and no earlier branch matched,
                // DisplayValue is left as it was.
                string inputValue = parameter.HasUnsavedValue ? parameter.UnsavedValue.Value.ToString() : parameter.RawValue.Value.ToString();
                parameter.DisplayValue = GetDisplayValueFromDisplayFormat(parameter.Properties.DisplayFormat, inputValue, parameter);
            }

            // The exit log carries no return value because the method's only effect is on the
            // parameter passed in.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L6_SERVICE_LOG, Process.Application, _className, functionName, null, null, null), LogLevel.L6_SERVICE_LOG);
            return;
        }
        #region ArrayHelper

        /// <summary>
        /// Joins the display texts of the elements into a bracketed, comma-separated list. Any
        /// element without matching metadata makes the whole result an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateDisplayValueForArray(BaseServices.Models.Parameter parameter)
        {
            // An empty element list gives an empty string, not "[]".
            int count = parameter.RawValue.Elements.Count;
            bool success = true;
            if (count > 0)
            {
                StringBuilder displayValue = new StringBuilder();
                displayValue.Append("[");
                for (int i = 0; i < count; i++)
                {
                    // Each raw element is matched to its metadata by Id among the parent's element
                    // properties. The search is linear for every element, and if Ids repeat the
                    // first match wins.
                    var properties = parameter.Properties.Elements.FirstOrDefault(p => p.Id == parameter.RawValue.Elements[i].Id);
                    if (properties == null)
                    {
                        // One unmatched element stops the loop, so later elements are never built.
                        success = false;
                        break;
                    }

                    // The element inherits the parent's read and write statuses, and its text is
                    // taken from the DisplayValue of the element parameter built here.
                    var itemParameter = BuildDisposableParameter(properties, parameter.RawValue.Elements[i], parameter.ReadStatus, parameter.WriteStatus);
                    displayValue.Append(itemParameter.DisplayValue);
                    // The separator goes only between elements. For example, three elements
                    // showing "a", "b" and "c" give "[a,b,c]".
                    if (i != count - 1)
                    {
                        displayValue.Append(",");
                    }
                }
                displayValue.Append("]");
                // This is assigned even after a failed match, and the check below then replaces
                // it.
                parameter.DisplayValue = displayValue.ToString();

                if (!success)
                {
                    // A partial list such as "[a," is never kept: the display text is cleared
                    // whenever any element lacked metadata.
                    parameter.DisplayValue = string.Empty;
                    return;
                }
            }
            else
            {
                // An empty array shows as an empty string, the same as a failed match, so the two
                // cases look alike to the caller.
                parameter.DisplayValue = string.Empty;
            }
        }
        #endregion
    }
}
