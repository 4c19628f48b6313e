/*
 * Presents one Parameter to the UI as a row that can be selected, dragged and flagged for
 * monitoring, passing on the parameter's name, ID, unit and value and tracking the lowest and
 * highest value seen. The constructor subscribes to the parameter's PropertyChanged, and each
 * change is renamed into this view model's own notifications. A new DisplayValue also feeds
 * UpdateMinMax, which uses ExtractDataAndGetSeconds, chosen by the parameter's DisplayFormat, to
 * turn the new value and the stored Minimum and Maximum strings into comparable numbers. Any new
 * extreme is written back through FormatValue in the same format, and date formats count seconds
 * from the shared base date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VelriVex;
using Applications.Core;
using Applications.Core.Presentation.Behaviors;
using BaseServices.Models;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class DMLParameterViewModel:ViewModel, IDragableItem
    {
        /// <summary>
        /// Hold the lowest and highest display strings seen so far. They stay null until
        /// UpdateMinMax accepts its first value, and they are parsed again on every update, so they
        /// must stay in a form that ExtractDataAndGetSeconds can read back.
        /// </summary>
        private string _minimum;
        private string _maximum;
        /// <summary>
        /// These six values make up the base instant 1 January 1985, 00:00:00. The "day",
        /// "DD-MMM-YYYY,HH:MM:SS" and "MMDDYYHHMMSS" formats convert to and from seconds counted
        /// from it.
        /// </summary>
        static int BASE_YEAR = 1985;
        static int BASE_MONTH = 1;
        static int BASE_DAY = 1;
        static int BASE_HRS = 0;
        static int BASE_MIN = 0;
        static int BASE_SEC = 0;
        private bool isSelected;
        private bool _isMonitoring;

        public bool IsMonitoring
        {
            get { return _isMonitoring; }
            set { SetPropertyValue(ref _isMonitoring,value);}
        }

        public string Name
        {
            get { return ReferredParameter == null? String.Empty: ReferredParameter.DisplayName; }
        }

        public string PID
        {
            get { return ReferredParameter == null? String.Empty : ReferredParameter.ID; }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set { SetPropertyValue(ref isSelected, value); }
        }

        public string Value
        {
            get
            {
                // A successful read yields DisplayValue. A status of NA yields null, and any other
                // failed status yields an empty string, so UpdateMinMax ignores both and failed
                // reads never widen the tracked range.
                return ReferredParameter == null || ReferredParameter.ReadStatus.Status != Status.OK? ( ReferredParameter.ReadStatus.Status == Status.NA? null : String.Empty) : ReferredParameter.DisplayValue;
            }
        }

        /// <summary>
        /// Text shown while the row is dragged; it is the same as Name.
        /// </summary>
        public string DragableItemDisplayText
        {
            get { return Name; }
        }
        
        /// <summary>
        /// Set once by the constructor. Every derived property reads through it.
        /// </summary>
        public Parameter ReferredParameter { get; private set; }

        /// <summary>
        /// Maximum and Minimum raise change notifications when UpdateMinMax assigns them through
        /// the properties. UpdateMinMax's first-value seeding writes the backing fields directly
        /// and raises no notification.
        /// </summary>
        public string Maximum
        {
            get => _maximum;
            set
            {
                SetPropertyValue(ref _maximum, value);
            }
        }

        public string Minimum
        {
            get => _minimum;
            set
            {
                SetPropertyValue(ref _minimum, value);
            }
        }

        public string Unit
        {
            get { return ReferredParameter == null ? String.Empty : ReferredParameter.DisplayUnit; }
        }

        private string _className = "DMLParameterViewModel";

        /// <summary>
        /// Wraps the given parameter and listens for its changes. The logged argument list is built
        /// only when verbose logging is enabled, so that cost is skipped otherwise.
        /// </summary>
        public DMLParameterViewModel(Parameter parameter)
        {
            string methodName = "DMLParameterViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argumentList = new List<Argument> {
                    new Argument {Name = "parameter", Value = parameter, Type = "Parameter"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, methodName, argumentList), LogLevel.VERBOSE);
            }

            ReferredParameter = parameter;
            IsSelected = false;
            
            // From here on, the parameter holds a reference to this view model through the
            // handler, and every change to the parameter reaches Parameter_PropertyChanged.
            parameter.PropertyChanged += Parameter_PropertyChanged;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Translates the parameter's property names into this view model's property names so that
        /// bindings on Name, Unit, PID and Value refresh. Property names that are not matched are
        /// ignored.
        /// </summary>
        private void Parameter_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string methodName = "Parameter_PropertyChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argumentList = new List<Argument> {
                    new Argument {Name = "sender", Value = sender, Type = "object"},
                    new Argument {Name = "e", Value = e, Type = "PropertyChangedEventArgs"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, methodName, argumentList), LogLevel.VERBOSE);
            }

            if (sender is Parameter)
            {
                switch (e.PropertyName)
                {
                    case "DisplayName":
                        NotifyPropertyChanged("Name");
                        break;
                    case "DisplayUnit":
                        NotifyPropertyChanged("Unit");
                        break;
                    case "ID":
                        NotifyPropertyChanged("PID");
                        break;
                    // The Value notification is raised before the range update. UpdateMinMax then
                    // reads the already mapped Value, so null or empty results from failed reads
                    // are filtered out.
                    case "DisplayValue":
                        NotifyPropertyChanged("Value");
                        UpdateMinMax(Value);
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName), LogLevel.VERBOSE);
        }

        /// <summary>
        /// Folds one displayed value into the running minimum and maximum by comparing numbers in
        /// the display format's unit, not strings. For example, with "HH:MM:SS" the first value
        /// "01:02:03" (3723 s) seeds both ends, and both become "01:02:03". A later "00:59:00"
        /// (3540 s) replaces only Minimum.
        /// </summary>
        private void UpdateMinMax(string newValue)
        {
            if (string.IsNullOrEmpty(newValue)) return;
            // Enumerated parameters have no numeric order, so they are not tracked. For the
            // date-time format, a raw value at or above 4.294967295E+09 or at or below zero also
            // skips tracking.
            if ((ReferredParameter.Properties.Enumerations != null && ReferredParameter.Properties.Enumerations.Count > 0) ||
                (ReferredParameter.Properties.DisplayFormat == "DD-MMM-YYYY,HH:MM:SS" && (Convert.ToDouble(ReferredParameter.RawValue.Value) >= 4.294967295E+09 || Convert.ToDouble(ReferredParameter.RawValue.Value) <= 0))) return;
            // On the first accepted value, both ends are seeded with the same string. The
            // comparisons below (<= and >=) then hold with equality, so both properties are
            // assigned and notified.
            if (_minimum == null) _minimum = newValue;
            if (_maximum == null) _maximum = newValue;
            double? dataSeconds = ExtractDataAndGetSeconds(newValue, ReferredParameter.Properties.DisplayFormat);
            if (dataSeconds == null) return;
            // The stored extremes are parsed with the current DisplayFormat on each call, so they
            // remain comparable with the new value as long as the format does not change.
            double? minSeconds = ExtractDataAndGetSeconds(_minimum, ReferredParameter.Properties.DisplayFormat);
            double? maxSeconds = ExtractDataAndGetSeconds(_maximum, ReferredParameter.Properties.DisplayFormat);
            // When the new value equals the current minimum, the property is assigned again
            // anyway. The stored text is replaced by the formatted form, for example "3" becomes
            // "3.0" under ".X".
            if ((minSeconds == null) || (dataSeconds <= minSeconds))
                Minimum = FormatValue(dataSeconds, ReferredParameter.Properties.DisplayFormat);
            if ((maxSeconds == null) || (dataSeconds >= maxSeconds))
                Maximum = FormatValue(dataSeconds, ReferredParameter.Properties.DisplayFormat);
        }

        /// <summary>
        /// Converts a display string into one comparable number. Durations become seconds, for
        /// example "ms" divides by 1000 and "hrs" multiplies by 3600, and dates become seconds
        /// since the base date. If a structured format's pieces do not split or parse as expected,
        /// most branches fall back to parsing the whole string as a plain number.
        /// </summary>
        private double ExtractDataAndGetSeconds(string displayValue, string displayFormat)
        {
            double retValue;
            string methodName = "ExtractDataAndGetSeconds";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE))
            {
                List<Argument> argumentList = new List<Argument> {
                    new Argument {Name = "displayValue", Value = displayValue, Type = "string"},
                    new Argument { Name = "displayFormat", Value = displayFormat, Type = "string"},
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Entered ", _className, methodName, argumentList), LogLevel.VERBOSE);
            }

            switch (displayFormat)
            {
                case "HHHHHH:MM":
                    string[] hooddisplayvalue = displayValue.Split(':');
                    // The input must split on ':' into exactly two numeric parts. For example,
                    // "000012:30" gives 12*3600 + 30*60 = 45000.
                    if ((hooddisplayvalue.Length == 2) && double.TryParse(hooddisplayvalue[0], out var hour) && double.TryParse(hooddisplayvalue[1], out var min))
                    {
                        retValue = (hour * 3600d) + (min * 60d);
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return (hour * 3600d) + (min * 60d);
                    }
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return retValue;

                // The input must split into three numeric parts. For example, "000001:02:03" gives
                // 3600 + 120 + 3 = 3723. The hour field has no upper bound.
                case "HHHHHH:MM:SS":
                    string[] hddisplayvalue = displayValue.Split(':');
                    if ((hddisplayvalue.Length == 3) && double.TryParse(hddisplayvalue[0], out hour) && double.TryParse(hddisplayvalue[1], out min) && double.TryParse(hddisplayvalue[2], out var sec))
                    {
                        retValue = (hour * 3600d) + (min * 60d) + sec;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return retValue;
                    }
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return retValue;

                case "HH:MM:SS":
                    string[] hddisplayvalu = displayValue.Split(':');
                    if ((hddisplayvalu.Length == 3) && double.TryParse(hddisplayvalu[0], out hour) && double.TryParse(hddisplayvalu[1], out min) && double.TryParse(hddisplayvalu[2], out sec))
                    {
                        retValue = (hour * 3600d) + (min * 60d) + sec;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return retValue;
                    }
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return retValue;

                // Minutes and seconds only. For example, "62:03" gives 62*60 + 3 = 3723.
                case "MM:SS":
                    string[] mmssdisplayvalue = displayValue.Split(':');
                    if ((mmssdisplayvalue.Length == 2) && double.TryParse(mmssdisplayvalue[0], out min) && double.TryParse(mmssdisplayvalue[1], out sec))
                    {
                        retValue = (min * 60d) + sec;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return (min * 60d) + sec;
                    }
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue);

                // For example, "1500" gives 1.5 s. FormatValue multiplies by 1000 again, so the
                // round trip gives back "1500".
                case "ms":
                    retValue = (double.Parse(displayValue) / 1000d);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue) / 1000d;

                case "hrs":
                    retValue = double.Parse(displayValue) * 3600d;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue) * 3600d;

                case "min":
                    retValue = double.Parse(displayValue) * 60d;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue) * 60d;

                case "s":
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue);

                // Parts are read as day/month/year, split on '/'. Midnight of that date is
                // measured from the base date, so "02/01/1985" gives 86400.
                case "day":
                    string[] dayDisplayValue = displayValue.Split('/');
                    if ((dayDisplayValue.Length == 3) && int.TryParse(dayDisplayValue[0], out var day) && int.TryParse(dayDisplayValue[1], out var month) && int.TryParse(dayDisplayValue[2], out var year))
                    {
                        var BaseDate = new DateTime(BASE_YEAR, BASE_MONTH, BASE_DAY, BASE_HRS, BASE_MIN, BASE_SEC);
                        retValue = (new DateTime(year, month, day, BASE_HRS, BASE_MIN, BASE_SEC) - BaseDate).TotalSeconds;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return ((new DateTime(year, month, day, BASE_HRS, BASE_MIN, BASE_SEC) - BaseDate).TotalSeconds);
                    }
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue);

                // The value is split on ',', ':' and '-'. For example, "05-Mar-2020,12:30:45"
                // yields the six parts 05, Mar, 2020, 12, 30, 45. The month text is resolved by
                // GetMonth before the date is measured from the base date.
                case "DD-MMM-YYYY,HH:MM:SS":
                    string[] ddmmmyyyyHHMMSSValue = displayValue.Split(new[] { ',', ':', '-' });
                    if ((ddmmmyyyyHHMMSSValue.Length == 6) && int.TryParse(ddmmmyyyyHHMMSSValue[0], out day) && GetMonth(ddmmmyyyyHHMMSSValue[1], out month) && int.TryParse(ddmmmyyyyHHMMSSValue[2], out year) && int.TryParse(ddmmmyyyyHHMMSSValue[3], out int dateHour) && int.TryParse(ddmmmyyyyHHMMSSValue[4], out int dateMin) && int.TryParse(ddmmmyyyyHHMMSSValue[5], out int dateSec))
                    {
                        var dateBaseDate = new DateTime(BASE_YEAR, BASE_MONTH, BASE_DAY, BASE_HRS, BASE_MIN, BASE_SEC);
                        retValue = (new DateTime(year, month, day, dateHour, dateMin, dateSec) - dateBaseDate).TotalSeconds;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return ((new DateTime(year, month, day, dateHour, dateMin, dateSec) - dateBaseDate).TotalSeconds);
                    }
                    // If the pattern does not match, a plain numeric string is taken as it stands.
                    // Any other text yields 0, and unlike the other branches this one does not
                    // throw.
                    if (double.TryParse(displayValue, out double dvalue))
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = dvalue }), LogLevel.VERBOSE);
                        return dvalue;
                    }
                    retValue = 0;
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return 0;

                // Reads six two-digit fields at fixed positions: month, day, two-digit year, hour,
                // minute, second. The year is taken as 2000 plus the field, so "031520143005"
                // means 15 March 2020, 14:30:05.
                case "MMDDYYHHMMSS":
                    string[] mmdiyyhhmmssValue = new string[] {displayValue.Substring(0, 2), displayValue.Substring(2, 2),
                    displayValue.Substring(4, 2), displayValue.Substring(6, 2),
                    displayValue.Substring(8, 2), displayValue.Substring(10, 2)};

                    if (int.TryParse(mmdiyyhhmmssValue[0], out month) && int.TryParse(mmdiyyhhmmssValue[1], out day) && int.TryParse(mmdiyyhhmmssValue[2], out year) && int.TryParse(mmdiyyhhmmssValue[3], out dateHour) && int.TryParse(mmdiyyhhmmssValue[4], out dateMin) && int.TryParse(mmdiyyhhmmssValue[5], out dateSec))
                    {
                        var stampBaseDate = new DateTime(BASE_YEAR, BASE_MONTH, BASE_DAY, BASE_HRS, BASE_MIN, BASE_SEC);
                        retValue = (new DateTime(year + 2000, month, day, dateHour, dateMin, dateSec) - stampBaseDate).TotalSeconds;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                        return ((new DateTime(year + 2000, month, day, dateHour, dateMin, dateSec) - stampBaseDate).TotalSeconds);
                    }
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue);

                // Fixed-decimal formats, and any format not listed, are parsed as plain numbers.
                // ".XXX" also falls through to the default branch here.
                case ".X":
                case ".XX":
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue);

                default:
                    retValue = double.Parse(displayValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "double", Value = retValue }), LogLevel.VERBOSE);
                    return double.Parse(displayValue);
            }
        }

        /// <summary>
        /// Maps a three-letter English month abbreviation, in any letter case, to 1 through 12. For
        /// unknown text it returns false with monthValue set to 1, so the caller's &amp;&amp; chain
        /// stops and its fallback path runs.
        /// </summary>
        private bool GetMonth(string month, out int monthValue)
        {
            switch (month.ToLower())
            {
                case "jan":
                    monthValue = 1;
                    return true;

                case "feb":
                    monthValue = 2;
                    return true;

                case "mar":
                    monthValue = 3;
                    return true;

                case "apr":
                    monthValue = 4;
                    return true;

                case "may":
                    monthValue = 5;
                    return true;

                case "jun":
                    monthValue = 6;
                    return true;

                case "jul":
                    monthValue = 7;
                    return true;

                case "aug":
                    monthValue = 8;
                    return true;

                case "sep":
                    monthValue = 9;
                    return true;

                case "oct":
                    monthValue = 10;
                    return true;

                case "nov":
                    monthValue = 11;
                    return true;

                case "dec":
                    monthValue = 12;
                    return true;

                default:
                    monthValue = 1;
                    return false;
            }
        }

        /// <summary>
        /// Turns a number produced by ExtractDataAndGetSeconds back into display text for the given
        /// format, so the tracked extremes look like ordinary values. It reads rawValue.Value, so
        /// it expects a non-null argument. Only the default and fixed-decimal branches format the
        /// nullable itself.
        /// </summary>
        private String FormatValue(double? rawValue, string displayFormat)
        {
            string retValue;

            string methodName = "FormatValue";

            switch (displayFormat)
            {
                // Hours are taken from TotalHours, truncated and zero-padded to six digits, and
                // seconds are dropped. For example, 3723 s gives "000001:02".
                case "HHHHHH:MM":
                    var hourMinTimeSpan = TimeSpan.FromSeconds(rawValue.Value);
                    retValue = string.Format("{0:000000}:{1:00}", (long)hourMinTimeSpan.TotalHours, hourMinTimeSpan.Minutes);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:000000}:{1:00}", (long)hourMinTimeSpan.TotalHours, hourMinTimeSpan.Minutes);

                // Seconds are converted back to milliseconds and rounded to a whole number. For
                // example, 1.5 gives "1500".
                case "ms":
                    retValue = string.Format("{0}", (ulong)Math.Round(rawValue.Value * 1000));
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0}", (ulong)Math.Round(rawValue.Value * 1000));

                // The "hrs" and "min" branches truncate to whole seconds and then use integer
                // division. For example, 5400 s gives "1" hour and 150 s gives "2" minutes, so
                // fractional parts are lost in the displayed extreme.
                case "hrs":
                    retValue = string.Format("{0}", ((long)rawValue.Value) / 3600);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0}", ((long)rawValue.Value) / 3600);

                case "min":
                    retValue = string.Format("{0}", ((long)rawValue.Value) / 60);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0}", ((long)rawValue.Value) / 60);

                case "s":
                    retValue = string.Format("{0}", (long)rawValue.Value);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0}", (long)rawValue.Value);

                case "HHHHHH:MM:SS":
                    var fourHourMinTimeSpan = TimeSpan.FromSeconds(rawValue.Value);
                    retValue = string.Format("{0:000000}:{1:00}:{2:00}", (long)fourHourMinTimeSpan.TotalHours, fourHourMinTimeSpan.Minutes, fourHourMinTimeSpan.Seconds);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:000000}:{1:00}:{2:00}", (long)fourHourMinTimeSpan.TotalHours, fourHourMinTimeSpan.Minutes, fourHourMinTimeSpan.Seconds);

                // The hour field comes from TotalHours, so it can exceed 23 and widen beyond two
                // digits. For example, 90000 s gives "25:00:00".
                case "HH:MM:SS":
                    var hourMinSecondTimeSpan = TimeSpan.FromSeconds(rawValue.Value);
                    retValue = string.Format("{0:00}:{1:00}:{2:00}", (long)hourMinSecondTimeSpan.TotalHours, hourMinSecondTimeSpan.Minutes, hourMinSecondTimeSpan.Seconds);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:00}:{1:00}:{2:00}", (long)hourMinSecondTimeSpan.TotalHours, hourMinSecondTimeSpan.Minutes, hourMinSecondTimeSpan.Seconds);

                // TotalMinutes carries whole hours into the minute field. For example, 3723 s
                // gives "62:03".
                case "MM:SS":
                    var minSeconds = TimeSpan.FromSeconds(rawValue.Value);
                    retValue = string.Format("{0:00}:{1:00}", (long)minSeconds.TotalMinutes, minSeconds.Seconds);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:00}:{1:00}", (long)minSeconds.TotalMinutes, minSeconds.Seconds);

                case "day":
                    var k1BaseDate = new DateTime(BASE_YEAR, BASE_MONTH, BASE_DAY, BASE_HRS, BASE_MIN, BASE_SEC);
                    var k1Date = k1BaseDate.AddSeconds(rawValue.Value);
                    // Produces day/month/year, the form the "day" branch of ExtractDataAndGetSeconds
                    // reads back. For example, 0 seconds gives "01/01/1985".
                    retValue = string.Format("{0:00}/{1:00}/{2:0000}", k1Date.Day, k1Date.Month, k1Date.Year);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:00}/{1:00}/{2:0000}", k1Date.Day, k1Date.Month, k1Date.Year);

                // Adds the seconds back onto the base date and prints it in the same
                // dd-MMM-yyyy,HH:mm:ss shape that the parser splits. For example, 0 seconds gives
                // "01-Jan-1985,00:00:00".
                case "DD-MMM-YYYY,HH:MM:SS":
                    var DDMMYYYYBaseDate = new DateTime(BASE_YEAR, BASE_MONTH, BASE_DAY, BASE_HRS, BASE_MIN, BASE_SEC);
                    var DDMMYYYYdate = DDMMYYYYBaseDate.AddSeconds(rawValue.Value);
                    retValue = DDMMYYYYdate.ToString("dd-MMM-yyyy,HH:mm:ss");
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return DDMMYYYYdate.ToString("dd-MMM-yyyy,HH:mm:ss");

                // A two-digit year is written, matching the parser, which adds 2000 when reading
                // it back.
                case "MMDDYYHHMMSS":
                    var mmddyyHHMMSSBaseDate = new DateTime(BASE_YEAR, BASE_MONTH, BASE_DAY, BASE_HRS, BASE_MIN, BASE_SEC);
                    var mmddyyHHMMSSBaseDateValue = mmddyyHHMMSSBaseDate.AddSeconds(rawValue.Value);
                    retValue = mmddyyHHMMSSBaseDateValue.ToString("MMddyyHHmmss");
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return mmddyyHHMMSSBaseDateValue.ToString("MMddyyHHmmss");

                // The ".X", ".XX" and ".XXX" branches round to one, two or three decimals. For
                // example, 2.345 under ".X" gives "2.3".
                case ".X":
                    retValue = string.Format("{0:F1}", rawValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:F1}", rawValue);

                case ".XX":
                    retValue = string.Format("{0:F2}", rawValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:F2}", rawValue);

                case ".XXX":
                    retValue = string.Format("{0:F3}", rawValue);
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return string.Format("{0:F3}", rawValue);

                // Formats without their own case print the number's default string form.
                default:
                    retValue = rawValue.ToString();
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE, "Exiting ", _className, methodName, null, new ReturnValue { Type = "string", Value = retValue }), LogLevel.VERBOSE);
                    return rawValue.ToString();
            }
        }
    }
}
