using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Common
{
    /// <summary>
    /// These are raw kernel32 imports with no SetLastError or charset settings, so the string
    /// arguments use the platform default marshalling and a zero handle means failure.
    /// </summary>
    public static class NativeMethods
    {
        // Import the LoadLibrary function from kernel32.dll
        [DllImport("kernel32.dll")]
        public static extern IntPtr LoadLibrary(string DllToLoad);

        // Import the GetLastError function from kernel32.dll
        [DllImport("kernel32.dll")]
        public static extern uint GetLastError();

        // Import the GetProcAddress function from kernel32.dll
        [DllImport("kernel32.dll")]
        public static extern IntPtr GetProcAddress(IntPtr hModule, string Function);

        // Import the FreeLibrary function from kernel32.dll
        [DllImport("kernel32.dll")]
        public static extern bool FreeLibrary(IntPtr hModule);

        public static class Resources { public const string HEX_PREFIX = "X2"; }
        // Names of the data-link channels a BP74E comm service is bound to (BP74EEnumsAndConstants.DLChannel).
        public static class Constants { public const string CAN0 = "DL3", CAN1 = "DL5", CAN2 = "DL6"; }
    }
}
