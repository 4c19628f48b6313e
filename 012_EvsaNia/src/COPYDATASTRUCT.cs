using System;
using System.Windows;

namespace EvsaNia
{
    // This structure must match the one defined in the native application
    public struct COPYDATASTRUCT
    {
        /// <summary>
        /// The field order and sizes define the native layout, so they must not be reordered or
        /// retyped.
        /// </summary>
        public IntPtr dwData;   // Just a pointer, not a string
        public int cbData;      // Data length
        public IntPtr lpData;   // Pointer to raw data
    }
}
