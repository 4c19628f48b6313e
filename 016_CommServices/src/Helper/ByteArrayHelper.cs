using System;

namespace CommServices.Helper
{
    /// <summary>
    /// Bit-level read and write over byte buffers. Bit positions count from the least significant
    /// bit of the buffer once it is in little-endian order.
    /// </summary>
    public static class ByteArrayHelper
    {
        /// <summary>
        /// Swaps the input into little-endian order if needed, takes bitLength bits starting at
        /// bitPosition, then swaps the result into resultByteOrder. On a little-endian host,
        /// BigEndian input is reversed first, so bit 0 is then the lowest bit of the last byte.
        /// </summary>
        public static byte[] ExtractBytes(byte[] value, int bitPosition, int bitLength, Common.ByteOrder sourceByteOrder, Common.ByteOrder resultByteOrder)
        {
            return ByteSwapIfNeeded(ExtractBits(ByteSwapIfNeeded(value, sourceByteOrder), bitPosition, bitLength), resultByteOrder);
        }

        /// <summary>
        /// Both buffers are brought into little-endian order before the write and the result is put
        /// back into destinationByteOrder. The returned array may be the caller's destination array
        /// itself, changed in place.
        /// </summary>
        /// <summary>Both buffers little-endian (the order ConvertParameterValueToBytes gives by default).</summary>
        public static byte[] WriteBytes(byte[] destination, int bitPosition, int bitLength, byte[] source) => WriteBytes(destination, bitPosition, bitLength, source, Common.ByteOrder.LittleEndian, Common.ByteOrder.LittleEndian);

        public static byte[] WriteBytes(byte[] destination, int bitPosition, int bitLength, byte[] source, Common.ByteOrder sourceByteOrder, Common.ByteOrder destinationByteOrder)
        {
            byte[] calculateSrc = ByteSwapIfNeeded(source, sourceByteOrder);
            byte[] calculateDst = ByteSwapIfNeeded(destination, destinationByteOrder);
            byte[] result = WriteBits(calculateDst, bitPosition, bitLength, calculateSrc);

            return ByteSwapIfNeeded(result, destinationByteOrder);
        }

        /// <summary>
        /// The array is reversed only when the wanted order differs from the host order. Otherwise
        /// the same instance is returned, so callers that then write into it change the caller's
        /// buffer.
        /// </summary>
        private static byte[] ByteSwapIfNeeded(byte[] value, Common.ByteOrder byteOrder)
        {
            bool hostIsLittleEndian = BitConverter.IsLittleEndian;
            bool isSourceLittleEndian = byteOrder == Common.ByteOrder.LittleEndian;

            if (hostIsLittleEndian != isSourceLittleEndian)
            {
                // The clone keeps the reversal from touching the caller's array.
                byte[] valueCopy = (byte[])value.Clone();
                Array.Reverse(valueCopy);
                return valueCopy;
            }

            return value;
        }

        /// <summary>
        /// Returns (bitLength + 7) / 8 bytes, aligned to bit 0. Source bytes past the end of value
        /// are skipped and stay zero, with no exception.
        /// </summary>
        private static byte[] ExtractBits(byte[] value, int bitPosition, int bitLength)
        {
            int startBit = bitPosition;

            int arrayPosition = startBit / 8; // Get proper index in the byte array

            // S = 2, B = 8
            //              index =     0           1
            //              bits  =1 2 3 4 5 6 7 8 9 10    11 12 13 14 15 16 17 18 19 20
            //                      B          B+3        B+7          B+9 
            //              pos        |----|            .
            //              .                    |------|
            //                                 <-------->

            //              index =     0           1
            //              bits  =1 2 3 4 5 6 7 8 9 10    11 12 13 14 15 16 17 18 19 20
            //                      B            S
            //              pos        |-----------------------|
            //              .        <------->
            //                       B - 1
            int bitShift = startBit % 8;

            // Rounds up, so 3 bits give 1 byte and 9 bits give 2 bytes.
            int arrayChunkLen = (bitLength + 7) / 8; // Byte-wise length

            byte[] result = new byte[arrayChunkLen];

            for (int i = 0; i < arrayChunkLen; i++)
            {
                // need to get array elements
                int sourceIndex = arrayPosition + i;
                int destinationIndex = i;
                // A short input gives zero-filled output rather than an error.
                if (sourceIndex >= value.Length)
                    break;

                // this element starts at the offset
                if (bitShift == 0)
                {
                    // this is the last array element                   
                    if (i == arrayChunkLen - 1)
                    {
                        // available bits in the element to keep
                        int availableBits = bitLength % 8;
                        // all bits are available, so copy as is
                        if (availableBits == 0)
                            result[destinationIndex] = value[sourceIndex];
                        else
                        {
                            // For example, 3 remaining bits give mask 0b00000111.
                            byte mask = (byte)((1 << availableBits) - 1);
                            byte val = (byte)(value[sourceIndex] & mask);
                            result[destinationIndex] = val;
                        }
                    }
                    // this is not last array element, so copy as is
                    else
                        result[destinationIndex] = value[sourceIndex];
                }
                // not from the start
                // bits moved from the left 1/2 to the right 1/2
                // e.g.
                // S = 31, L = 8:                   
                //              .    Byte N+2        Byte N+3
                //              .    1 1 1 1 1 1 1 1 1 1 0 0 0 0 0 0 0 0
                //              .                |-----------------------|
                //              .                    |---|  <--bitShift  
                //                                 Mask 00000111
                //              
                //              Byte N+3    Byte N+4
                //              0 0 0 0 0 0 0 0 1 1 1 1 1 1 1 1 1 1 B . .
                //              |---------------------------------|
                //              |---|  <--- 8 - bitShift         
                //              Mask 00011111 
                //              
                //              Byte N+4
                //              0 0 0 0 0 0 0 0 1 1 1 1 1 1 1 1 1 1
                //              |---------------------|
                // 
                //              00000111 | 11111000            
                //              
                else
                {
                    // S = 7, L = 8
                    // Bit                      1   2   3   4   5   6   7   8   9   10  11  12
                    //              Byte N  | 0 | 0 | 0 | 0 | 0 | 0 | 0 | 1 | 1 | 1 | 1 | 1 |
                    //              Byte N+1| 1 | 1 | 1 | 0 | 0 | 0 | 0 | 0 | - | - | - | - |
                    //                          |===============|
                    //              S=7, Bit=7, ArrayPosition = 0. _StartBit,stops at 8
                    // The high bits left in this source byte fill the low end of the result
                    // byte, and the low bits of the next source byte (when there is one) its high end.
                    int val = value[sourceIndex] >> bitShift;                           // get the value
                    if (sourceIndex + 1 < value.Length)
                        val |= value[sourceIndex + 1] << (8 - bitShift);

                    // last one, remove the bits past the field
                    if (i == arrayChunkLen - 1)
                    {
                        // bitLength holds the 1 to 8 bits still to copy here.
                        byte mask = (byte)((1 << bitLength) - 1);                       // mask for available bits
                        // Worked example: a single byte 0b11101010 with bitPosition 5 and length 3
                        // shifts right by 5 to 0b111.
                        result[destinationIndex] = (byte)(val & mask);                  // apply mask
                    }
                    else
                        result[destinationIndex] = (byte)val;

                    // update bit length; every result byte takes the same shift
                    bitLength -= 8;
                }
            }

            return result;
        }

        /// <summary>
        /// Changes destination in place. Only the bits covered by the field are meant to change,
        /// while bits outside it in partial bytes are kept through the masks.
        /// </summary>
        private static byte[] WriteBits(byte[] destination, int bitPosition, int bitLength, byte[] source)
        {
            int arrayPosition = bitPosition / 8; // Get proper index in the byte array
            int bitShift = bitPosition % 8;

            int arrayChunkLen = (bitLength + 7) / 8; // Byte-wise length

            for (int i = 0; i < arrayChunkLen; i++)
            {
                // need to get array elements
                int sourceIndex = arrayPosition + i;
                int destinationIndex = i;

                // Unlike ExtractBits, which stops silently, running past the end of the
                // destination throws.
                if (sourceIndex >= destination.Length)
                    throw new ArgumentException("Destination array is too short", "destination");

                // this element starts at the offset
                if (bitShift == 0)
                {
                    // this is the last array element                   
                    if (i == arrayChunkLen - 1)
                    {
                        // available bits in the element to keep
                        int availableBits = bitLength % 8;
                        // all bits are available, so copy as is
                        if (availableBits == 0)
                            destination[sourceIndex] = source[destinationIndex];
                        else
                        {
                            byte mask = (byte)((1 << availableBits) - 1);
                            byte val = (byte)(source[destinationIndex] & mask);

                            // Clears the field bits before OR-ing in the new value, so old bits
                            // cannot survive inside the field.
                            destination[sourceIndex] = (byte)(destination[sourceIndex] & ~mask);
                            destination[sourceIndex] |= val;
                        }
                    }
                    // this is not last array element, so copy as is
                    else
                        destination[sourceIndex] = source[destinationIndex];
                }
                else
                {
                    // The last source byte holds the 1 to 8 bits still to write, the others 8.
                    int mask = (1 << (i == arrayChunkLen - 1 ? bitLength : 8)) - 1;
                    // The mask and the value are moved to the field position: the low bits of the
                    // source byte land above bitShift in this destination byte, its high bits at
                    // the bottom of the next one, and the bits outside the field are kept.
                    int val = (source[destinationIndex] & mask) << bitShift;
                    mask <<= bitShift;

                    destination[sourceIndex] = (byte)(destination[sourceIndex] & ~mask);
                    destination[sourceIndex] |= (byte)val;
                    if ((mask >> 8) != 0)
                    {
                        destination[sourceIndex + 1] = (byte)(destination[sourceIndex + 1] & ~(mask >> 8));
                        destination[sourceIndex + 1] |= (byte)(val >> 8);
                    }

                    // update bit length; every source byte takes the same shift
                    bitLength -= 8;
                }
            }

            return destination;
        }
    }
}
