using System.Collections.Generic;
using System.IO;
using System.Web.Script.Serialization;

namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>
    /// Keeps the installation history: one JSON record per installed or detected software, in a
    /// JSON array under the settings folder.
    /// </summary>
    public class JSONWriter
    {
        public static readonly string HistoryFile = Path.Combine(UpdateManagerConstants.SettingsFolder, "InstallationHistory.json");

        public void WriteInfo(string updateName, string productName, string productVersion, byte downloadStatus, int installationStatus, string installationType, string installationDate, string downloadLocation)
        {
            var serializer = new JavaScriptSerializer();
            var records = File.Exists(HistoryFile) && Checkjsonvalidornot()
                ? serializer.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(HistoryFile)) ?? new List<Dictionary<string, object>>()
                : new List<Dictionary<string, object>>();
            records.Add(new Dictionary<string, object>
            {
                { "UpdateName", updateName }, { "ProductName", productName }, { "ProductVersion", productVersion },
                { "DownloadStatus", downloadStatus }, { "InstallationStatus", installationStatus }, { "InstallationType", installationType },
                { "InstallationDate", installationDate }, { "DownloadLocation", downloadLocation }
            });
            Directory.CreateDirectory(Path.GetDirectoryName(HistoryFile));
            File.WriteAllText(HistoryFile, serializer.Serialize(records));
        }

        /// <summary>
        /// True when the history is absent or holds a readable JSON array.
        /// </summary>
        public bool Checkjsonvalidornot()
        {
            try
            {
                return !File.Exists(HistoryFile) || new JavaScriptSerializer().Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(HistoryFile)) != null;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
