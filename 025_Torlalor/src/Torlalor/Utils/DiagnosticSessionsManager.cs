namespace Torlalor.Utils
{
	public class DiagnosticSessionsManager
	{
		public DiagnosticSessionsManager()
		{
		}

		public unsafe static void Init(uint[] key)
		{
			uint num = (uint)key.Length;
			uint num2;
			// Lengths above 1073741823 would overflow the byte count when multiplied by four, so
			// the size saturates at uint.MaxValue instead. For example, 3 keys request 12 bytes.
			if (num > 1073741823)
			{
				num2 = uint.MaxValue;
			}
			else
			{
				num2 = num * 4;
			}
			uint* ptr = (uint*)NativeModule.Allocate(num2);
			int num3 = 0;
			if (0 < key.Length)
			{
				do
				{
					((int*)ptr)[num3] = (int)key[num3];
					num3++;
				}
				while (num3 < key.Length);
			}
			NativeModule.AddDiagnosticSession(ptr, (uint)key.Length);
		}
	}
}
