/*
 * Describes which calibration to look up: its version code, revision, target server and the source
 * to scan.
 */
using BaseServices.Services.ECUCalibration.Models;

namespace BaseServices.Services
{
    public interface ICalibrationDetailsContext
    {
        string CalibrationVersionCode { get; }

        string CalibrationRevision { get; }

        string TargetCalibrationServer { get; }

        CalibrationSource ScanOnSource { get; }
    }
}
