/*
 * Carries the settings of one file dialog request from the code that asks for a file to whatever
 * shows the dialog: a filter, a starting directory, whether the file and path must exist, a file
 * mode and a dialog type, plus three V2G_20 path strings and a ZenvivanTest string. Every property
 * reads and writes its own private field with no checks, conversion or change notification, so a
 * value that is set comes back unchanged. Anything never set keeps its default: null for strings,
 * false for the two checks and the zero value of each enum.
 */
using Applications.Core;
using System.Runtime.CompilerServices;

namespace VCCUServices
{
    /// <summary>
    /// Concrete implementation of an ICCUFileDialogContext
    /// </summary>
    public class CCUFileDialogContext : DialogContext, ICCUFileDialogContext
    {
        #region Properties

        /// <summary>
        /// Root path, with V2G_20_Sub1 and V2G_20_Sub2 beside it; the three are independent fields,
        /// and nothing here joins them or checks that they agree.
        /// </summary>
        string m_V2GRoot;
        public string V2G_20_Root
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_V2GRoot; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_V2GRoot = value; }
        }
        string m_V2GSub1;
        public string V2G_20_Sub1
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_V2GSub1; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_V2GSub1 = value; }
        }
        string m_V2GSub2;
        public string V2G_20_Sub2
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_V2GSub2; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_V2GSub2 = value; }
        }
        /// <summary>
        /// Backing store for ZenvivanTest, kept alongside the V2G paths as plain text.
        /// </summary>
        string m_ZenvivanTest;
        public string ZenvivanTest
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_ZenvivanTest; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_ZenvivanTest = value; }
        }
        /// <summary>
        /// Filter text is stored verbatim and may be null; its format is whatever the dialog that
        /// reads it expects.
        /// </summary>
        string m_FilterStr;
        public string Filter
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_FilterStr; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_FilterStr = value; }
        }
        string m_InitialDirStr;
        public string InitialDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_InitialDirStr; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_InitialDirStr = value; }
        }

        /// <summary>
        /// Both existence flags start false, so no check is requested unless a caller turns it on.
        /// </summary>
        bool m_checkFileExists;
        public bool CheckFileExists
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_checkFileExists; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_checkFileExists = value; }
        }
        bool m_checkPathExists;
        public bool CheckPathExists
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_checkPathExists; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_checkPathExists = value; }
        }

        DialogFileMode m_DialogFileMode;
        public DialogFileMode FileMode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_DialogFileMode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_DialogFileMode = value; }
        }


        FileDialogType m_DialogType;
        public FileDialogType FileDialogType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return m_DialogType; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { m_DialogType = value; }
        }


        #endregion
    }
}
