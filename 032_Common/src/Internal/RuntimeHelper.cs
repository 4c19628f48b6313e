/*
 * All three members (static Initialize, the constructor and the static constructor) have empty
 * bodies and are marked NoInlining, so the runtime keeps each one as a real call.
 */
using Applications.Core;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace Common.Internal
{
	internal class RuntimeHelper
	{
		private static bool initialized;

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Initialize()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RuntimeHelper()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static RuntimeHelper()
		{
		}
	}
}
