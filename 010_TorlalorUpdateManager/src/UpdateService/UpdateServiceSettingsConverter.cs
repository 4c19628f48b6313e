/*
 * Copies values from an XML settings document into the update service's Settings.Default store,
 * one named setting at a time. It also supplies the per-user folder and the save step that the
 * base converter uses. SetSettingValue chooses a branch by setting name. Each scalar branch parses
 * the node's first child text with the invariant culture, or assigns a fixed default when the
 * element has no child. Schedule is instead rebuilt by XML-deserializing the element's inner
 * markup. Names outside the switch are ignored, and assigned values are only persisted when
 * SaveSettings runs.
 */
using Torlalor.UpdateManager.Remoting;
using Torlalor.UpdateManager.UpdateService.Properties;
using Torlalor.UpdateManager.Utilities;
using System;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Torlalor.UpdateManager.UpdateService
{
    internal class UpdateServiceSettingsConverter : CommonSettingsConverter
    {
        /// <summary>
        /// Suffix taken once from a string resource and appended by plain concatenation, so it must
        /// begin with a path separator for the result to name a subfolder of local application
        /// data.
        /// </summary>
        private static string appDataFolder = StringResources.SettingKeys.nFi63yeK2c(7940);

        protected override string GetUserConfigFolder()
        {
            // Concatenation, not Path.Combine, so no separator is inserted between the two parts.
            return Environment.GetFolderPath(
                Environment.SpecialFolder.LocalApplicationData) + appDataFolder;
        }

        protected override void SaveSettings()
        {
            // Writes every value assigned through SetSettingValue since the last save in one call.
            Settings.Default.Save();
        }

        /// <summary>
        /// A setting name not listed here has no effect. Text that does not parse throws from
        /// Convert and stops this call, but settings assigned by earlier calls keep their new
        /// values.
        /// </summary>
        protected override void SetSettingValue(string name, XmlNode valueNode)
        {
            switch (name)
            {
                case "LastCheckTime":
                    // An empty element such as <LastCheckTime/> resets the value to
                    // DateTime.MinValue instead of keeping the previous one.
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.LastCheckTime = DateTime.MinValue;
                    }
                    else
                    {
                        // The invariant culture makes the parse independent of the machine's
                        // regional date format.
                        Settings.Default.LastCheckTime =
                            Convert.ToDateTime(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "FirstRun":
                    // An empty FirstRun element yields true, unlike most boolean flags here, which
                    // fall back to false.
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.FirstRun = true;
                    }
                    else
                    {
                        // Convert.ToBoolean accepts "True" or "false" in any letter case, but text
                        // such as "1" or "yes" throws FormatException.
                        Settings.Default.FirstRun =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "Schedule":
                    // Unlike the other branches, there is no empty-element check. An element with
                    // no inner markup makes Deserialize throw InvalidOperationException. A new
                    // serializer is created on every call.
                    XmlSerializer sched = new XmlSerializer(typeof(ScheduleInfo));
                    // InnerXml must hold a complete serialized ScheduleInfo element, because the
                    // node's own tag is not part of what is read.
                    using (StringReader sr = new StringReader(valueNode.InnerXml))
                    {
                        // The cast selects the TextReader overload of Deserialize, and the using
                        // block disposes the reader after the object is built.
                        Settings.Default.Schedule = (ScheduleInfo)sched.Deserialize((TextReader)sr);
                    }
                    break;

                case "Delayed":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.Delayed = false;
                    }
                    else
                    {
                        Settings.Default.Delayed =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "DelayedNotificationTime":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.DelayedNotificationTime = DateTime.MinValue;
                    }
                    else
                    {
                        Settings.Default.DelayedNotificationTime =
                            Convert.ToDateTime(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "DefaultScheduleTypeRequired":
                    // Like FirstRun, this flag falls back to true when empty.
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.DefaultScheduleTypeRequired = true;
                    }
                    else
                    {
                        Settings.Default.DefaultScheduleTypeRequired =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "IsManulInstallation":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.IsManulInstallation = false;
                    }
                    else
                    {
                        Settings.Default.IsManulInstallation =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "RestartDelayed":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.RestartDelayed = false;
                    }
                    else
                    {
                        Settings.Default.RestartDelayed =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "RestartDelayedNotificationTime":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.RestartDelayedNotificationTime = DateTime.MinValue;
                    }
                    else
                    {
                        Settings.Default.RestartDelayedNotificationTime =
                            Convert.ToDateTime(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "RestartDelayedAttempts":
                    if (valueNode.FirstChild == null)
                    {
                        // A missing count falls back to 3. Text "5" yields 5, while "2.5" or an
                        // empty string throws FormatException.
                        Settings.Default.RestartDelayedAttempts = 3;
                    }
                    else
                    {
                        Settings.Default.RestartDelayedAttempts =
                            Convert.ToInt32(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "RestartDelayedFirstUpdateTime":
                    if (valueNode.FirstChild == null)
                    {
                        // First-update times use DateTime.MinValue as their empty value, matching
                        // the other time settings.
                        Settings.Default.RestartDelayedFirstUpdateTime = DateTime.MinValue;
                    }
                    else
                    {
                        Settings.Default.RestartDelayedFirstUpdateTime =
                            Convert.ToDateTime(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "AppRunningDelayed":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.AppRunningDelayed = false;
                    }
                    else
                    {
                        Settings.Default.AppRunningDelayed =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "AppRunningDelayedNotificationTime":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.AppRunningDelayedNotificationTime = DateTime.MinValue;
                    }
                    else
                    {
                        Settings.Default.AppRunningDelayedNotificationTime =
                            Convert.ToDateTime(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "AppRunningDelayedAttempts":
                    if (valueNode.FirstChild == null)
                    {
                        // Uses the same fallback of 3 as RestartDelayedAttempts, so both delay
                        // paths start with equal attempt counts.
                        Settings.Default.AppRunningDelayedAttempts = 3;
                    }
                    else
                    {
                        Settings.Default.AppRunningDelayedAttempts =
                            Convert.ToInt32(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "AppRunningDelayedFirstUpdateTime":
                    if (valueNode.FirstChild == null)
                    {
                        Settings.Default.AppRunningDelayedFirstUpdateTime = DateTime.MinValue;
                    }
                    else
                    {
                        Settings.Default.AppRunningDelayedFirstUpdateTime =
                            Convert.ToDateTime(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;


                case "PushAttempts":
                    if (valueNode.FirstChild == null)
                    {
                        // Unlike the two delayed attempt counters, an empty PushAttempts element
                        // falls back to 0 rather than 3.
                        Settings.Default.PushAttempts = 0;
                    }
                    else
                    {
                        Settings.Default.PushAttempts =
                            Convert.ToInt32(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;

                case "UMLaunchRequired":
                    if (valueNode.FirstChild == null)
                    {
                        // An empty element clears this flag to false.
                        Settings.Default.UMLaunchRequired = false;
                    }
                    else
                    {
                        Settings.Default.UMLaunchRequired =
                            Convert.ToBoolean(valueNode.FirstChild.Value, CultureInfo.InvariantCulture);
                    }
                    break;
            }
        }
    }
}
