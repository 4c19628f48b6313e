/*
 * Converts between numeric SPN identifiers and their text descriptions for WPF bindings, using the
 * shared `_spnDescriptions` map from uint keys to strings. Convert looks up an id by key, and
 * ConvertBack searches the values for the matching key.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;
using System.Windows.Converters;
using System.Windows.Markup;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;

namespace EllaVex.J1939.ValueConverter
{
    [ValueConversion(typeof(uint), typeof(string))]
    public partial class J1939SPNDescriptionConverter : IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Unboxing needs a boxed uint; null or any other numeric type throws here.
            uint selectedPointSourceId = (uint)value;

            if (_spnDescriptions.ContainsKey(selectedPointSourceId))
            {
                return _spnDescriptions[selectedPointSourceId];
            }
            else
            {
                // Ids with no entry show this fixed text instead of failing.
                return "Unknown";
            }
               
        }


        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            string selectedCurveDescription = (string)value;

            if (_spnDescriptions.ContainsValue(selectedCurveDescription))
            { 
                // If descriptions repeat, the first match in enumeration order wins.
                foreach(KeyValuePair<uint, string> keyValuePair in _spnDescriptions)
                {
                    if (keyValuePair.Value == selectedCurveDescription)
                    {
                        return keyValuePair.Key;
                    }
                
                }

            }

            // Reached for text with no matching entry, such as the "Unknown" placeholder unless it
            // is stored as a value.
            return -1;
        }


    }
}
