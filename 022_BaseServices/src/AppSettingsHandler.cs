/*
 * Keeps a single process-wide AppSettings object, seeded with the Test environment, English,
 * metric units and an empty working directory. All changes go through Set methods. Each applied
 * change raises OnSettingChanged, passing that same shared object rather than a snapshot. The
 * release environment is the only setting that can lock.
 */
using System;
using System.Runtime.CompilerServices;
using BaseServices.Models;
using Common;

namespace BaseServices
{
    public class AppSettingsHandler
    {
        private static AppSettingsHandler instance;
        /// <summary>
        /// Readonly, so CurrentSettings and every event argument are the same object. Edits made
        /// straight through CurrentSettings raise no event.
        /// </summary>
        private readonly AppSettings currentSettings;
        public static AppSettingsHandler Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return instance; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { instance = value; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private AppSettingsHandler()
        {
            currentSettings = new AppSettings
            {
                ReleaseEnvironment = ReleaseEnvironment.Test,
                LanguageCode = LanguageCode.en,
                UnitGroup = UnitGroup.UnitGroupMetric,
                AppConfiguration = new AppConfiguration
                {
                    ToolID = null,
                    ToolInstance = null,
                    ToolVersion = null,
                    WorkingDir = ""
                }
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RaiseSettingChanged()
        {
            // With no subscribers this does nothing. Handlers run synchronously on the caller's
            // thread before the setter returns.
            OnSettingChanged?.Invoke(this, currentSettings);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetLanguage(LanguageCode languageCode)
        {
            // There is no equality check, so setting the current value still raises the event.
            currentSettings.LanguageCode = languageCode;
            RaiseSettingChanged();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetReleaseEnvironment(ReleaseEnvironment releaseEnvironment)
        {
            // The value can change only while it is Test. For example, Test then Production
            // applies and raises the event, and a later call with Test is ignored. Setting Test to
            // Test keeps it changeable.
            if (currentSettings.ReleaseEnvironment == ReleaseEnvironment.Test)
            {
                currentSettings.ReleaseEnvironment = releaseEnvironment;
                RaiseSettingChanged();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetAppConfiguration(AppConfiguration appConfiguration)
        {
            currentSettings.AppConfiguration = appConfiguration;
            RaiseSettingChanged();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetUnit(UnitGroup unitGroup)
        {
            currentSettings.UnitGroup = unitGroup;
            RaiseSettingChanged();
        }

        public AppSettings CurrentSettings
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return currentSettings; }
        }

        public event EventHandler<AppSettings> OnSettingChanged;

        [MethodImpl(MethodImplOptions.NoInlining)]
        static AppSettingsHandler()
        {
            // Value is read immediately, so the handler is built eagerly when the type is first
            // used. The runtime runs this static constructor once.
            instance = new Lazy<AppSettingsHandler>(() => new AppSettingsHandler()).Value;
        }
    }
}
