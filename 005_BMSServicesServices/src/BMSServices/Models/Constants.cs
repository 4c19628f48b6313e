namespace BMSServices.Services
{
    /// <summary>
    /// Keys the BMS services look up (translation keys and controller identifiers).
    /// </summary>
    internal static class Constants
    {
        public const string TranslationNotAvailable = "TranslationNotAvailable";

        /// <summary>
        /// The histograms' records: usage data DID 0x0105 (the code's pid 261), contactor data DID 0x030B (pid 779).
        /// The axes are parameters of the record ("DID$Axis" followed by their index); the whole record is read raw
        /// through its virtual-fault parameter (BMSDataService.ReadRawValue serves only those).
        /// </summary>
        public const string NodeElementName_BMSHistogram1_Usage_Axes = "0105$Axis", NodeElementName_BMSHistogram1_Configuration = "0105$" + CommServices.Attributes.Pid.VIRTUAL_FAULT_PARAMETER_GROUP_NAME;
        public const string NodeElementName_BMSHistogram2_Contactor_Axes = "030B$Axis", NodeElementName_BMSHistogram2_Contactor_Configuration = "030B$" + CommServices.Attributes.Pid.VIRTUAL_FAULT_PARAMETER_GROUP_NAME;

        /// <summary>Translation keys of the contactor states a histogram value stands for (power and pedal contactors).</summary>
        public static readonly System.Collections.Generic.Dictionary<byte, string> HistogramPowerDTCConstants = new System.Collections.Generic.Dictionary<byte, string>
        {
            { 0x00, "HistogramContactorOpen" }, { 0x01, "HistogramContactorClosed" },
        };
        public static readonly System.Collections.Generic.Dictionary<byte, string> HistogramPedalDTCConstants = new System.Collections.Generic.Dictionary<byte, string>
        {
            { 0x00, "HistogramPedalReleased" }, { 0x01, "HistogramPedalPressed" },
        };
    }

    internal static class ConstantStrings
    {
        /// <summary>The controller's system-identifier key of the serial number.</summary>
        public const string MultiECUSerialNumberParameterID = "SerialNumber";
    }
}

namespace BMSServices.Resources.Strings
{
    internal static class Strings
    {
        /// <summary>Status of a work order in use (WorkorderService tests for "Active").</summary>
        public const string WorkOrder_Started_Status_Text = "Active";
    }
}

namespace BaseServices.Enums
{
    /// <summary>Translation keys of the histogram graphs (Histograms).</summary>
    internal static class ResourceKeys
    {
        public const string Units = "Units", AtleastOnegraphTobeSelected = "AtleastOnegraphTobeSelected";
    }
}
