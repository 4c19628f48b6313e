/*
 * Reads two default calibration server names from localized string resources and defines an
 * immutable context holding a calibration version code, revision, target server and scan source.
 * The constructor rejects a blank version code and replaces a null revision or server with an
 * empty string, so none of the string properties ever returns null.
 */
using System;
using EltaNia.Resources;
using BaseServices.Services;
using BaseServices.Services.ECUCalibration.Models;


namespace EltaNia.Services.ECUCalibration
{
    public static class ZenvivanCalibrationServers
    {
        /// <summary>
        /// Both names are read once into static read-only fields rather than on each access.
        /// </summary>
        public static readonly string TorlalorCalibrationOverWeb = ECUCalibrationStrings.Torlalor_DefaultCalibrationDownloadServerName;
        public static readonly string TorlalorDexter = ECUCalibrationStrings.Torlalor_DefaultCalibrationCheckServerName;
    }

    public sealed class ZenvivanCalibrationDetailsContext : ICalibrationDetailsContext
    {
        private readonly string _calibrationVersionCode;
        private readonly string _calibrationRevision;
		private readonly string _targetCalibrationServer;
		private readonly CalibrationSource _scanOnSource;
		public ZenvivanCalibrationDetailsContext(string calibrationVersionCode, CalibrationSource scanOnSource = CalibrationSource.addrMapping, string targetCalibrationServer = "", string calibrationRevision = "")
		{
			// Whitespace-only codes such as "  " are rejected just like null or empty ones.
			if (string.IsNullOrWhiteSpace(calibrationVersionCode))
			{
				throw new ArgumentException("calibrationVersionCode cannot be null or empty", nameof(calibrationVersionCode));
			}
            // An explicit null is treated the same as the empty default.
            calibrationRevision = calibrationRevision ?? string.Empty;
			targetCalibrationServer = targetCalibrationServer ?? string.Empty;

            _calibrationVersionCode = calibrationVersionCode;
			_calibrationRevision = calibrationRevision;
            _targetCalibrationServer = targetCalibrationServer;
			_scanOnSource = scanOnSource;
		}

		public string CalibrationVersionCode => _calibrationVersionCode;
		public string CalibrationRevision => _calibrationRevision;
		public string TargetCalibrationServer => _targetCalibrationServer;
		public CalibrationSource ScanOnSource => _scanOnSource;
	}
}
