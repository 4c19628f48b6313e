using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using Common;
using Dorvodor.Registration.Api;
using EvsaNia.Common;
using MetadataServices.Models;
using VelriVex;

namespace EvsaNia
{
    /// <summary>
    /// The part of App's start-up that needs no window: the services the screens look up, the
    /// diagnostics API and the log-on.
    /// </summary>
    public static class StartupServices
    {
        /// <summary>
        /// Registers the configuration and the activity logger, starts the message logger and
        /// initialises the diagnostics API over the metadata in workingDir.
        /// </summary>
        public static AppConfiguration Initialize(string baseDir, string workingDir, ReleaseEnvironment releaseEnvironment)
        {
            Version version = Assembly.GetExecutingAssembly().GetName().Version;
            // A first start on this profile has no folders yet; the metadata databases are made in the working folder.
            Directory.CreateDirectory(workingDir);
            GlobalData.UserName = Environment.UserName;
            var appConfiguration = new AppConfiguration
            {
                ToolID = Encoding.ASCII.GetBytes(RegistrationAccess.ToolId),
                ToolVersion = new[] { (byte)version.Major, (byte)version.Minor, (byte)version.Build },
                BaseDir = baseDir,
                WorkingDir = workingDir,
                UserName = GlobalData.UserName
            };
            ApplicationContext.ServiceLocator.Register<AppConfiguration>(appConfiguration);
            var logConfig = new LogConfig { CurrentUser = GlobalData.UserName, AppVersion = version.ToString(3), FilePath = GlobalData.ActivityLoggerDirectoryPath };
            ApplicationContext.ServiceLocator.Register<IActivityLogger>(new ActivityLogger(logConfig));
            GlobalData.Instance.InitiliazeMessageLogger(new LogConfig { CurrentUser = GlobalData.UserName, AppVersion = logConfig.AppVersion, FilePath = baseDir });
            DiagnosticAPIs.Instance.Initialize(appConfiguration, releaseEnvironment);
            GlobalData.UserPreferences = DiagnosticAPIs.Instance.UserMetadataService.GetUserPreferences(GlobalData.UserName) ?? new UserPreferences { UserName = GlobalData.UserName };
            // A fresh profile has no language preference: it starts in English, the first language Settings lists.
            GlobalData.SelectedLanguage = GlobalData.UserPreferences.Preferences.TryGetValue(EvsaNia.Common.Constants.LanguagePreferenceKey, out Preference language) ? language.Value : "en-EN";
            // The saved language and units reach the diagnostics API as Settings hands them on: a language id ends in
            // its code ("ja-JP"), a unit family's name is its group's with no spaces ("Latin America").
            DiagnosticAPIs.Instance.SetLanguageCode((LanguageCode)Enum.Parse(typeof(LanguageCode), GlobalData.SelectedLanguage.Substring(3)));
            if (GlobalData.UserPreferences.Preferences.TryGetValue(EvsaNia.Common.Constants.UnitsPreferenceKey, out Preference units))
                DiagnosticAPIs.Instance.SetUnitGroup((UnitGroup)Enum.Parse(typeof(UnitGroup), units.Value.Replace(" ", "")));
            return appConfiguration;
        }

        /// <summary>
        /// Logs this program on to the diagnostics API with the token that its registrable
        /// assembly received.
        /// </summary>
        public static Task<bool> Logon() => DiagnosticAPIs.Instance.Logon(EvsaNiaRegistrableAssembly.Instance.Token);

        /// <summary>
        /// True once the user has accepted the EULA (EULAViewModel stores the preference).
        /// </summary>
        public static bool IsEulaAccepted() => GlobalData.UserPreferences.Preferences.TryGetValue("EULAcceptance", out Preference accepted) && accepted.Value == true.ToString();
    }
}
