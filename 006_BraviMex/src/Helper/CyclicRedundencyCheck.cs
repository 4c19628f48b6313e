using BraviMex.Models;
using System;

namespace BraviMex.Helper
{
	/// <summary>
	/// Selects the checksum routine by method. Any other method returns 0.
	/// </summary>
	static class CyclicRedundencyCheck
	{
		public static uint Calculate(byte[] data, CRCMethod method)
		{
			// Create a container for the return variable
			uint result = 0;

			// Decide which method we need
			switch(method)
			{
				case CRCMethod.CRC16:
					// Seeded with 0 over the whole array, so an empty array gives 0.
					result = CalculateCRC16(0, data, data.Length);
				break;

				case CRCMethod.CRC32:
					result = CRC32.Compute(data);
				break;

			}

			// Return the CRC value
			return result;

		}// Calculate


		/// <summary>
		/// Performs CRC calculation on a byte array
		/// </summary>
		static UInt16 CalculateCRC16(UInt16 crcvalue, byte[] data, int dataLength)
		{
			// Create a for loop to loop through the byte array
			for (int counter = 0; counter < dataLength; counter++)
			{
				// Table-free byte-wise form of CRC-16 with polynomial 0x1021. The steps below must
				// stay in this order.
				crcvalue = (UInt16)((crcvalue >> 8) | (crcvalue << 8));
				crcvalue ^= data[counter];

				crcvalue ^= (UInt16)((crcvalue & 0xff) >> 4);
				crcvalue ^= (UInt16)((UInt16)(crcvalue << 8) << 4);
				crcvalue ^= (UInt16)((byte)((crcvalue & 0xFF) << 5) | (((crcvalue & 0xff) >> 3) << 8));
			}

			// Return
			return crcvalue;
		}// CalculateCRC16

	}
}
