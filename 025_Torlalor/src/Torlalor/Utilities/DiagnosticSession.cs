using System;
using System.Runtime.InteropServices;
using Torlalor.Diagnostics;
namespace Torlalor.Utilities
{
	public class DiagnosticSession : IDisposable
	{
		private unsafe Session* _session;
		public unsafe DiagnosticSession(uint seed, byte majorVersion, byte minorVersion, byte patchVersion, byte bugFixVersion, byte[] toolInstance)
		{
			// The tool instance bytes are copied into natively allocated memory; the length is
			// passed on as a byte, so only the low eight bits of a longer array's length reach the
			// native layer.
			byte* ptr = (byte*)NativeModule.Allocate((uint)toolInstance.Length);
			int num = 0;
			if (0 < toolInstance.Length)
			{
				do
				{
					ptr[num] = toolInstance[num];
					num++;
				}
				while (num < toolInstance.Length);
			}
			// Twenty-four bytes are allocated for the native session object; the same size must be
			// passed to delete in the failure path and in ReleaseSession.
			Session* ptr2 = (Session*)NativeModule.@new(24u);
			bool flag = false;
			try
			{
				if (ptr2 != null)
				{
					Session* ptr3 = NativeModule.ConstructSession(ptr2, seed, majorVersion, minorVersion, patchVersion, bugFixVersion, ptr, (byte)toolInstance.Length);
					flag = true;
					_session = ptr3;
				}
				else
				{
					_session = null;
					flag = true;
				}
			}
			finally
			{
				// Only reached with flag unset when ConstructSession throws, so the raw allocation
				// is freed without running destruction.
				if (!flag)
				{
					NativeModule.delete(ptr2, 24u);
				}
			}
		}
		/// <summary>
		/// The four key words that answer the device's seed, one per handshake step.
		/// </summary>
		public unsafe uint[] GetSessionKey()
		{
			uint[] key = new uint[4];
			fixed (uint* ptr = key)
			{
				NativeModule.GetSessionKey(_session, ptr, (uint)key.Length);
			}
			return key;
		}
		private unsafe void ReleaseSession()
		{
			Session* session = _session;
			if (session != null)
			{
				NativeModule.DestroySession(session);
				NativeModule.delete(session, 24u);
			}
			// Clearing the pointer makes a second release or Dispose call a no-op.
			_session = null;
		}

		protected unsafe virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Native memory is freed only on explicit disposal; with no finalizer, a session that
			// is never disposed is not released here.
			if (!disposing)
			{
				return;
			}
			ReleaseSession();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
