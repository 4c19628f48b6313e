using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
namespace std
{
	[NativeCppClass]
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct exception_ptr
	{
		[SpecialName]
		public unsafe static void _Assign_from(exception_ptr* A_0, exception_ptr* A_1)
		{
			// Copy and destroy are routed to native helpers so the eight-byte native exception
			// pointer keeps its reference semantics.
			NativeModule.__ExceptionPtrCopy((void*)A_0, (void*)A_1);
		}

		[SpecialName]
		public unsafe static void _Destroy(exception_ptr* A_0)
		{
			NativeModule.__ExceptionPtrDestroy((void*)A_0);
		}
	}
}
