/*
 * Builds an installation history record for a finished update and hands it to a JSON writer.
 * WriteInstallationLogsOnServer skips updates that are null, unnamed or of the three config types.
 * For the rest it works out an installation type, a status byte, a download location label and a
 * version, then passes them with the current date and time to WriteLogsNow. WriteLogsNow creates a
 * JSONWriter and calls WriteInfo, discarding any exception. Nothing is kept between calls.
 */
using System;
using System.Globalization;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.UpdateProcess.Interfaces;

namespace Torlalor.UpdateManager.UpdateProcess
{
    public class UpdateManagerInstallationLogs : IUpdateManagerInstallationLogs
    {
        #region Constants

        /// <summary>
        /// Four-digit year, two-digit month and day joined by hyphens, formatted with the en-US
        /// culture so the text does not follow the machine's regional settings.
        /// </summary>
        public const string DatePattern = "yyyy-MM-dd";
        public const string SpecialCultureEnglishUS = "en-US";
        public const string InstallationTypeAsManual = "Manual";
        public const string InstallationTypeAsAuto = "Auto";
        public const string InstallationTypeAsPush = "Push";

        #endregion

        #region Enumerations

        /// <summary>
        /// The numbers match the status bytes passed to the writer: 0 fail, 1 success, 2 not
        /// applicable.
        /// </summary>
        public enum EnumInstallationStatus
        {
            INSTALLATION_FAIL = 0,
            INSTALLATION_SUCCESS = 1,
            INSTALLATION_NA = 2
        }

        #endregion
        #region Methods

        /// <summary>
        /// This method writes the installation log of an update.
        /// </summary>
        /// <param name="update">Update received from update server.</param>
        /// <param name="productName">Name of the product the update belongs to.</param>
        /// <param name="autoInstall">Whether the update was installed automatically.</param>
        /// <param name="pushInstall">Whether the update was installed as a push installation.</param>
        /// <param name="downloadFailStatus">Whether the download of the update failed.</param>
        public void WriteInstallationLogsOnServer(Update update, string productName, bool autoInstall, bool pushInstall = false, bool downloadFailStatus = false)
        {
            // McmConfig, DigitalConfig and AglaConfig updates are filtered out here, so no record
            // is written for them.
            if (update != null && !string.IsNullOrEmpty(update.Name) && update.Type != UpdateType.McmConfig && update.Type != UpdateType.DigitalConfig && update.Type != UpdateType.AglaConfig)
            {
                var installationDateTimeString = DateTime.Now.ToString(DatePattern, CultureInfo.CreateSpecificCulture(SpecialCultureEnglishUS));
                // TimeSpan.ToString gives hours, minutes and seconds, followed by fractional
                // seconds when these are not zero.
                var timeSpan = DateTime.Now.TimeOfDay.ToString();

                {
                    var installationType = InstallationTypeAsManual;
                    // Auto wins over Push: autoInstall true gives "Auto" even if pushInstall is
                    // set. "Push" needs both update.PushUpdate and pushInstall; otherwise the type
                    // stays "Manual".
                    if (autoInstall)
                    {
                        installationType = InstallationTypeAsAuto;

                    }
                    else if (update.PushUpdate && pushInstall)
                    {
                        installationType = InstallationTypeAsPush;
                    }

                    byte installationStatus = 0; //Error

                    // A failed download gives status 2 whatever UpdateResult holds. Otherwise only
                    // UpdateResult.Successful gives 1, and any other result gives 0.
                    if (downloadFailStatus == false)
                    {
                        if (update.UpdateResult == UpdateResult.Successful)
                        {
                            installationStatus = 1;

                        }
                        else
                        {
                            installationStatus = 0;
                        }
                    }
                    else
                    {
                        installationStatus = 2; //Not applicable, download failed
                    }
                    // The label stays empty for any UpdateLocation other than the three checked.
                    // External appends LocalDirectory, so a LocalDirectory of "Pkg" gives
                    // "EXTERNAL_LOCATION_Pkg".
                    String downloadLocation = String.Empty;
                    if (update.UpdateLocation == UpdateLocation.Web)
                    {
                        downloadLocation = "TORLALOR_WEBSITE";
                    }
                    else if (update.UpdateLocation == UpdateLocation.Network)
                    {
                        downloadLocation = "TORLALOR_NETWORK";
                    }
                    else if (update.UpdateLocation == UpdateLocation.External)
                    {
                        downloadLocation = "EXTERNAL_LOCATION_" + update.LocalDirectory;
                    }

                    string serverPath = String.Empty;
                    string productVersion = String.Empty;
                    // For Prism the record carries the current product version; for every other
                    // product it carries the version being installed.
                    if (update.Product == ProductTypes.Prism)
                    {
                        productVersion = update.CurrentProductVersion;
                    }
                    else
                    {
                        productVersion = update.VersionToBeInstalled;    //Version to be installed.
                    }
                    WriteLogsNow(serverPath, productVersion, update.Name, installationType, downloadFailStatus, installationStatus, timeSpan, installationDateTimeString, downloadLocation, productName);
                }
            }
        }

        #endregion
        /// <summary>
        /// Joins date and time into one timestamp and writes a single record per call.
        /// </summary>
        private void WriteLogsNow(string serverPath, string productVersion, string updateName, string installationType, bool downloadFailStatus, byte installationStatus, string installationTime, string installationDate, string downloadLocation, string productName)
        {
            try
            {
                JSONWriter historyWriter = new JSONWriter();
                // Convert.ToByte on the negated downloadFailStatus gives 1 when the download
                // succeeded and 0 when it failed. The date and time are joined with a space, for
                // example "2020-01-31 14:05:09.1234567".
                historyWriter.WriteInfo(updateName, productName, productVersion, System.Convert.ToByte(!downloadFailStatus), installationStatus, installationType, installationDate + " " + installationTime, downloadLocation);

            }
            catch (Exception)
            {
            }
        }
    }
}
