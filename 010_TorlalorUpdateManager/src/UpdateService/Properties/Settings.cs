using System.Configuration;

namespace Torlalor.UpdateManager.UpdateService.Properties
{
    /// <summary>
    /// The update service's settings, kept by UpdateServiceSettingsProvider in the shared settings folder.
    /// </summary>
    [SettingsProvider(typeof(UpdateServiceSettingsProvider))]
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool FirstRun { get => (bool)this[nameof(FirstRun)]; set => this[nameof(FirstRun)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UMLaunchRequired { get => (bool)this[nameof(UMLaunchRequired)]; set => this[nameof(UMLaunchRequired)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime LastCheckTime { get => (System.DateTime)this[nameof(LastCheckTime)]; set => this[nameof(LastCheckTime)] = value; }

        [UserScopedSetting, SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public Torlalor.UpdateManager.Remoting.ScheduleInfo Schedule { get => (Torlalor.UpdateManager.Remoting.ScheduleInfo)this[nameof(Schedule)]; set => this[nameof(Schedule)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Delayed { get => (bool)this[nameof(Delayed)]; set => this[nameof(Delayed)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime DelayedNotificationTime { get => (System.DateTime)this[nameof(DelayedNotificationTime)]; set => this[nameof(DelayedNotificationTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool RestartDelayed { get => (bool)this[nameof(RestartDelayed)]; set => this[nameof(RestartDelayed)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime RestartDelayedNotificationTime { get => (System.DateTime)this[nameof(RestartDelayedNotificationTime)]; set => this[nameof(RestartDelayedNotificationTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int RestartDelayedAttempts { get => (int)this[nameof(RestartDelayedAttempts)]; set => this[nameof(RestartDelayedAttempts)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime RestartDelayedFirstUpdateTime { get => (System.DateTime)this[nameof(RestartDelayedFirstUpdateTime)]; set => this[nameof(RestartDelayedFirstUpdateTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool AppRunningDelayed { get => (bool)this[nameof(AppRunningDelayed)]; set => this[nameof(AppRunningDelayed)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime AppRunningDelayedNotificationTime { get => (System.DateTime)this[nameof(AppRunningDelayedNotificationTime)]; set => this[nameof(AppRunningDelayedNotificationTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("3")]
        public int AppRunningDelayedAttempts { get => (int)this[nameof(AppRunningDelayedAttempts)]; set => this[nameof(AppRunningDelayedAttempts)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime AppRunningDelayedFirstUpdateTime { get => (System.DateTime)this[nameof(AppRunningDelayedFirstUpdateTime)]; set => this[nameof(AppRunningDelayedFirstUpdateTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool IsManulInstallation { get => (bool)this[nameof(IsManulInstallation)]; set => this[nameof(IsManulInstallation)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool DefaultScheduleTypeRequired { get => (bool)this[nameof(DefaultScheduleTypeRequired)]; set => this[nameof(DefaultScheduleTypeRequired)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int PushAttempts { get => (int)this[nameof(PushAttempts)]; set => this[nameof(PushAttempts)] = value; }

        [UserScopedSetting, DefaultSettingValue("1.00:00:00")]
        public System.TimeSpan PushFrequency { get => (System.TimeSpan)this[nameof(PushFrequency)]; set => this[nameof(PushFrequency)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string SelfUpdateInstallFilename { get => (string)this[nameof(SelfUpdateInstallFilename)]; set => this[nameof(SelfUpdateInstallFilename)] = value; }

        [UserScopedSetting, DefaultSettingValue("0001-01-01")]
        public System.DateTime LastUpdateRunTime { get => (System.DateTime)this[nameof(LastUpdateRunTime)]; set => this[nameof(LastUpdateRunTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("00:00:00")]
        public System.TimeSpan UpdateRunFrequency { get => (System.TimeSpan)this[nameof(UpdateRunFrequency)]; set => this[nameof(UpdateRunFrequency)] = value; }
    }
}
