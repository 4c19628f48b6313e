using System.Text.RegularExpressions;

namespace EltaNia.Services.ECUCalibration.Models
{
    /// <summary>
    /// The name a product's calibration package file takes in the calibrations folder.
    /// </summary>
    public class CalibrationPackageFormatInfo
    {
        public CalibrationPackageFormatInfo(string productId, string calibrationFileFormat, string fileName, Regex fileNameRegex)
        {
            ProductId = productId;
            CalibrationFileFormat = calibrationFileFormat;
            FileName = fileName;
            FileNameRegex = fileNameRegex;
        }

        public string ProductId { get; }

        public string CalibrationFileFormat { get; }

        /// <summary>The name without its extension, such as "AB12_P1".</summary>
        public string FileName { get; }

        public Regex FileNameRegex { get; }

        /// <summary>Directory search pattern for the package whatever its extension.</summary>
        public string FileNameSearchPattern => FileName + ".*";
    }
}
