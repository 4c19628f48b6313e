/*
 * Converts numeric values between a unit of measure and the unit chosen by the active unit group:
 * Latin American, metric, UK or USA. The constructor takes the unit, family and conversion tables
 * from system metadata. The public GetCurrentUnit maps a unit, with an optional family, to the
 * group's unit for that family. Conversion then finds the scaler and offset stored under a from/to
 * key, and UnitConversion applies them. ConvertToCurrent converts from a stored unit into the
 * group's unit, ConvertToBase converts in the opposite direction, and changing CurrentUnitGroup
 * changes the result of every later call.
 */
namespace BaseServices.Services
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Applications.Core;
    using Common;
    using Common.Models;
    using MetadataServices.Models;

    /// <summary>
    /// This class use to convert units.
    /// </summary>
    public class UOMService : IUOMService
    {
        /// <summary>
        /// Tag and the constructor's method name come from the same string table entry, and Tag
        /// labels every log line this class writes.
        /// </summary>
        private readonly string Tag;
        private Models.UnitGroup currentUnitGroup;
        /// <summary>
        /// These lookup tables are keyed by family name, by unit name and by a composite from/to
        /// unit key. Their references are taken once in the constructor and never reassigned.
        /// </summary>
        private readonly Dictionary<string, UOMFamily> UomFamilyDict;
        private readonly Dictionary<string, Unit> UomUnitDict;
        private readonly Dictionary<string, UOMConversion> uomConversionDict;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public UOMService(MetadataServices.Metadata.IMetadataService metadataService, Models.UnitGroup unitGroup)
        {
            this.Tag = StringTable.Get(9010U);
            string methodName = StringTable.Get(9010U);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(26U), this.Tag, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
            this.UomFamilyDict = metadataService.SystemMetadata.GetUOMFamily();
            this.UomUnitDict = metadataService.SystemMetadata.GetUnitsMetadata();
            this.uomConversionDict = metadataService.SystemMetadata.GetUOMConversion();
            this.CurrentUnitGroup = unitGroup;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
        }

        /// <summary>
        /// Chooses which unit column of a family is the target. Nothing is cached, so a new value
        /// takes effect on the next conversion.
        /// </summary>
        public Models.UnitGroup CurrentUnitGroup
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] get
            {
                return this.currentUnitGroup;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)] set
            {
                this.currentUnitGroup = value;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ConvertToCurrent(object fromValue, string fromUnit, string associatedUnitFamily, out string toUnit, out object toValue)
        {
            string methodName = StringTable.Get(9034U);
            // The argument list is built only when debug logging is on, but the exit message below
            // is passed to WriteLine without this check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> input = new List<Argument>
      {
        new Argument()
        {
          Name = StringTable.Get(9052U),
          Value = (object) fromUnit,
          Type = StringTable.Get(396U)
        },
        new Argument()
        {
          Name = StringTable.Get(9072U),
          Value = fromValue,
          Type = StringTable.Get(2000U)
        },
        new Argument()
        {
          Name = StringTable.Get(9094U),
          Value = (object) associatedUnitFamily,
          Type = StringTable.Get(396U)
        }
      };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(26U), this.Tag, methodName, input, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
            }
            bool val = false;
            // The outputs start out as the inputs, so an early exit hands back the input unit and
            // value. This covers both unit and family being empty, and a value that does not
            // parse.
            toUnit = fromUnit;
            toValue = fromValue;
            try
            {
                // The conversion goes ahead when either argument is non-empty. When both are
                // empty, the method returns false and echoes the inputs.
                if (!string.IsNullOrEmpty(associatedUnitFamily) || !string.IsNullOrEmpty(fromUnit))
                {
                    double result;
                    // The value is formatted with ToString and parsed again, so a boxed int, a
                    // decimal or a numeric string all qualify. A null value throws here and lands
                    // in the catch block, which restores both outputs.
                    val = double.TryParse(fromValue.ToString(), out result);
                    if (val)
                    {
                        // The target is the active group's unit for the family. For example, if
                        // unit A belongs to a family whose metric unit is B and the group is
                        // metric, toUnit becomes B and the key A, separator, B is looked up.
                        toUnit = this.GetCurrentUnit(fromUnit, associatedUnitFamily);
                        val = this.UnitConversion(fromUnit, result, toUnit, out toValue);
                        // When no conversion applies, including when the target equals fromUnit,
                        // the reported unit goes back to fromUnit. toValue is left as the parsed
                        // double that UnitConversion set.
                        if (!val)
                            toUnit = fromUnit;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception, such as a family missing from the family table, resets both
                // outputs to the inputs before the error is logged.
                toUnit = fromUnit;
                toValue = fromValue;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, StringTable.Get(456U), this.Tag, methodName, (List<Argument>) null, (ReturnValue) null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, new ReturnValue()
            {
                Value = toValue,
                Type = StringTable.Get(2000U)
            }, (Exception) null), LogLevel.DEBUG);
            return val;
        }

        /// <summary>
        /// Applies the linear formula rate * Scaler + Offset; for example, with Scaler 1.8 and
        /// Offset 32, a rate of 100 becomes 212. When no conversion record exists, it returns false
        /// and outputs the unconverted rate as a double.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool UnitConversion(string rateUnit, double rate, string currentUnit, out object toCurrentRate)
        {
            bool flag = false;
            UOMConversion uomconversion = this.Conversion(rateUnit, currentUnit);
            if (uomconversion != null)
            {
                if (!rateUnit.Equals(currentUnit))
                    toCurrentRate = (object) (rate * uomconversion.Scaler + uomconversion.Offset);
                else
                    toCurrentRate = (object) rate;
                // Formats the result and parses it again under the current culture, which leaves a
                // boxed double in the output.
                toCurrentRate = (object) double.Parse(toCurrentRate.ToString());
                flag = true;
            }
            else
            {
                toCurrentRate = (object) rate;
                flag = false;
            }
            return flag;
        }

        /// <summary>
        /// Returns null when the two units are equal or when no record is stored under the
        /// composite key, so equal units never count as a conversion. A null fromUnit throws on the
        /// Equals call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private UOMConversion Conversion(string fromUnit, string toUnit)
        {
            string methodName = StringTable.Get(9138U);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> input = new List<Argument>
      {
        new Argument()
        {
          Name = StringTable.Get(9052U),
          Value = (object) fromUnit,
          Type = StringTable.Get(396U)
        },
        new Argument()
        {
          Name = StringTable.Get(9162U),
          Value = (object) toUnit,
          Type = StringTable.Get(396U)
        }
      };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(26U), this.Tag, methodName, input, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
            }
            UOMConversion uomconversion = (UOMConversion) null;
            if (!fromUnit.Equals(toUnit))
            {
                // The key is fromUnit, then a separator from the string table, then toUnit.
                // Direction therefore matters: A to B and B to A are separate entries.
                string key = fromUnit + StringTable.Get(9178U) + toUnit;
                if (this.uomConversionDict.ContainsKey(key))
                    uomconversion = this.uomConversionDict[key];
            }
            // The exit message is written only when a record was found.
            if (uomconversion != null)
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, new ReturnValue()
                {
                    Type = StringTable.Get(9186U),
                    Value = (object) uomconversion
                }, (Exception) null), LogLevel.DEBUG);
            return uomconversion;
        }

        /// <summary>
        /// Runs the five-argument overload and drops the resolved unit. The converted value and the
        /// success flag are passed through unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ConvertToCurrent(object fromValue, string fromUnit, string unitFamily, out object toValue)
        {
            string toUnit = string.Empty;
            string methodName = StringTable.Get(9034U);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> input = new List<Argument>
      {
        new Argument()
        {
          Name = StringTable.Get(9072U),
          Value = fromValue,
          Type = StringTable.Get(2000U)
        },
        new Argument()
        {
          Name = StringTable.Get(9052U),
          Value = (object) fromUnit,
          Type = StringTable.Get(396U)
        },
        new Argument()
        {
          Name = StringTable.Get(9216U),
          Value = (object) unitFamily,
          Type = StringTable.Get(396U)
        }
      };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(26U), this.Tag, methodName, input, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
            }
            bool flag = this.ConvertToCurrent(fromValue, fromUnit, unitFamily, out toUnit, out toValue);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, new ReturnValue()
            {
                Value = toValue,
                Type = StringTable.Get(2000U)
            }, (Exception) null), LogLevel.DEBUG);
            return flag;
        }

        /// <summary>
        /// Works in the opposite direction to ConvertToCurrent. fromValue is taken to be in the
        /// active group's unit for toUnit's family and is converted into toUnit.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ConvertToBase(object fromValue, string toUnit, string unitFamily, out object toValue)
        {
            toValue = (object) null;
            string methodName = StringTable.Get(9034U);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> input = new List<Argument>
      {
        new Argument()
        {
          Name = StringTable.Get(9072U),
          Value = fromValue,
          Type = StringTable.Get(2000U)
        },
        new Argument()
        {
          Name = StringTable.Get(9162U),
          Value = (object) toUnit,
          Type = StringTable.Get(396U)
        },
        new Argument()
        {
          Name = StringTable.Get(9216U),
          Value = (object) unitFamily,
          Type = StringTable.Get(396U)
        }
      };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(26U), this.Tag, methodName, input, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
            }
            bool flag = false;
            // There is no unit output here to restore. If the value parses but no conversion
            // exists, toValue becomes the parsed double; if the value does not parse, toValue
            // stays as fromValue.
            toValue = fromValue;
            try
            {
                // As in ConvertToCurrent, the conversion goes ahead when either argument is
                // non-empty, and a null fromValue throws into the catch block.
                if (!string.IsNullOrEmpty(unitFamily) || !string.IsNullOrEmpty(toUnit))
                {
                    double result;
                    flag = double.TryParse(fromValue.ToString(), out result);
                    if (flag)
                    {
                        // The source unit is worked out from toUnit itself. For example, with
                        // toUnit B in a family whose metric unit is A and the group set to metric,
                        // the key A, separator, B is used, the reverse of ConvertToCurrent.
                        string fromUnit = this.GetCurrentUnit(toUnit, unitFamily);
                        flag = this.UnitConversion(fromUnit, result, toUnit, out toValue);
                    }
                }
            }
            catch (Exception ex)
            {
                toValue = fromValue;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, StringTable.Get(456U), this.Tag, methodName, (List<Argument>) null, (ReturnValue) null, ex), LogLevel.ERROR);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, new ReturnValue()
            {
                Value = toValue,
                Type = StringTable.Get(2000U)
            }, (Exception) null), LogLevel.DEBUG);
            return flag;
        }

        /// <summary>
        /// When both a unit and a family are given, the unit must list that family; otherwise an
        /// error is logged and fromUnit itself is returned. When only a unit is given, its first
        /// listed family is used. An unknown unit, or an empty fromUnit, leaves the family null and
        /// the result is an empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetCurrentUnit(string fromUnit, string associatedUnitFamily = null)
        {
            string methodName = StringTable.Get(9240U);
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(26U), this.Tag, methodName, new List<Argument>()
        {
          new Argument()
          {
            Name = StringTable.Get(9052U),
            Value = (object) fromUnit,
            Type = StringTable.Get(396U)
          }
        }, (ReturnValue) null, (Exception) null), LogLevel.DEBUG);
            string currentUnit1 = (string) null;
            Unit unit = (Unit) null;
            UOMFamily uomFamily = (UOMFamily) null;
            if (!string.IsNullOrEmpty(fromUnit) && !string.IsNullOrEmpty(associatedUnitFamily))
            {
                if (this.UomUnitDict.ContainsKey(fromUnit))
                    unit = this.UomUnitDict[fromUnit];
                if (unit != null)
                {
                    // Reads the family table through its indexer, so a family that the unit lists
                    // but the table lacks throws KeyNotFoundException.
                    if (unit.UnitFamilies.Contains(associatedUnitFamily))
                        uomFamily = this.UomFamilyDict[associatedUnitFamily];
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, StringTable.Get(9272U) + associatedUnitFamily + StringTable.Get(9358U) + fromUnit + StringTable.Get(9410U), this.Tag, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), LogLevel.ERROR);
                        // Because fromUnit is returned, the callers' source and target units are
                        // the same, so Conversion finds no record and the numeric value is not
                        // converted.
                        return fromUnit;
                    }
                }
            }
            else if (!string.IsNullOrEmpty(fromUnit))
            {
                if (this.UomUnitDict.ContainsKey(fromUnit))
                    unit = this.UomUnitDict[fromUnit];
                if (unit != null)
                {
                    // UnitFamilies may be null. Its first entry is taken as the unit's family, and
                    // a name missing from the family table leaves the family null.
                    string key = unit.UnitFamilies?.FirstOrDefault<string>();
                    if (key != null && this.UomFamilyDict.ContainsKey(key))
                        uomFamily = this.UomFamilyDict[key];
                }
                else
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, (ReturnValue) null, (Exception) null), LogLevel.ERROR);
            }
            // Maps the chosen family to the active group's unit; a null family gives an empty
            // string.
            currentUnit1 = this.GetCurrentUnit(uomFamily);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, StringTable.Get(46U), this.Tag, methodName, (List<Argument>) null, new ReturnValue()
            {
                Value = (object) currentUnit1,
                Type = StringTable.Get(396U)
            }, (Exception) null), LogLevel.DEBUG);
            return currentUnit1;
        }

        /// <summary>
        /// Picks the family's unit column that matches CurrentUnitGroup. A null family, or a group
        /// outside the four listed cases, returns an empty string.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private string GetCurrentUnit(UOMFamily family)
        {
            string str = string.Empty;
            if (family != null)
            {
                switch (this.CurrentUnitGroup)
                {
                    case Models.UnitGroup.UnitGroupLA:
                        str = family.LatinAmericanUnit;
                        break;
                    case Models.UnitGroup.UnitGroupMetric:
                        str = family.MetricUnit;
                        break;
                    case Models.UnitGroup.UnitGroupUK:
                        str = family.UkUnit;
                        break;
                    case Models.UnitGroup.UnitGroupUSA:
                        str = family.UsaUnit;
                        break;
                }
            }
            return str;
        }
    }
}
