/*
 * Declares private P/Invoke bindings to the Windows trust-verification and module APIs, plus
 * private structs whose fields are laid out for marshalling native data. WinVerifyTrust checks a
 * file's Authenticode signature; the state it keeps can be turned into provider data, from which a
 * signer and then that signer's certificates are read in turn, so the helper calls only work in
 * that order. GetModuleHandle and GetModuleFileName find the path of a loaded module. No method in
 * the class calls any of these bindings.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

internal static class WinTrustInterop
{
    /// <summary>
    /// Returns zero when the signature is trusted and an error code otherwise; actionId and
    /// trustData are raw pointers, so the caller must allocate and marshal the action GUID and
    /// trust data itself.
    /// </summary>
    [DllImport("wintrust.dll", EntryPoint = "WinVerifyTrust")]
    private static extern int WinVerifyTrust(IntPtr hwnd, IntPtr actionId, IntPtr trustData);

    /// <summary>
    /// Needs the state handle left in the trust data by a WinVerifyTrust call that kept its state;
    /// the returned pointer stays valid only until that state is closed.
    /// </summary>
    [DllImport("wintrust.dll", EntryPoint = "WTHelperProvDataFromStateData")]
    private static extern IntPtr WTHelperProvDataFromStateData(IntPtr stateData);

    /// <summary>
    /// With counterSigner false the counterSignerIndex argument is ignored; an out-of-range
    /// signerIndex yields a null pointer.
    /// </summary>
    [DllImport("wintrust.dll", EntryPoint = "WTHelperGetProvSignerFromChain")]
    private static extern IntPtr WTHelperGetProvSignerFromChain(IntPtr providerData, int signerIndex, bool counterSigner, int counterSignerIndex);

    /// <summary>
    /// Index zero is the signer's own certificate and higher indexes walk up its chain; past the
    /// end the result is a null pointer.
    /// </summary>
    [DllImport("wintrust.dll", EntryPoint = "WTHelperGetProvCertFromChain")]
    private static extern IntPtr WTHelperGetProvCertFromChain(IntPtr signer, int certIndex);

    /// <summary>
    /// CharSet.Unicode binds the wide-character export, and a null name returns the handle of the
    /// process's executable.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetModuleHandle", CharSet = CharSet.Unicode)]
    private static extern IntPtr GetModuleHandle(string moduleName);

    /// <summary>
    /// size is the StringBuilder's capacity in characters; the return is the count copied, zero on
    /// failure with the code readable through Marshal.GetLastWin32Error because SetLastError is
    /// set.
    /// </summary>
    [DllImport("kernel32.dll", EntryPoint = "GetModuleFileName", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern uint GetModuleFileName([In] IntPtr module, [Out] StringBuilder fileName, [In][MarshalAs(UnmanagedType.U4)] int size);

    /// <summary>
    /// Layout is sequential by default, so field order and types fix every offset, and the IntPtr
    /// fields make those offsets differ between 32-bit and 64-bit processes.
    /// </summary>
    private struct ProviderData
    {
        internal int Size;
        internal IntPtr Handle;
        internal IntPtr StateData;
        internal int Flags;
        internal int Reserved1;
        internal int Reserved2;
        internal IntPtr Pointer1;
        internal int Count;
        internal IntPtr Pointer2;
        internal IntPtr Pointer3;
        internal int Mode;
        internal int Status;
        internal IntPtr Pointer4;
    }

    private struct ProviderChain
    {
        internal int Version;
        internal int Type;
        internal int Flags;
        internal int Count;
        internal int Reserved;
        internal IntPtr Pointer;
    }

    private struct ProviderSigner
    {
        internal int Size;
        internal IntPtr Pointer1;
        internal IntPtr Pointer2;
        internal IntPtr Pointer3;
    }

    private struct SignerInfo
    {
        internal int Size;
        internal IntPtr Handle;
        /// <summary>
        /// A bool field marshals as a four-byte Win32 BOOL by default, not a single byte.
        /// </summary>
        internal bool IsValid;
        internal IntPtr Pointer1;
        internal IntPtr Pointer2;
        internal IntPtr Pointer3;
        internal int Count1;
        internal int Count2;
        internal int Count3;
        internal IntPtr Pointer4;
        internal int Count4;
        internal IntPtr Pointer5;
        internal int Count5;
        internal IntPtr Pointer6;
        internal int Count6;
        internal IntPtr Pointer7;
        internal int Count7;
        internal IntPtr Pointer8;
        internal int Count8;
        internal IntPtr Pointer9;
        internal int Count9;
        internal IntPtr Pointer10;
        internal IntPtr Pointer11;
        internal bool IsTrusted;
        /// <summary>
        /// FILETIME holds a 64-bit timestamp as two 32-bit halves, keeping this field four-byte
        /// aligned inside the struct.
        /// </summary>
        internal System.Runtime.InteropServices.ComTypes.FILETIME FileTime;
        internal IntPtr Pointer12;
        internal int Index1;
        internal int Index2;
        internal IntPtr Pointer13;
        internal int Index3;
        internal int Index4;
    }

    private struct CertificateInfo
    {
        internal int Version;
        internal System.Runtime.InteropServices.ComTypes.FILETIME FileTime;
        internal int Flags;
        internal IntPtr Pointer1;
        internal int Count1;
        internal IntPtr Pointer2;
        internal int Count2;
        internal int Count3;
        internal IntPtr Pointer3;
        internal IntPtr Pointer4;
    }

    private struct TrustStateInfo
    {
        internal int Size;
        internal IntPtr Handle;
        internal bool IsSet1;
        internal bool IsSet2;
        internal bool IsSet3;
        internal bool IsSet4;
        internal int Count1;
        internal int Count2;
        internal int Count3;
        internal IntPtr Pointer1;
        internal bool IsSet5;
        internal IntPtr Pointer2;
        internal int Count4;
        internal bool IsSet6;
        internal IntPtr Pointer3;
    }

    /// <summary>
    /// Nested structs are stored inline, so their fields add to the size and offsets of every
    /// struct that embeds them.
    /// </summary>
    private struct ProviderHandlePair
    {
        internal IntPtr Handle;
        internal ProviderLink Entry;
    }

    private struct ProviderEntry
    {
        internal int Size;
        internal ProviderLink First;
        internal ProviderLink Second;
        internal ProviderHandlePair Head;
        internal ProviderHandlePair Tail;
        internal ProviderLink Last;
        internal ProviderNode Left;
        internal ProviderNode Right;
    }

    /// <summary>
    /// Same field layout as ProviderNode, so the two marshal identically.
    /// </summary>
    private struct ProviderLink
    {
        internal int Id;
        internal IntPtr Handle;
    }

    private struct ProviderNode
    {
        internal int Id;
        internal IntPtr Handle;
    }
}
