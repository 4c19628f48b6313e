using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Torlalor.UpdateManager.UpdateModel;

namespace Torlalor.UpdateManager.UpdateService
{
    /// <summary>
    /// Custom commands of the update service (service control codes 128 to 255).
    /// </summary>
    public enum ServiceCommands
    {
        CheckNow = 128,
        CheckNowFromUI,
        ModelInfoUpdated,
        PushNowFromUI,
        SelfUpdateSuccess,
        SelfUpdateFailure,
        SelfUpdateInstalling,
        SelfUpdateFinished,
        ServiceShutDown,
        JitSuccess,
        UpdateInstalling,
        UpdatesFound,
        UpdateInstalled,
        UpdatesCancelled,
        UpdatesFailed,
        EulaRejected
    }

    /// <summary>
    /// Starts the update manager's programs in the session of the user at the console, since the
    /// service itself runs in no user's session.
    /// </summary>
    internal static class ProcessSpawner
    {
        private const int NoActiveUser = -999;

        /// <summary>
        /// Returns 0 when the program started, -999 when no user is logged on at the console, else
        /// the system error code of the failure.
        /// </summary>
        public static int SpawnProcessAsActiveUser(string fileName, string arguments)
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                try
                {
                    using (Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
                    {
                        return 0;
                    }
                }
                catch (Win32Exception ex)
                {
                    return ex.NativeErrorCode;
                }
            }
            uint sessionId = WTSGetActiveConsoleSessionId();
            if (sessionId == 0xFFFFFFFF || !WTSQueryUserToken(sessionId, out IntPtr token))
            {
                return sessionId == 0xFFFFFFFF || Marshal.GetLastWin32Error() == 1008 ? NoActiveUser : Marshal.GetLastWin32Error();
            }
            try
            {
                var startupInfo = new STARTUPINFO { cb = Marshal.SizeOf(typeof(STARTUPINFO)), lpDesktop = @"winsta0\default" };
                string commandLine = "\"" + fileName + "\" " + arguments;
                if (!CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0, IntPtr.Zero, Path.GetDirectoryName(fileName), ref startupInfo, out PROCESS_INFORMATION processInfo))
                {
                    return Marshal.GetLastWin32Error();
                }
                CloseHandle(processInfo.hThread);
                CloseHandle(processInfo.hProcess);
                return 0;
            }
            finally
            {
                CloseHandle(token);
            }
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct STARTUPINFO
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct PROCESS_INFORMATION
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [DllImport("kernel32.dll")]
        private static extern uint WTSGetActiveConsoleSessionId();

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(uint sessionId, out IntPtr token);

        [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool CreateProcessAsUser(IntPtr token, string applicationName, string commandLine, IntPtr processAttributes, IntPtr threadAttributes,
            bool inheritHandles, uint creationFlags, IntPtr environment, string currentDirectory, ref STARTUPINFO startupInfo, out PROCESS_INFORMATION processInformation);

        [DllImport("kernel32.dll")]
        private static extern bool CloseHandle(IntPtr handle);
    }

    [Serializable]
    public class NoActiveUserException : Exception
    {
        public NoActiveUserException(string message) : base(message) { }
    }

    public class UpdateInstallingEventArgs : EventArgs
    {
        public UpdateInstallingEventArgs(Update update) { Update = update; }

        public Update Update { get; private set; }
    }

    public class UpdateInstalledEventArgs : EventArgs
    {
        public UpdateInstalledEventArgs(Update update) { Update = update; }

        public Update Update { get; private set; }
    }

    /// <summary>
    /// The product's hidden setting keys: a neutral placeholder made from the key, nothing decoded.
    /// </summary>
    internal static class StringResources
    {
        internal static class SettingKeys
        {
            public static string nFi63yeK2c(int key) => key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}

namespace Torlalor.UpdateManager.UpdateModel
{
    /// <summary>An update that copies its primary file to DestinationFileName.</summary>
    [Serializable]
    public class FileUpdate : Update
    {
        public string DestinationFileName { get; set; }
    }

    /// <summary>A file update of a metadata file, which keeps the file's creation date.</summary>
    [Serializable]
    public class MetadataFileUpdate : FileUpdate
    {
        public DateTime CreatedDate { get; set; }
    }

    /// <summary>An update that runs its primary file as an installer.</summary>
    [Serializable]
    public class ExecutableUpdate : Update
    {
        public string InstallArguments { get; set; }
    }

    /// <summary>An installer update whose setup writes a log file.</summary>
    [Serializable]
    public class InstallScriptUpdate : ExecutableUpdate
    {
        public string SetupLogFilename { get; set; }
    }
}
