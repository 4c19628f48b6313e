using MetadataServices.Metadata;
using MetadataServices.Models;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace BaseServices.Services
{
    #region Definitions
    /// <summary>
    /// Unpacks calibration packages and reads their metadata.
    /// </summary>
    public interface ICalFileDecrypter
    {
        /// <summary>
        /// Extracts Calibration Files from the CalPackage into the output path - uses paths set in the Controller.xml
        /// </summary>
        /// <param name="calibrationFilePath">CalPackage File path - where to extract the CalPackage from</param>
        /// <param name="outputFolderPath">Location where to extract the CalFiles to</param>
        /// <returns>List of extract files - list will be empty if Calibration File is not present in the CalPackage or Failed to extract</returns>
        List<string> ExtractCalibration(string calibrationFilePath, string outputFolderPath);

        /// <summary>
        /// Extract all meta data from the CalPackage and store it in Parameters
        /// </summary>
        /// <param name="calFilePath"></param>
        /// <returns>Parameters are destroyed if failed</returns>
        bool PopulateCalibrationMetadata(string calFilePath, ref ICalibrationMetadata calibrationMetadata);
    }

    #endregion
}
