namespace FusionServices.Models
{
    /// <summary>
    /// Constants of the FUSION variant of GTIS5.
    /// </summary>
    public static class FusionConstants
    {
        /// <summary>The system type its data service reports.</summary>
        public const string SYSTEM_TYPE = Common.SystemType.FUSION;
    }
}

namespace FusionServices
{
    /// <summary>
    /// Feature ids the FUSION feature factory serves, as the program's screens ask for them.
    /// </summary>
    internal static class AcceleraTextConstants
    {
        public const string BASE_DATAPLATE_ID = EltaNia.Models.Constants.Features.Dataplate;
        public const string ECA_CAL_ID = EltaNia.Models.Constants.Features.EcuCalibrationService;
    }
}

namespace FUSIONServices
{
    /// <summary>
    /// Features of the FUSION system by name; the factory matches an id against the name.
    /// </summary>
    internal enum FeatureId
    {
        Speed
    }

    /// <summary>
    /// Texts of this assembly.
    /// </summary>
    internal static class Strings
    {
        public const string ErrorFeatureIdInvalid = "Invalid feature id: ";
    }
}
