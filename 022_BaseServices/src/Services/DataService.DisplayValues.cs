/*
 * Builds the text shown for a parameter for each value kind: array, plain, analog and enum. It
 * also checks raw values against their limits, converts values to base units, caches parameters
 * and shuts the service down. An array is rendered by building a short-lived Parameter for each
 * element with BuildDisposableParameter, which calls UpdateDisplayValue, and each element is
 * stored in ParametersCache through AddOrUpdateCache. The analog and plain paths end in
 * UpdateDisplayValueAccToDisplayFormat, which reformats DisplayValue with
 * GetDisplayValueFromDisplayFormat. Most methods log entry and exit through MsgLogger, and they
 * build the argument list only when debug logging is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using MetadataServices.Models;
using MetadataServices.Services;
using Metadata = MetadataServices.Metadata;

namespace BaseServices.Services
{
    /// <summary>
    /// Data service provider
    /// </summary>
    public partial class DataService : IDataService
    {
        /// <summary>
        /// Sets DisplayValue to a braced list of the element display values, and caches each
        /// element as its own parameter along the way. The result is empty when there are no
        /// elements, or when any element index has no matching property.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildArrayDisplayValue(Parameter parameter)
        {
            // The element count comes from the raw value, so any property elements beyond this
            // count are ignored.
            var dataLength = parameter.RawValue.Elements.Count;
            var hasParameterProperties = true;

            if (dataLength > 0)
            {
                var totalDisplayString = new System.Text.StringBuilder();
                totalDisplayString.Append("{");

                for (var index = 0; index < dataLength; index++)
                {
                    // An element needs a property whose Index equals its position. The first miss
                    // stops the loop, and the partly built string is thrown away further down.
                    if (parameter.Properties.Elements.FirstOrDefault(p => p.Index == index) == null)
                    {
                        hasParameterProperties = false;
                        break;
                    }

                    totalDisplayString.Append(" [");

                    // The property is taken by position in the list, not from the match found
                    // above, and the parent's read and write status is passed to every element.
                    var disposableParameter = BuildDisposableParameter(parameter.Properties.Elements[index], parameter.RawValue.Elements[index], parameter.ReadStatus, parameter.WriteStatus);
                    if (disposableParameter != null)
                    {
                        // Each element parameter goes into the shared cache under node id 0, even
                        // when the final array text ends up empty.
                        AddOrUpdateCache(disposableParameter, 0);
                        totalDisplayString.Append(disposableParameter.DisplayValue);
                    }

                    // The last element gets a closing "] " and the others get "], ". For elements
                    // shown as A and B the text is "{ [A],  [B] }", with two spaces after the
                    // comma because " [" follows.
                    if (index != dataLength - 1)
                    {
                        totalDisplayString.Append("], ");
                    }
                    else
                    {
                        totalDisplayString.Append("] ");
                    }
                }

                totalDisplayString.Append("}");

                parameter.DisplayValue = totalDisplayString.ToString();

                // Overrides the assembled text when the property check failed, so a half-built
                // list is never shown.
                if (!hasParameterProperties)
                {
                    parameter.DisplayValue = string.Empty;
                }
            }
            else
            {
                // An empty raw array shows as an empty string, not as a no-data text.
                parameter.DisplayValue = string.Empty;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildPlainDisplayValue(Parameter parameter)
        {
            // Only values strictly between 0 and uint.MaxValue are shown. Zero, negative values
            // and anything at or above the limit get the translated "TxtNoData" text. A null value
            // converts to 0 and also shows no data.
            if (Convert.ToDouble(parameter.RawValue.Value) > 0 && Convert.ToDouble(parameter.RawValue.Value) < uint.MaxValue) //uint max value
            {
                // The raw text is formatted afterwards by the display-format step.
                parameter.DisplayValue = parameter.RawValue.Value.ToString();
                UpdateDisplayValueAccToDisplayFormat(parameter);
            }
            else
            {
                parameter.DisplayValue = MetadataService.TranslationMetadata.Get("TxtNoData", Metadata.TargetMetadataType.Mdss);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildAnalogDisplayValue(Parameter parameter)
        {
            var unit = parameter.Properties.UnitMnemonic;
            // A pending unsaved edit takes priority, so the display reflects the value the user
            // entered and not the last value read.
            var rawvalue = parameter.HasUnsavedValue ? parameter.UnsavedValue.Value : parameter.RawValue.Value;

            // These starting values are overwritten by the out arguments of the conversion calls
            // below.
            var baseUnitName = unit;
            var baseDisplayValue = rawvalue;

            var defaultUnit = string.Empty;
            // A null unit family is passed on as an empty string.
            if (parameter.Properties.UnitFamily != null)
            {
                defaultUnit = parameter.Properties.UnitFamily;
            }

            // Converts the value from the parameter's own unit into the currently selected unit.
            // The unit name returned is translated to become DisplayUnit.
            UoMService.ConvertToCurrent(rawvalue.ToString(), unit, defaultUnit, out baseUnitName, out baseDisplayValue);
            parameter.DisplayUnit = MetadataService.UnitTranslationMetadata.Get(baseUnitName, Metadata.TargetMetadataType.Mdss);
            parameter.DisplayValue = baseDisplayValue.ToString();

            // The minimum limit goes through the same unit conversion, reusing the same out
            // variables.
            UoMService.ConvertToCurrent(parameter.Properties.Min, unit, defaultUnit, out baseUnitName, out baseDisplayValue);

            double baseNum;
            // A parseable minimum is rounded up to the precision of the display format. A value
            // that does not parse keeps its converted form.
            if (double.TryParse(baseDisplayValue.ToString(), out baseNum))
            {
                baseDisplayValue = Common.Models.Conversions.GetCeilingValue(baseNum, parameter.Properties.DisplayFormat);
            }

            var minDisplay = baseDisplayValue.ToString();

            // The maximum is converted the same way but rounded down, so both limits are rounded
            // toward the inside of the range.
            UoMService.ConvertToCurrent(parameter.Properties.Max, unit, defaultUnit, out baseUnitName, out baseDisplayValue);

            double maxNum;
            if (double.TryParse(baseDisplayValue.ToString(), out maxNum))
            {
                baseDisplayValue = Common.Models.Conversions.GetFloorValue(maxNum, parameter.Properties.DisplayFormat);
            }

            var maxDisplay = baseDisplayValue.ToString();

            // Limits for the HEX format skip display formatting and keep their rounded decimal
            // text.
            if (parameter.Properties.DisplayFormat != "HEX")
            {
                minDisplay = GetDisplayValueFromDisplayFormat(parameter.Properties.DisplayFormat, minDisplay, parameter);
                maxDisplay = GetDisplayValueFromDisplayFormat(parameter.Properties.DisplayFormat, maxDisplay, parameter);
            }

            parameter.MinLimit = minDisplay;
            parameter.MaxLimit = maxDisplay;

            // Runs last because it reformats the DisplayValue set above.
            UpdateDisplayValueAccToDisplayFormat(parameter);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void BuildEnumDislayValue(Parameter parameter)
        {
            // The numeric key is read from the unsaved value when there is one, otherwise from the
            // raw value.
            var intRawValue = parameter.HasUnsavedValue ? parameter.UnsavedValueAs<int>() : parameter.RawValueAs<int>();

            // A null enumeration list gives a null match, and that falls through to the translated
            // unknown-value text.
            var enumInfo = parameter.Properties.Enumerations?.Find(enN => enN.Key == intRawValue);

            if (enumInfo != null)
            {
                parameter.DisplayValue = MetadataService.TranslationMetadata.Get(enumInfo.Mnemonic, Metadata.TargetMetadataType.Mdss);
            }
            else
            {
                parameter.DisplayValue = MetadataService.TranslationMetadata.Get("TxtCommConstValuedUnknown", Metadata.TargetMetadataType.Mdss);
            }

            // The key-to-text map is built only once. Later calls leave an existing map as it is,
            // and Dictionary.Add throws ArgumentException if two enumerations share a key.
            if (parameter.PossibleEnumerations == null && parameter.Properties.Enumerations != null)
            {
                parameter.PossibleEnumerations = new Dictionary<int, string>();
                foreach (var e in parameter.Properties.Enumerations)
                {
                    parameter.PossibleEnumerations.Add(e.Key, MetadataService.TranslationMetadata.Get(e.Mnemonic, Metadata.TargetMetadataType.Mdss));
                }
            }
        }

        /// <summary>
        /// Returns RawValue when the value is valid and null otherwise. Numeric types are converted
        /// to the base unit, checked against Properties.Min and Properties.Max, and written back to
        /// RawValue. Enum values must match a listed key. String, ASCII and Time values always get
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual ParameterValue ValidateParameterValue(Parameter parameter)
        {
            var methodName = "ValidateParameterValue";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> inputArguments = new List<Argument> { new Argument { Name = nameof(parameter), Value = parameter, Type = "Parameter" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, inputArguments), LogLevel.Debug);
            }

            if (parameter.Properties.DataType != ValueDataType.Enum &&
                parameter.Properties.DataType != ValueDataType.String &&
                parameter.Properties.DataType != ValueDataType.ASCII &&
                parameter.Properties.DataType != ValueDataType.Time)
            {
                double rawValue;

                // The value is parsed from its string form, so text that does not parse as a
                // double is logged as invalid and returns null.
                if (double.TryParse(parameter.RawValue.Value.ToString(), out rawValue))
                {
                    var defaultUnit = string.Empty;
                    if (parameter.Properties.UnitFamily != null)
                    {
                        defaultUnit = parameter.Properties.UnitFamily;
                    }

                    // The value is converted into the base unit before the range test, so Min and
                    // Max are compared in base units. The cast expects the converter to return a
                    // double.
                    UoMService.ConvertToBase(rawValue, parameter.Properties.UnitMnemonic, defaultUnit, out object convertedValue);
                    rawValue = (double)convertedValue;

                    // Both bounds are inclusive. A value outside them leaves RawValue unchanged
                    // and falls through to return null.
                    if (rawValue >= parameter.Properties.Min && rawValue <= parameter.Properties.Max)
                    {
                        // When the raw value wraps a ParameterValue, the inner value is replaced
                        // so that the wrapper object stays in place.
                        if (parameter.RawValue.Value is ParameterValue)
                        {
                            (parameter.RawValue.Value as ParameterValue).Value = rawValue;
                        }
                        else
                        {
                            parameter.RawValue.Value = rawValue;
                        }

                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodSuccess, _className, methodName, null, new ReturnValue { Value = parameter.RawValue, Type = "ParameterValue" }), LogLevel.Debug);
                        return parameter.RawValue;
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, LogMsgType.MethodExit + $"Value: {parameter.RawValue.Value} is out of range for {parameter.Properties.Id}.", _className, methodName, null, new ReturnValue { Value = parameter.RawValue, Type = "ParameterValue" }), LogLevel.Warn);
                    }
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, LogMsgType.MethodExit + $"Value: {parameter.RawValue.Value} is invalid for {parameter.Properties.Id}.", _className, methodName, null, new ReturnValue { Value = parameter.RawValue, Type = "ParameterValue" }), LogLevel.Warn);
                }
            }
            else if (parameter.Properties.DataType == ValueDataType.Enum)
            {
                if (parameter.Properties.Enumerations.Any(e => e.Key == parameter.RawValueAs<int>()))
                {
                    // Writes back the matched key, which equals the key that was tested. The
                    // effect is to store it as the int taken from RawValueAs.
                    parameter.RawValue.Value = parameter.Properties.Enumerations.FirstOrDefault(e => e.Key == parameter.RawValueAs<int>()).Key;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodSuccess, _className, methodName, null, new ReturnValue { Value = parameter.RawValue, Type = "ParameterValue" }), LogLevel.Debug);
                    return parameter.RawValue;
                }
                else
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Warn, LogMsgType.MethodExit + $"Value: {parameter.RawValue.Value} is invalid for {parameter.Properties.Id}.", _className, methodName, null, new ReturnValue { Value = parameter.RawValue, Type = "ParameterValue" }), LogLevel.Warn);
                }
            }

            // Reached after every warning branch, and also for the string, ASCII and Time types,
            // which are never checked.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName), LogLevel.Debug);
            return null;
        }

        /// <summary>
        /// Converts a value into the parameter's base unit. When properties is null or id is blank
        /// it returns the value untouched. The id is used only for this check.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected object ConvertToBaseUnit(string id, ParameterProperties properties, object value)
        {
            var methodName = "ConvertToBaseUnit";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> inputArguments = new List<Argument> { new Argument { Name = nameof(id), Value = id, Type = "string" }, new Argument { Name = nameof(properties), Value = properties, Type = "ParameterProperties" }, new Argument { Name = nameof(value), Value = value, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, inputArguments), LogLevel.Debug);
            }

            if (properties != null && !string.IsNullOrWhiteSpace(id))
            {
                var defaultUnit = string.Empty;
                // A missing unit family becomes an empty default unit, the same as in the other
                // conversion paths.
                if (properties.UnitFamily != null)
                {
                    defaultUnit = properties.UnitFamily;
                }

                UoMService.ConvertToBase(value, properties.UnitMnemonic, defaultUnit, out object convertedValue);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName, null, new ReturnValue { Value = convertedValue, Type = "object" }), LogLevel.Debug);
                return convertedValue;
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodSuccessNotNeeded, _className, methodName, null, new ReturnValue { Value = value, Type = "object" }), LogLevel.Debug);
            return value;
        }

        /// <summary>
        /// Stores the parameter in ParametersCache. The nodeId argument is only logged here and is
        /// not passed to the cache.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected virtual void AddOrUpdateCache(IParameter parameter, byte nodeId = 0)
        {
            var methodName = "AddOrUpdateToCache";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> inputArguments = new List<Argument> { new Argument { Name = nameof(parameter), Value = parameter, Type = "IParameter" }, new Argument { Name = nameof(nodeId), Value = nodeId, Type = "byte" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, inputArguments), LogLevel.Debug);
            }

            ParametersCache.AddOrUpdate(parameter);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName), LogLevel.Debug);
        }

        /// <summary>
        /// Builds a Parameter that is not otherwise tracked, for one element of an array. Its
        /// display name and display value are filled in as far as properties and value allow, and
        /// the given read and write status is always copied onto it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private IParameter BuildDisposableParameter(ParameterProperties properties, ParameterValue value, ReadWriteStatus readStatus, ReadWriteStatus writeStatus)
        {
            var methodName = "BuildDisposableParameter";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> inputArguments = new List<Argument> { new Argument { Name = nameof(properties.Id), Value = properties?.Id, Type = "string" }, new Argument { Name = nameof(value), Value = value, Type = "ParameterValue" }, new Argument { Name = nameof(readStatus), Value = readStatus, Type = "ReadWriteStatus" }, new Argument { Name = nameof(writeStatus), Value = writeStatus, Type = "ReadWriteStatus" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, inputArguments), LogLevel.Debug);
            }

            // This instance is kept only when properties or value is null. Otherwise it is
            // replaced by the fully initialised one below.
            Parameter disposableParameter = new Parameter(properties);

            if (properties != null && value != null)
            {
                disposableParameter = new Parameter(properties)
                {
                    DisplayName = MetadataService.TranslationMetadata.Get(properties.NameMnemonic, Metadata.TargetMetadataType.Mdss),
                    RawValue = value
                };
                // The display value is computed only when a raw value exists. With properties but
                // no value, only the translated name is set.
                UpdateDisplayValue(disposableParameter);
            }
            else if (properties != null)
            {
                disposableParameter.DisplayName = MetadataService.TranslationMetadata.Get(properties.NameMnemonic, Metadata.TargetMetadataType.Mdss);
            }

            // Statuses are copied in every case, including when properties is null.
            disposableParameter.ReadStatus = readStatus;
            disposableParameter.WriteStatus = writeStatus;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, null, new ReturnValue { Value = disposableParameter, Type = "Parameter" }), LogLevel.Debug);
            return disposableParameter;
        }

        /// <inheritdoc/>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Teardown()
        {
            string methodName = nameof(Teardown);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName), LogLevel.Debug);
            // Closes the system metadata connection first, then clears IsInitialized, so the
            // service reports itself uninitialised only after the connection is closed.
            MetadataService.SystemMetadata.CloseConnection();

            IsInitialized = false;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName), LogLevel.Debug);
        }

        /// <summary>
        /// Reformats DisplayValue with the property's display format. When the raw value type is
        /// Unknown, the formatter gets an empty string instead of the current text.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UpdateDisplayValueAccToDisplayFormat(Parameter parameter)
        {
            var methodName = "UpdateDisplayValueAccToDisplayFormat";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                List<Argument> inputArguments = new List<Argument> { new Argument { Name = nameof(parameter), Value = parameter, Type = "Parameter" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodEntry, _className, methodName, inputArguments), LogLevel.Debug);
            }

            var value = string.Empty;
            if (parameter.RawValue.Type != ValueDataType.Unknown)
            {
                // The current DisplayValue is the input here, so callers must set it before
                // calling this method.
                value = parameter.DisplayValue.ToString();
            }

            value = GetDisplayValueFromDisplayFormat(parameter.Properties.DisplayFormat, value, parameter);
            parameter.DisplayValue = value;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, LogMsgType.MethodExit, _className, methodName), LogLevel.Debug);
        }
    }
}
