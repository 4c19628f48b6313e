using System;

namespace UpdateMangerHost
{
    /// <summary>
    /// Native entry points of the update manager host: the Windows loader, the prerequisites gate
    /// and the message trace library that the host's log writes through.
    /// </summary>
    internal static class DllImport
    {
        private const string PrerequisitesDll = "Prerequisites.dll";
        private const string TraceDll = "MessageTrace.dll";

        [System.Runtime.InteropServices.DllImport("kernel32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, SetLastError = true)]
        public static extern IntPtr LoadLibrary(string fileName);

        [System.Runtime.InteropServices.DllImport(PrerequisitesDll, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int Start(string fileName);

        [System.Runtime.InteropServices.DllImport(TraceDll, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern int EnableMessageTrace(string logFile, bool append);

        [System.Runtime.InteropServices.DllImport(TraceDll, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
        public static extern void LogTrace(string message, int level);

        [System.Runtime.InteropServices.DllImport(TraceDll)]
        public static extern void Disabletrace();
    }
}

namespace StringTable
{
    /// <summary>
    /// The host's hidden strings: a neutral placeholder made from the key, nothing decoded.
    /// </summary>
    internal static class StringLookup
    {
        public static string nFi63yeK2c(int key) => key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Startup
{
    internal static class AppBootstrap
    {
        /// <summary>
        /// Start-up hook of the protected build; this build has nothing to set up.
        /// </summary>
        public static void Initialize()
        {
        }
    }
}
