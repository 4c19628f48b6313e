/*
 * Validates outgoing parameter values against controller metadata and writes the accepted ones
 * through the comm service. Write builds a Parameter for each key from GetProperties and checks
 * that the controller's field-write-enable flag reads 1. It keeps a value only when
 * ValidateParameterValue returns non-null; rejected or blocked values are logged and dropped, not
 * thrown. Numeric values are converted to base units before the Min/Max check, and the converted
 * number is stored back into the same value object, so the base-unit value is what gets written.
 */
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using MetadataServices.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TorveTro.Services
{
    public class NorledorDataService : DataService
    {
        readonly string ClassName = nameof(NorledorDataService);

        public NorledorDataService(ICommService service, IMetadataService metadataService, UnitGroup unitGroup)
            : base(service, metadataService, unitGroup)
        {
        }

        /// <summary>
        /// Returns the ids that CommService.Write reports. The comm service is called even when
        /// every value was rejected, and then it receives an empty dictionary.
        /// </summary>
        public override List<string> Write(Dictionary<string, object> values, ReadWriteFlags flags)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(values), Value = values, Type = EtType.Dictionary },
                    new Argument { Name = nameof(flags), Value = flags, Type = flags.GetType().ResolveType() }
                };

                MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                    args, logLevel: LogLevel.VERBOSE);
            }

            Dictionary<string, ParameterValue> valuesToWrite = new Dictionary<string, ParameterValue>();
            foreach (KeyValuePair<string, object> item in values)
            {
                // The flag is read from the controller once per item, so a switch change during
                // the loop affects only the remaining items. With the switch off, each item logs
                // one error and nothing is queued.
                if (ReadFieldModeFlag())
                {
                    ParameterValue paramValue = new ParameterValue(null);
                    paramValue.Id = item.Key;
                    paramValue.Value = item.Value;
                    // Properties come from metadata by id. The value object is attached as
                    // RawValue so that validation can rewrite it in place.
                    Parameter parameter = new Parameter(GetProperties(paramValue.Id));
                    parameter.RawValue = paramValue;

                    // A non-null result means the value passed. By then paramValue itself holds
                    // the base-unit number or the enum key, and that object is what gets queued.
                    if (this.ValidateParameterValue(parameter) != null)
                    {
                        valuesToWrite.Add(item.Key, paramValue);
                    }
                }
                else
                {
                    MsgLogger.Instance.Log(new Exception("Field mode switch is off: Could not write data to controller."), LogLevel.ERROR);
                }
            }

            List<string> paramIds = CommService.Write(valuesToWrite);

            MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                logLevel: LogLevel.VERBOSE
                , returnValue: new ReturnValue
                {
                    Type = paramIds.GetType().ResolveType(),
                    Value = paramIds
                });

            return paramIds;
        }

        /// <summary>
        /// Returns the validated RawValue, or null after logging an error when the value fails. The
        /// null is what makes Write drop the item.
        /// </summary>
        protected override ParameterValue ValidateParameterValue(Parameter parameter)
        {
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                var args = new List<Argument>
                {
                    new Argument { Name = nameof(parameter), Value = parameter, Type = parameter.GetType().ResolveType() }
                };

                MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                    args, logLevel: LogLevel.VERBOSE);
            }

            // Every data type other than Enum, String, Array and Boolean is treated as numeric.
            // String, Array and Boolean skip both branches and reach the final return null, so
            // Write does not queue them.
            if (parameter.Properties.DataType != ValueDataType.Enum
                && parameter.Properties.DataType != ValueDataType.String
                && parameter.Properties.DataType != ValueDataType.Array
                && parameter.Properties.DataType != ValueDataType.Boolean)
            {
                double rawValue;
                // Parsing goes through ToString, so both a boxed number and a numeric string work.
                // For example, "12.5" parses to 12.5, while "abc" fails and is logged as not
                // convertible.
                if (double.TryParse(parameter.RawValue.Value.ToString(), out rawValue))
                {
                    // Without a unit family an empty family is passed, as the base class does.
                    string uom = parameter.Properties.UnitFamily != null ? parameter.Properties.UnitFamily : string.Empty;
                    object rawValueBase;
                    UoMService.ConvertToBase(rawValue, parameter.Properties.UnitMnemonic, uom, out rawValueBase);

                    // Min and Max are in the parameter's own (base) unit, so the converted value
                    // is compared, as the base class does, and stored when it passes.
                    rawValue = (double)rawValueBase;
                    // Both bounds are inclusive. With Min 0 and Max 100, a converted 100 passes
                    // and 100.5 is rejected.
                    if (rawValue >= parameter.Properties.Min &&
                        rawValue <= parameter.Properties.Max)
                    {
                        // When the raw value wraps another ParameterValue, the number goes into
                        // the inner one and the outer wrapper is kept.
                        if (parameter.RawValue.Value is ParameterValue)
                        {
                            (parameter.RawValue.Value as ParameterValue).Value = rawValue;
                        }
                        else
                        {
                            parameter.RawValue.Value = rawValue;
                        }

                        MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                            logLevel: LogLevel.VERBOSE
                            , returnValue: new ReturnValue
                            {
                                Type = parameter.RawValue.GetType().ResolveType(),
                                Value = parameter.RawValue
                            });

                        return parameter.RawValue;
                    }
                    else
                    {
                        // The message shows the unconverted value, since RawValue is only
                        // overwritten when the check passes.
                        MsgLogger.Instance.Log(new Exception($"The value {parameter.RawValue.Value} being set on parameter with Id {parameter.Properties.Id} is out of range."), LogLevel.ERROR);
                    }
                }
                else
                {
                    MsgLogger.Instance.Log(new Exception($"Value {parameter.RawValue.Value} being set on parameter with Id {parameter.Properties.Id} could not be converted to a double."), LogLevel.ERROR);
                }
            }
            else if (parameter.Properties.DataType == ValueDataType.Enum)
            {
                // Only a value equal to one of the metadata's enumeration keys is accepted. The
                // matching key is stored back, so the raw value becomes that int key.
                if (parameter.Properties.Enumerations.Any(o => o.Key == parameter.RawValueAs<int>()))
                {
                    parameter.RawValue.Value = parameter.Properties.Enumerations.FirstOrDefault(o => o.Key == parameter.RawValueAs<int>()).Key;

                    MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                        logLevel: LogLevel.VERBOSE
                        , returnValue: new ReturnValue
                        {
                            Type = parameter.RawValue.GetType().ResolveType(),
                            Value = parameter.RawValue
                        });

                    return parameter.RawValue;
                }
                else
                {
                    MsgLogger.Instance.Log(new Exception($"The value {parameter.RawValue.Value} being set on parameter with Id {parameter.Properties.Id} is not valid."), LogLevel.ERROR);
                }
            }

            MsgLogger.Instance.WriteLine(this.ClassName, MethodBase.GetCurrentMethod().Name,
                logLevel: LogLevel.VERBOSE);

            return null;
        }

        private bool ReadFieldModeFlag()
        {
            // Read Flag from controller to determine if allowed to write
            ParameterValue fieldMode = CommService.Read(NorledorApplicationMetadata.Constants.FIELD_WRITE_ENABLE, true);
            // A null read or a null value counts as disabled, and so does any value other than 1,
            // such as 0 or 2.
            if (fieldMode != null && fieldMode.Value != null)
            {
                if (fieldMode.ValueAs<uint>() == 1)
                {
                    return true;
                }
            }

            return false;
        }
        public override void Initialize(Dictionary<string, ICommService> subSystemCommServices = null)
        {
            base.Initialize(subSystemCommServices);
            // The flag is set only after base initialization returns. If that call throws, it
            // stays unchanged.
            this.IsInitialized = true;
        }
    }
}
