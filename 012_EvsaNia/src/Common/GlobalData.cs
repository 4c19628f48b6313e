/*
 * Holds process-wide settings and folder paths as static fields, plus one shared message logger
 * reached through a lazily created singleton. Instance creates the object on first access through
 * Lazy, which by default lets only one thread run the factory. InitiliazeMessageLogger must run
 * before GetMessageLogger returns anything other than null, and later calls ignore their LogConfig
 * and return the first logger. The path fields are computed once, when the type initializes, under
 * the user's roaming application data folder, and they stay public and writable.
 */
using System;
using System.IO;
using Applications.Core;

namespace EvsaNia.Common
{
    public sealed class GlobalData
    {
        public static bool DemoMode = false;

        public static MetadataServices.Models.UserPreferences UserPreferences;

        private static readonly Lazy<GlobalData> instance =
            new Lazy<GlobalData>(() => new GlobalData());

        private GlobalData()
        {
        }

        public static GlobalData Instance
        {
            get { return instance.Value; }
        }

        /// <summary>
        /// Used to Inintialize Message Logger
        /// </summary>
        /// <param name="logConfig"></param>
        /// <returns></returns>
        public MessageLogger InitiliazeMessageLogger(LogConfig logConfig)
        {
            if (MessageLogger == null)
            {
                MessageLogger = new MessageLogger(logConfig);
            }

            return MessageLogger;
        }

        /// <summary>
        /// Return Message Logger
        /// </summary>
        /// <returns></returns>
        public MessageLogger GetMessageLogger()
        {
            return MessageLogger;
        }
        /// <summary>
        /// Null until InitiliazeMessageLogger runs. The private setter means callers outside the
        /// class can't replace the logger.
        /// </summary>
        private MessageLogger MessageLogger { get; set; }

        public static string UserName = "";

        public static string SubscriptionEndDate = "";
        public static string SelectedLanguage = "";
        /// <summary>
        /// The report path and the base path resolve to the same folder. The import/export segment
        /// contains a backslash, so Path.Combine adds two folder levels at once.
        /// </summary>
        public static string BaseDiretoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics");
        public static string MetadataDiretoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics",
            "Metadata");
        public static string ReportDiretoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics");
        public static string ImportExportDirectoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics",
            "TorlalorDiagnosticsData\\LiveDataGroups");
        public static string SaveFolderEngineering = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics",
            "LiveDataRecordingsEngineering");
        public static string SaveFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics",
            "LiveDataRecordings");

        public static string ActivityLoggerDirectoryPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "TorlalorServiceDiagnostics",
            "ActivityLog");
    }
}
