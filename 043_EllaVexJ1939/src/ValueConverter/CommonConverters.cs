/*
 * Supplies three WPF value converters that display J1939 diagnostic fields: an FMI number as text,
 * an FMI number as its description, and a source address as a module name. Each Convert unboxes
 * the bound value as uint and formats it or looks it up. Each ConvertBack goes the other way, and
 * the description and name converters search their static table by text. Both table-driven
 * converters show an unlisted number as "Unknown" and turn text that matches no entry back into
 * -1.
 */
using System;
using System.Windows.Data;
using System.Collections.Generic;

namespace EllaVex.J1939.ValueConverter
{
    /// <summary>
    /// Declares to WPF that this converter turns a uint FMI into a string and back.
    /// </summary>
    [ValueConversion(typeof(uint), typeof(string))]
    public class J1939FMIViewConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // This is an unboxing cast, so a bound value that is not a boxed uint, such as a boxed
            // int or null, throws here instead of being converted.
            uint fmi = (uint)value;
            // 0xFF serves as the no-FMI value and is shown as an empty string; every other value,
            // including numbers outside the listed FMI codes, prints in decimal.
            if (fmi != (uint)0xFF) return fmi.ToString();
            return string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string a = (string)value;
            // Mirrors Convert: null or empty text yields 0xFF. The conditional's type is uint, so
            // both branches return a boxed uint. Text that is not a whole number within uint range
            // makes uint.Parse throw.
            return string.IsNullOrEmpty(a) ? 0xFF : uint.Parse(a);
        }
    }

    /// <summary>
    /// Declares to WPF a uint-to-string conversion, here from an FMI number to its description
    /// text.
    /// </summary>
    [ValueConversion(typeof(uint), typeof(string))]
    public class J1939FMIDescriptionConverter : IValueConverter
    {
        /// <summary>
        /// Holds descriptions for FMI 0 to 21 and 31; codes 22 to 30 have no entry and display as
        /// "Unknown". 255 maps to an empty string, so the no-FMI value shows blank just as in
        /// J1939FMIViewConverter.
        /// </summary>
        static Dictionary<uint, string> _fmiDescriptions = new Dictionary<uint, string>
        {
            { (uint)0, "Data Valid But Above Normal Operational Range - Most Severe Level" },
            { (uint)1, "Data Valid But Below Normal Operational Range - Most Severe Level" },
            { (uint)2, "Data Erratic, Intermittent Or Incorrect" },
            { (uint)3, "Voltage Above Normal, Or Shorted To High Source" },
            { (uint)4, "Voltage Below Normal, Or Shorted To Low Source" },
            { (uint)5, "Current Below Normal Or Open Circuit" },
            { (uint)6, "Current Above Normal Or Grounded Circuit" },
            { (uint)7, "Mechanical System Not Responding Or Out Of Adjustment" },
            { (uint)8, "Abnormal Frequency Or Pulse Width Or Period" },
            { (uint)9, "Abnormal Update Rate" },
            { (uint)10, "Abnormal Rate Of Change" },
            { (uint)11, "Root Cause Not Known" },
            { (uint)12, "Bad Intelligent Device Or Component" },
            { (uint)13, "Out Of Calibration" },
            { (uint)14, "Special Instructions" },
            { (uint)15, "Data Valid But Above Normal Operating Range - Least Severe Level" },
            { (uint)16, "Data Valid But Above Normal Operating Range - Moderately Severe Level" },
            { (uint)17, "Data Valid But Below Normal Operating Range - Least Severe Level" },
            { (uint)18, "Data Valid But Below Normal Operating Range - Moderately Severe Level" },
            { (uint)19, "Received Network Data In Error" },
            { (uint)20, "Data Drifted High" },
            { (uint)21, "Data Drifted Low" },
            { (uint)31, "Condition Exists" },
            { (uint)255, "" }
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            uint fmi = (uint)value;
            // E.g. 3 gives "Voltage Above Normal, Or Shorted To High Source", 25 gives "Unknown"
            // and 255 gives an empty string.
            if (_fmiDescriptions.ContainsKey(fmi)) return _fmiDescriptions[fmi];
            return "Unknown";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string a = (string)value;
            // ContainsValue and the loop each scan the table, so a reverse lookup is linear in its
            // size. Empty text matches the entry for 255 and returns 255.
            if (_fmiDescriptions.ContainsValue(a))
            {
                foreach (var kvp in _fmiDescriptions)
                    if (kvp.Value == a) return kvp.Key;
            }
            // Unmatched text, including "Unknown", returns -1 as a boxed int, while a match
            // returns its key as a boxed uint.
            return -1;
        }
    }

    /// <summary>
    /// Declares to WPF a uint-to-string conversion from a J1939 source address to a module name.
    /// </summary>
    [ValueConversion(typeof(uint), typeof(string))]
    public class J1939SourceAddressNameConverter : IValueConverter
    {
        /// <summary>
        /// Holds names for addresses 0x00-0x7F and 0xF8-0xFF; 0x80-0xF7 have no entry and display
        /// as "Unknown". 0x5A-0x7F all share the text "Reserved". Key 999 lies outside the one-byte
        /// address range, so it arrives only as a value supplied by the caller, and it shows as
        /// "SHOW ALL SOURCES".
        /// </summary>
        static Dictionary<uint, string> _moduleAddr = new Dictionary<uint, string>
        {
            {(uint)0x00 , "Engine #1"},
            {(uint)0x01 , "Engine #2"},
            {(uint)0x02 , "Turbocharger"},
            {(uint)0x03 , "Transmission #1"},
            {(uint)0x04 , "Transmission #2"},
            {(uint)0x05 , "Shift Console - Primary"},
            {(uint)0x06 , "Shift Console - Secondary"},
            {(uint)0x07 , "Power TakeOff - (Main or Rear)"},
            {(uint)0x08 , "Axle - Steering"},
            {(uint)0x09 , "Axle - Drive #1"},
            {(uint)0x0A , "Axle - Drive #2"},
            {(uint)0x0B , "Brakes - System Controller"},
            {(uint)0x0C , "Brakes - Steer Axle"},
            {(uint)0x0D , "Brakes - Drive axle #1"},
            {(uint)0x0E , "Brakes - Drive Axle #2"},
            {(uint)0x0F , "Retarder - Engine"},
            {(uint)0x10 , "Retarder - Driveline"},
            {(uint)0x11 , "Cruise Control"},
            {(uint)0x12 , "Fuel System"},
            {(uint)0x13 , "Steering Controller"},
            {(uint)0x14 , "Suspension - Steer Axle"},
            {(uint)0x15 , "Suspension - Drive Axle #1"},
            {(uint)0x16 , "Suspension - Drive Axle #2"},
            {(uint)0x17 , "Instrument Cluster #1"},
            {(uint)0x18 , "Trip Recorder"},
            {(uint)0x19 , "Passenger-Operator Climate Control #1"},
            {(uint)0x1A , "Alternator/Electrical Charging System"},
            {(uint)0x1B , "Aerodynamic Control"},
            {(uint)0x1C , "Vehicle Navigation"},
            {(uint)0x1D , "Vehicle Security"},
            {(uint)0x1E , "Electrical System"},
            {(uint)0x1F , "Starter System"},
            {(uint)0x20 , "Tractor-Trailer Bridge #1"},
            {(uint)0x21 , "Body Controller"},
            {(uint)0x22 , "Auxiliary Valve Control"},
            {(uint)0x23 , "Hitch Control"},
            {(uint)0x24 , "Power TakeOff (Front or Secondary)"},
            {(uint)0x25 , "Off Vehicle Gateway"},
            {(uint)0x26 , "Virtual Terminal (in cab)"},
            {(uint)0x27 , "Management Computer #1"},
            {(uint)0x28 , "Cab Display #1"},
            {(uint)0x29 , "Retarder, Exhaust, Engine #1"},
            {(uint)0x2A , "Headway Controller"},
            {(uint)0x2B , "On-Board Diagnostic Unit"},
            {(uint)0x2C , "Retarder, Exhaust, Engine #2"},
            {(uint)0x2D , "Endurance Braking System"},
            {(uint)0x2E , "Hydraulic Pump Controller"},
            {(uint)0x2F , "Suspension - System Controller #1"},
            {(uint)0x30 , "Pneumatic - System Controller"},
            {(uint)0x31 , "Cab Controller - Primary"},
            {(uint)0x32 , "Cab Controller - Secondary"},
            {(uint)0x33 , "Tire Pressure Controller"},
            {(uint)0x34 , "Ignition Control Module #1"},
            {(uint)0x35 , "Ignition Control Module #2"},
            {(uint)0x36 , "Seat Control #1"},
            {(uint)0x37 , "Lighting - Operator Controls"},
            {(uint)0x38 , "Rear Axle Steering Controller #1"},
            {(uint)0x39 , "Water Pump Controller"},
            {(uint)0x3A , "Passenger-Operator Climate Control #2"},
            {(uint)0x3B , "Transmission Display - Primary"},
            {(uint)0x3C , "Transmission Display - Secondary"},
            {(uint)0x3D , "Exhaust Emission Controller"},
            {(uint)0x3E , "Vehicle Dynamic Stability Controller"},
            {(uint)0x3F , "Oil Sensor"},
            {(uint)0x40 , "Suspension - System Controller #2"},
            {(uint)0x41 , "Information System Controller #1"},
            {(uint)0x42 , "Ramp Control"},
            {(uint)0x43 , "Clutch/Converter Unit"},
            {(uint)0x44 , "Auxiliary Heater #1"},
            {(uint)0x45 , "Auxiliary Heater #2"},
            {(uint)0x46 , "Engine Valve Controller"},
            {(uint)0x47 , "Chassis Controller #1"},
            {(uint)0x48 , "Chassis Controller #2"},
            {(uint)0x49 , "Propulsion Battery Charger"},
            {(uint)0x4A , "Communications Unit, Cellular"},
            {(uint)0x4B , "Communications Unit, Satellite"},
            {(uint)0x4C , "Communications Unit, Radio"},
            {(uint)0x4D , "Steering Column Unit"},
            {(uint)0x4E , "Fan Drive Controller"},
            {(uint)0x4F , "Seat Control #2"},
            {(uint)0x50 , "Parking brake controller"},
            {(uint)0x51 , "Aftertreatment #1 system gas intake"},
            {(uint)0x52 , "Aftertreatment #1 system gas outlet"},
            {(uint)0x53 , "Safety Restraint System"},
            {(uint)0x54 , "Cab Display #2"},
            {(uint)0x55 , "Diesel Particulate Filter Controller"},
            {(uint)0x56 , "Aftertreatment #2 system gas intake"},
            {(uint)0x57 , "Aftertreatment #2 system gas outlet"},
            {(uint)0x58 , "Safety Restraint System #2"},
            {(uint)0x59 , "Atmospheric Sensor"},
            {(uint)0x5A , "Reserved"},
            {(uint)0x5B , "Reserved"},
            {(uint)0x5C , "Reserved"},
            {(uint)0x5D , "Reserved"},
            {(uint)0x5E , "Reserved"},
            {(uint)0x5F , "Reserved"},
            {(uint)0x60 , "Reserved"},
            {(uint)0x61 , "Reserved"},
            {(uint)0x62 , "Reserved"},
            {(uint)0x63 , "Reserved"},
            {(uint)0x64 , "Reserved"},
            {(uint)0x65 , "Reserved"},
            {(uint)0x66 , "Reserved"},
            {(uint)0x67 , "Reserved"},
            {(uint)0x68 , "Reserved"},
            {(uint)0x69 , "Reserved"},
            {(uint)0x6A , "Reserved"},
            {(uint)0x6B , "Reserved"},
            {(uint)0x6C , "Reserved"},
            {(uint)0x6D , "Reserved"},
            {(uint)0x6E , "Reserved"},
            {(uint)0x6F , "Reserved"},
            {(uint)0x70 , "Reserved"},
            {(uint)0x71 , "Reserved"},
            {(uint)0x72 , "Reserved"},
            {(uint)0x73 , "Reserved"},
            {(uint)0x74 , "Reserved"},
            {(uint)0x75 , "Reserved"},
            {(uint)0x76 , "Reserved"},
            {(uint)0x77 , "Reserved"},
            {(uint)0x78 , "Reserved"},
            {(uint)0x79 , "Reserved"},
            {(uint)0x7A , "Reserved"},
            {(uint)0x7B , "Reserved"},
            {(uint)0x7C , "Reserved"},
            {(uint)0x7D , "Reserved"},
            {(uint)0x7E , "Reserved"},
            {(uint)0x7F , "Reserved"},
            {(uint)0xF8 , "File Server / Printer"},
            {(uint)0xF9 , "Off Board Diagnostic-Service Tool #1"},
            {(uint)0xFA , "Off Board Diagnostic-Service Tool #2"},
            {(uint)0xFB , "On-Board Data Logger"},
            {(uint)0xFC , "Reserved for Experimental Use"},
            {(uint)0xFD , "Reserved for OEM"},
            {(uint)0xFE , "Null Address"},
            {(uint)0xFF , "GLOBAL"},
            {(uint)999, "SHOW ALL SOURCES"}
        };

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The bound value is the source address; as with the FMI converters it must be a boxed
            // uint or the unboxing cast throws.
            uint fmi = (uint)value;
            // E.g. 0x00 gives "Engine #1", 0xFF gives "GLOBAL", 0x90 gives "Unknown" and 999 gives
            // "SHOW ALL SOURCES".
            if (_moduleAddr.ContainsKey(fmi)) return _moduleAddr[fmi];
            return "Unknown";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string a = (string)value;
            // Returns the first key whose name matches, in the dictionary's enumeration order.
            // Many addresses share "Reserved", so that text yields only one of them. "SHOW ALL
            // SOURCES" converts back to 999.
            if (_moduleAddr.ContainsValue(a))
            {
                foreach (var kvp in _moduleAddr)
                    if (kvp.Value == a) return kvp.Key;
            }
            // Unmatched text, including "Unknown", comes back as -1 in a boxed int, whereas a
            // match returns a boxed uint.
            return -1;
        }
    }
}
