/*
 * Defines the calibration feature: checking for a newer revision, fetching history, downloading a
 * calibration for a details context, extracting or listing a calibration package, and checking
 * compatibility. Calls that take an AuthToken take it as their first argument.
 */
using BaseServices.Services.ECUCalibration.Models;
using SecurityServices;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace BaseServices.Services
{
    public interface IEcuCalibrationService : IFeatureService
    {
        Task<CalibrationUpdateCheckResultDataOM> IsCalibrationRevisionAvailable(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext);

        Task<CalibrationHistoryDataOM> GetCalibrationHistory(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext);

        /// <summary>
        /// Progress arrives through ICalibrationDownloadProgress, which gives the total size and
        /// the amount downloaded so far.
        /// </summary>
        Task<DownloadCalibrationResultDataOM> DownloadCalibration(AuthToken authToken, ICalibrationDetailsContext calibrationDetailsContext, Action<ICalibrationDownloadProgress> downloadMonitorCallback = null);
        List<string> ExtractCalibration(AuthToken authToken, string calibrationFilePath, string outputFolderPath);
        List<string> GetCalPackageDetails(AuthToken authToken, string calibrationFilePath);

        Task<Dictionary<string, string>> GetECUCalibrationFeatureParameters();

        ICustomEcuCalibrationService GetEcuCustomCalibrationService(Guid type);

        ECUCalibration.ICalibrationCompatibilityCheckResultOM CheckCalibrationCompatibility(Dictionary<string, string> compatibilityCheckParameters);
    }

    /// <summary>
    /// Serves as the shared base of the calibration and monitor services; INotifyPropertyChanged
    /// lets bindings observe its properties.
    /// </summary>
    public interface IFeatureService : INotifyPropertyChanged
    {
        void Startup();
        void Shutdown();
    }
}
