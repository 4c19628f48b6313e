namespace Torlalor.UpdateManager.UpdateService.Properties
{
    /// <summary>
    /// Log texts of the update installer, and the WMI query for an installer's child processes.
    /// </summary>
    internal static class Resources
    {
        public const string GetProcessParentIdWmiQuery = "SELECT ProcessId FROM Win32_Process WHERE ParentProcessId={0}";
        public const string ProcessId = "ProcessId";
        public const string UpdateNotSupportedExceptionMessage = "This type of update is not supported.";
        public const string InstallMessageFailedId = "Installing the update failed.";
        public const string LaunchInstallerMessage = "Launching installer: ";
        public const string UpdateLaunchedMessage = "Update launched. ";
        public const string InstallerLaunchFailedMessage = "The installer could not be launched.";
        public const string InstallerLaunchFailedInvalidExeMessage = "The installer could not be launched: it is no valid program.";
        public const string InstallerHasNotExitedMessage = "The installer has not exited yet, wait ";
        public const string FailedToGetChildProcessesMessage = "The installer's child processes could not be listed: ";
        public const string LaunchInstallerFailedMessage = "Waiting for the installer failed.";
        public const string InstallationSucceeded = "The installer has finished.";
        public const string TrySetPosAccessControlForUpdateLog = "Opening the setup log to all users.";
        public const string SourceFileMissing = "The source file is not specified.";
        public const string DestinationPathMissing = "The destination path is not specified.";
        public const string SecondarySourceFileMissing = "The source file does not exist: ";
        public const string DestinationFileNotFound = "The destination file was not found: ";
        public const string DestinationFileAccessDenied = "Access to the destination file was denied: ";
        public const string DestinationFileDirectoryNotFound = "The destination folder was not found: ";
        public const string DestinationFilePathTooLong = "The destination path is too long: ";
        public const string CopyFileFailedMessage = "Copying the file failed: ";
        public const string SelfUpdateProcessLaunchFailedMessage = "The self update could not be launched: ";
        public const string ParentProcessExitedAlready = "The process has exited already: ";
        public const string NoProductRegistryKeyMessage = "The product's registry key was not found.";
    }
}
