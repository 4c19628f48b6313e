namespace Torlalor.Utils
{
	public class DiagnosticSessionsManager
	{
		public DiagnosticSessionsManager()
		{
		}

		public unsafe static void Init(uint[] key)
		{
			uint keyCount = (uint)key.Length;
			uint byteCount;
			// Lengths above 1073741823 would overflow the byte count when multiplied by four, so
			// the size saturates at uint.MaxValue instead. For example, 3 keys request 12 bytes.
			if (keyCount > 1073741823)
			{
				byteCount = uint.MaxValue;
			}
			else
			{
				byteCount = keyCount * 4;
			}
			uint* ptr = (uint*)NativeModule.Allocate(byteCount);
			int index = 0;
			if (0 < key.Length)
			{
				do
				{
					((int*)ptr)[index] = (int)key[index];
					index++;
				}
				while (index < key.Length);
			}
			NativeModule.AddDiagnosticSession(ptr, (uint)key.Length);
		}
	}
}
