using System.Collections.Generic;
using System.IO;
using System.Linq;
using BaseServices.Services;
using Ionic.Zip;
using Newtonsoft.Json;

namespace EltaNia.Services.ECUCalibration
{
    /// <summary>
    /// Opens speed calibration packages: ZIP archives that hold the calibration files and, where
    /// the package carries one, its metadata as a JSON object of names and values.
    /// </summary>
    public class SpeedCalibrationFileDecrypter : ICalFileDecrypter
    {
        /// <summary>The package entry that holds the calibration metadata.</summary>
        public const string MetadataEntryName = "metadata.json";

        public List<string> ExtractCalibration(string calibrationFilePath, string outputFolderPath)
            => ExtractZipFile(calibrationFilePath, outputFolderPath);

        /// <summary>
        /// Extracts every file of the archive into the folder (by default the archive's own folder)
        /// and gives their paths; an archive that does not open gives none.
        /// </summary>
        public List<string> ExtractZipFile(string zipFilePath, string outputFolderPath = null)
        {
            var files = new List<string>();
            if (!ZipFile.IsZipFile(zipFilePath))
            {
                return files;
            }
            string folder = outputFolderPath ?? Path.GetDirectoryName(Path.GetFullPath(zipFilePath));
            using (var zip = ZipFile.Read(zipFilePath))
            {
                foreach (var entry in zip.Entries.Where(e => !e.IsDirectory))
                {
                    string target = Path.GetFullPath(Path.Combine(folder, entry.FileName));
                    if (!target.StartsWith(Path.GetFullPath(folder)))
                    {
                        continue;
                    }
                    entry.Extract(folder, ExtractExistingFileAction.OverwriteSilently);
                    files.Add(target);
                }
            }
            return files;
        }

        /// <summary>The names of the files the package holds.</summary>
        public List<string> GetCalPackageDetails(string calibrationFilePath, string password)
        {
            if (!ZipFile.IsZipFile(calibrationFilePath))
            {
                return new List<string>();
            }
            using (var zip = ZipFile.Read(calibrationFilePath))
            {
                return zip.EntryFileNames.ToList();
            }
        }

        public bool PopulateCalibrationMetadata(string calFilePath, ref ICalibrationMetadata calibrationMetadata)
        {
            var metadata = new Dictionary<string, string>();
            bool found = false;
            if (ZipFile.IsZipFile(calFilePath))
            {
                using (var zip = ZipFile.Read(calFilePath))
                {
                    var entry = zip.Entries.FirstOrDefault(e => Path.GetFileName(e.FileName).Equals(MetadataEntryName, System.StringComparison.OrdinalIgnoreCase));
                    if (entry != null)
                    {
                        using (var reader = new StreamReader(entry.OpenReader()))
                        {
                            metadata = JsonConvert.DeserializeObject<Dictionary<string, string>>(reader.ReadToEnd()) ?? metadata;
                            found = true;
                        }
                    }
                }
            }
            (calibrationMetadata as XCalibrationMetadata)?.SetMetadata(metadata);
            return found;
        }
    }
}
