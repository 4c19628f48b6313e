/*
 * Describes the result of a calibration download: the version code, revision, download time, saved
 * file path and any error.
 */
using System;

namespace BaseServices.Services.ECUCalibration.Models
{
    public class DownloadCalibrationResultDataOM
    {
        public DownloadCalibrationResultDataOM()
        {
            // The date stays at DateTime.MinValue until a caller assigns a real download time.
            DownloadedDate = DateTime.MinValue;
        }

        public string CalibrationVersionCode { get; set; }

        public string Revision { get; set; }

        public DateTime DownloadedDate { get; set; }

        public string FilePath { get; set; }

        public ECUCalibrationError Error { get; set; }
    }
}
