// Names the ELFA3 V3.1 DTSF files use that no other file holds: log labels, the test ids the container
// switches on and the HVDC routine id.
using ELFA3_V3_1Services.Models;

namespace ELFA3_V3_1Services.Services.Features
{
    internal static class Labels { public const string Start = "Start", End = "End"; }

    /// <summary>Ids of the tests this container builds itself (the metadata's test and function ids).</summary>
    internal static class DTSFService7ServiceIds
    {
        public const string RESTORE_ELECTRIC_MOTOR_DATALOGGER = ELFA3_V3_1Constants.TestNames.RestoreElectricMotorDatalogger;
        public const string RESET_INVERTER_DATALOGGER = ELFA3_V3_1Constants.TestNames.ResetInverterDatalogger;
        public const string HVDC_SHORT_CIRCUIT = ELFA3_V3_1Constants.TestNames.HVDCShortCircuitTes;
        public const string HIGH_LEVEL_HISTOGRAM = ELFA3_V3_1Constants.SignalFunctions.Histograms;
    }
}

namespace ELFA3_V3_1Services.Services.Features.DTSF
{
    internal static class HvdcShortCircuitTestFis { public const string FTIS_HVDCSHORTCIRCUITTEST = "FTIS_HVDCShortCircuitTest"; }
}

namespace ELFA3Services.Services
{
    /// <summary>Marks the ELFA3 V3.1 data service (ELFA3_V3_1DataService), whose FTIS-backed tests the DTSF container offers.</summary>
    public interface IELFA3_V3_1DataService : BaseServices.Services.IDataService { }
}
