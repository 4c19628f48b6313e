/*
 * Runs a delegate on a new single-threaded-apartment thread with COM initialized, blocks the
 * caller until that thread ends, then rethrows on the caller any exception the delegate raised.
 * The generic overload reuses the void one and carries the delegate's return value out through a
 * captured local.
 */
using Torlalor.UpdateManager.Utilities;
using System;
using System.Threading;
using Torlalor.UpdateManager.Unmanaged;

namespace Torlalor.UpdateManager.PushLib
{
    [Serializable]
    internal sealed class BitsHelper : DisposableObject
    {
        public static void RunInStaThread(Action action)
        {
            Exception capturedException = null;

            Thread thread = new Thread(() =>
            {
                try
                {
                    int hr = DllImports.CoInitializeEx(IntPtr.Zero, DllImports.COINIT.COINIT_APARTMENTTHREADED);

                    // 0 (S_OK) and 1 (S_FALSE, COM already initialized on this thread) both count
                    // as success.
                    if (hr != 0 && hr != 1 && hr != unchecked((int)0x80010106))// 0x80010106 = RPC_E_CHANGED_MODE
                    {
                        throw new System.Runtime.InteropServices.COMException($"Failed to initialize COM: {hr}");
                    }

                    action();
                }
                catch (Exception commsEx)
                {
                    capturedException = commsEx;
                }
                finally
                {
                    DllImports.CoUninitialize();
                }
            });
            // The apartment state must be set before Start; it cannot be changed once the thread
            // is running.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();

            // The same exception object is rethrown here, so callers see the failure as if the
            // action had run inline.
            if (capturedException != null)
                throw capturedException;
        }

        public static T RunInStaThread<T>(Func<T> func)
        {
            T result = default(T);
            RunInStaThread(() => { result = func(); });
            return result;
        }
    }
}
