/*
 * Holds fixed strings used elsewhere: tooltip headers and texts for locked, length-limited and
 * range-limited features and parameters, and texts for password and VIN input rules. It also holds
 * a service name, a default feature type, an error message, a path separator, and translation keys
 * and ids. These are static readonly fields rather than const, so callers read their values at run
 * time instead of compiling them in.
 */
using System.Linq;

namespace EltaNia.Models
{
    static class EltaNiaConstants
    {
        /// <summary>
        /// Header strings pair with the Text strings below: a header titles a tooltip and a text
        /// gives its body.
        /// </summary>
        public static readonly string FnPTooltipHeaderFeatureLocked="Feature Locked";
        public static readonly string FnPTooltipHeaderParameterLocked="Parameter Locked";
        public static readonly string FnPTooltipHeaderFeatureLengthLimit = "Feature Length Limit";
        public static readonly string FnPTooltipHeaderParameterLengthLimit= "Parameter Length Limit";
        public static readonly string FnPTooltipHeaderFeatureLowerLimit = "Lower Limit";
        public static readonly string FnPTooltipHeaderParameterLowerLimit = "Parameter Lower Limit";

        public static readonly string FnPTooltipHeaderFeatureUpperLimit = "Upper Limit";
        public static readonly string FnPTooltipHeaderParameterUpperLimit = "Parameter Limit";

    public static readonly string FnPTooltipTextConnectedToImage = "Feature interdependent with other features";
        public static readonly string FnPTooltipTextReadOnly = "Controlled by Service Tool";
        /// <summary>
        /// The four numbered rules are separated by CRLF so each one shows on its own tooltip line.
        /// </summary>
        public static readonly string FnPTooltipTextDomainPassword = "Domain Password Complexity\r\n1. Should start with upper case alphabet character.\r\n2. Should have atleast one upper case alphabet character.\r\n3. Should have atleast one number from 0 to 9.\r\n4. Should have atleast one non alphanumeric character.";
        public static readonly string FnPTooltipCoolantGauge="Check the coolant level\r\n and install a coolant gauge";
        /// <summary>
        /// Shown when an entered VIN exceeds 17 characters.
        /// </summary>
        public static readonly string FnPTooltipIncorrectLengthVIN = "The entered VIN larger than 17 character lengh.";
        /// <summary>
        /// States the allowed VIN characters: uppercase letters and the digits 0 to 9.
        /// </summary>
        public static readonly string FnPTooltipInvalidVIN = "The entered VIN is not a valid VIN. Valid characters are uppercase alphabets and numbers (0-9).";
            public static readonly string FnPServiceName = "FnPService";
        public static readonly string DefaultFeatureType = "FNP";
        public static readonly string ErrorFnPMatadataNotFound = "FnP metadata not found";
        /// <summary>
        /// Separator placed between segments of a feature or parameter element's full path.
        /// </summary>
        public static readonly string FnPElementFullPathSeperator = "/";
        public static readonly string FnPUnsupportedFeatureTranslationKey = "FnPUnsupportedFeature";
        public static readonly string FnPUnsupportedParameterTranslationKey = "FnPUnsupportedParameter";
        public static readonly string ParamReadFailedTooltipFeatureTranslationKey = "ParamReadFailedTooltipFeature";
        /// <summary>
        /// Keys looked up in translations, not display text themselves.
        /// </summary>
        public static readonly string ParamReadFailedTooltipParameterTranslationKey = "ParamReadFailedTooltipParameter";
        // Translation ids of the parameters whose written text is compared without localizing it.
        public static readonly string SerialNumberLocalizationID = "SerialNumber";
        public static readonly string ClerCodeLocalizationID = "ClerCode";
        public static readonly string CylinderPassCodeLocalizationID = "CylinderPassCode";
        public static readonly string FleetIdLocalizationID = "FleetId";
        public static readonly string LocationIdLocalizationID = "LocationId";
        public static readonly string SourceIdLocalizationID = "SourceId";
        public static readonly string SourceLocationLocalizationID = "SourceLocation";
        public static readonly string AssetLocationTimeLocalizationID = "AssetLocationTime";
    }
}
