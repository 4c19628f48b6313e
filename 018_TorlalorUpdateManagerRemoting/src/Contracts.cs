using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Torlalor.UpdateManager.UpdateModel;
using Torlalor.UpdateManager.Utilities;

namespace Torlalor.UpdateManager.Remoting
{
    /// <summary>
    /// The service's installer object, reached over IPC remoting.
    /// </summary>
    public interface IUpdateInstaller
    {
        UpdateResult InstallUpdate(Update update, out int returnCode);

        bool StartSelfUpdate(Update update, int procId);

        bool OnSelfUpdateCompleted(string selfUpdateFilenameToDelete, int procId);
    }

    /// <summary>
    /// The service's schedule of update checks and its delayed notifications.
    /// </summary>
    public interface IUpdateScheduler
    {
        ScheduleInfo Schedule { get; set; }
        bool Delayed { get; }
        bool RestartDelayed { get; }
        bool AppRunningDelayed { get; }
        int RestartDelayedAttempts { get; set; }
        DateTime RestartDelayedFirstUpdateTime { get; set; }
        int AppRunningDelayedAttempts { get; set; }
        DateTime AppRunningDelayedFirstUpdateTime { get; set; }
        bool IsManualInstallation { get; set; }
        bool DefaultScheduleTypeRequired { get; set; }

        void DelayNotification(TimeSpan delayTime);
        void ResumeSchedule();
        void RestartDelayNotification(TimeSpan delayTime);
        void AppRunningDelayNotification(TimeSpan delayTime);
        void RestartResumeSchedule();
        void AppRunningResumeSchedule();
        void SetManualInstallationStatus(bool isManualInstallation);
    }

    /// <summary>
    /// Keeps the push downloads of the service and the installs of the update manager apart.
    /// </summary>
    public interface IUpdateSync
    {
        bool PushInstalling { get; }

        void StopPushDownload();

        bool LockUpdates();

        void UnlockUpdates();
    }

    public enum PushNotificationFormType
    {
        UpdatesAvailable,
        InstallReminder,
        RestartRequired
    }

    /// <summary>
    /// The per-user push application that the service asks for dialogs and user settings.
    /// </summary>
    public interface IPushApp
    {
        void Ping();
        void ShowErrorDialog(int errorCode);
        void ShowErrorReminderDialog(int errorCode);
        void GetProxySettings(out ProxyInfo proxyInfo, out ProxyMode proxyMode);
        bool CanCheckForUpdates();
        List<Update> GetAvailablePushUpdates(out TimeSpan pushFrequency);
        bool PushUpdateApplies(Update update);
        void CopyFromNetwork(string sourceFileName, string destinationFileName);
        DialogResult ShowNotificationDialog(PushNotificationFormType type, Update update, int postponeCount);
        bool LockProduct(string productId);
        void UnlockProduct(string productId);
        bool CheckProductIsRunning(string productId);
        string GetProductName(string productId);
        void ShowProductRunningDialog(string productName);
        void CloseProductRunningDialog();
        DialogResult ProductRunningFormCancelled();
        void ShowInstallDialog();
        void OnUpdateInstalling(Update installingUpdate);
        void OnUpdateInstalled(Update installedUpdate);
        void OnUpdateInstallationFailed(Update failedUpdate);
        void OnAllUpdatesInstalled(bool someFailed);
        void ExitPushUI();
        bool IsShowHistoryEnabled(string productId);
    }

    public enum ScheduleFrequency
    {
        Daily,
        Weekly,
        Monthly
    }

    /// <summary>
    /// When the service checks for updates: how often, and at which time of the day.
    /// </summary>
    [Serializable]
    public class ScheduleInfo
    {
        public ScheduleFrequency Frequency { get; set; } = ScheduleFrequency.Weekly;

        public DateTime TimeOfDay { get; set; } = DateTime.MinValue.AddHours(12);

        /// <summary>
        /// The first check after lastCheck; a machine that never checked is due at once.
        /// </summary>
        public DateTime GetNextCheckTime(DateTime lastCheck)
        {
            if (lastCheck == DateTime.MinValue)
            {
                return DateTime.Now;
            }
            DateTime day = Frequency == ScheduleFrequency.Daily ? lastCheck.AddDays(1)
                : Frequency == ScheduleFrequency.Weekly ? lastCheck.AddDays(7) : lastCheck.AddMonths(1);
            return day.Date + TimeOfDay.TimeOfDay;
        }
    }
}

namespace Torlalor.UpdateManager.Contracts
{
    /// <summary>
    /// The service's application object: settings of the update manager that the service keeps.
    /// </summary>
    public interface IUpdateApplication
    {
        bool ResetCultureInfo(CultureInfo cultureInfo);
    }
}
