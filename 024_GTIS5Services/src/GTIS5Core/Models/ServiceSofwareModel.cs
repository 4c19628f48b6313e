namespace GTIS5Core.Models
{
    /// <summary>
    /// Identifiers of the GTIS5 controller's data: each holds the id its parameter has in the
    /// system metadata (its own name); ECUId holds the ECU type the controller reports.
    /// </summary>
    public static class ServiceSofwareModel
    {
        public sealed class Did
        {
            public Did(string idValue) { IdValue = idValue; }

            public string IdValue { get; }
        }

        public static class GTIS5
        {
            public static class DIDs
            {
                public static readonly Did ECUId = new Did("GTIS5");
                public static readonly Did GTIS5SoftwareVersionNumber = new Did(nameof(GTIS5SoftwareVersionNumber));
                public static readonly Did ECUApplicationSoftwareVersionNumber = new Did(nameof(ECUApplicationSoftwareVersionNumber));
                public static readonly Did ECUApplicationSoftwareVersionNumberLowerLimit = new Did(nameof(ECUApplicationSoftwareVersionNumberLowerLimit));
                public static readonly Did ECUApplicationSoftwareVersionNumberUpperLimit = new Did(nameof(ECUApplicationSoftwareVersionNumberUpperLimit));
                public static readonly Did ECUType = new Did(nameof(ECUType));
                public static readonly Did BootStateECUType = new Did(nameof(BootStateECUType));
                public static readonly Did SoftwareVersionNumber = new Did(nameof(SoftwareVersionNumber));
                public static readonly Did BootLoaderSoftwareVersionNumber = new Did(nameof(BootLoaderSoftwareVersionNumber));
                public static readonly Did DowngradeProtectionVersionNumber = new Did(nameof(DowngradeProtectionVersionNumber));
                public static readonly Did ActiveDiagnosticSessionStatus = new Did(nameof(ActiveDiagnosticSessionStatus));
                public static readonly Did VehicleIdentificationNumber = new Did(nameof(VehicleIdentificationNumber));
            }
        }
    }
}
