namespace ElriZo.Factory
{
    /// <summary>
    /// Feature ids this system's factory serves, as the program's screens ask for them.
    /// </summary>
    internal static class FeatureIds
    {
        public const string DataPlate = EltaNia.Models.Constants.Features.Dataplate;
        public const string DiagnosticTroubleCodes = EltaNia.Models.Constants.Features.Faults;
    }
}
