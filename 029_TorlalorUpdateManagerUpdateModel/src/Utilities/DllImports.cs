using System;
using System.Runtime.InteropServices;

namespace Torlalor.UpdateManager.Unmanaged
{
    /// <summary>
    /// Native entry points: the Windows loader and COM, the prerequisites gate and the
    /// authentication library that hands out the update package password.
    /// </summary>
    public static class DllImports
    {
        private const string PrerequisitesDll = "Prerequisites.dll";
        private const string AuthDll = "TorlalorAuth.dll";

        public enum AuthStatus
        {
            Success = 0,
            AuthUrlParseFailed,
            AuthConnectionFailed,
            AuthRequestFailed,
            AuthRequestSendFailed,
            AuthResponseReceiveFailed,
            AuthPasswordIsEmpty,
            UnknownError
        }

        public enum COINIT
        {
            COINIT_MULTITHREADED = 0x0,
            COINIT_APARTMENTTHREADED = 0x2
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string fileName);

        [DllImport(PrerequisitesDll, CharSet = CharSet.Unicode)]
        public static extern int Start(string fileName);

        [DllImport("ole32.dll")]
        public static extern int CoInitializeEx(IntPtr reserved, COINIT coInit);

        [DllImport("ole32.dll")]
        public static extern void CoUninitialize();

        [DllImport(AuthDll, CharSet = CharSet.Ansi)]
        public static extern int InitializeWithTokenAndPassword(string softwareName, string softwareReleaseVersion, string softwareVersion, string productId, string endpointId);

        [DllImport(AuthDll)]
        public static extern IntPtr GetPassword();

        [DllImport(AuthDll, CharSet = CharSet.Ansi)]
        public static extern IntPtr DecryptData(string data);
    }
}
