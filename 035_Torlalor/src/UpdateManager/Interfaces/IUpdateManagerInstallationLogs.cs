using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateProcess.Interfaces
{
    /// <summary>
    /// Records the installation of an update in the installation history.
    /// </summary>
    public interface IUpdateManagerInstallationLogs
    {
        void WriteInstallationLogsOnServer(Update update, string productName, bool autoInstall, bool pushInstall = false, bool downloadFailStatus = false);
    }
}

namespace Torlalor.UpdateManager.Model
{
    /// <summary>
    /// How the user left a reminder dialog.
    /// </summary>
    public enum ReminderDialogExitState
    {
        Cancel,
        Remind
    }
}
