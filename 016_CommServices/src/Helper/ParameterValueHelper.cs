/*
 * Decodes a raw payload into ParameterValue objects as the ParameterProperties describe.
 * BuildParameterValue switches on DataType, and arrays and structures call back into it for their
 * elements. Every call shares one bit cursor passed by ref, so each field starts where the one
 * before it ended. Bool and numeric fields are cut out as a bit range and packed back into bytes.
 * Bool bytes become printable text; numeric bytes become an unsigned value that is masked, scaled
 * and offset. String returns the whole payload and leaves the cursor where it is.
 */
using Common;
using Common.Exceptions;
using Common.Models;
using CommServices.Models;
using MetadataServices.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace CommServices.Helper
{
    public class ParameterValueHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ParameterValue BuildParameterValue(byte[] payload, ParameterProperties properties, ref int bitIndex)
        {
            // Every type not named below takes the numeric path in the default branch. Only String
            // ignores bitIndex.
            switch (properties.DataType)
            {
                case ValueDataType.Undefined:
                    throw new DiagnosticException()
                    {
                        ErrorCode = ErrorCodeType.InvalidParameterId
                    };

                case ValueDataType.Bool:
                    return GetStringData(payload, properties, ref bitIndex);

                case ValueDataType.Array:
                    return GetArray(payload, properties, ref bitIndex);

                case ValueDataType.Structure:
                    return GetStructure(payload, properties, ref bitIndex);

                case ValueDataType.String:
                    return GetRawData(payload, properties);

                default:
                    DataConversionProperties dataConversionProperties = GetDataConversionProperties(properties);
                    byte[] parameterValueBytes = GetValueBytes(payload, dataConversionProperties, ref bitIndex);
                    return BuildCommonParameterValue(properties.Id, parameterValueBytes, dataConversionProperties);
            }
        }

        /// <summary>
        /// Copies the conversion settings out of the properties. Because it is virtual, a subclass
        /// can change how every Bool and numeric field is sliced and scaled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual DataConversionProperties GetDataConversionProperties(ParameterProperties properties)
        {
            return new DataConversionProperties()
            {
                StartBit = properties.StartBit,
                BitLength = properties.BitLength,
                DataType = properties.DataType,
                Scalar = properties.ScalarMultiplier,
                Offset = properties.Offset,
                Mask = properties.Mask,
                ByteOrder = properties.ByteOrder,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue BuildCommonParameterValue(string paramId, byte[] value, DataConversionProperties dataConversionProperties)
        {
            ParameterValue parameterValue = new ParameterValue(value)
            {
                Id = paramId,
                Type = dataConversionProperties.DataType,
            };

            // Big-endian bytes are reversed here, so ExtractValueByteArray gets them least significant first.
            if (dataConversionProperties.ByteOrder == ByteOrder.BigEndian)
            {
                // Array.Reverse works in place on the array that was just passed to the
                // ParameterValue constructor.
                Array.Reverse(value);
            }

            // Read the raw value from byte array
            ulong rawValue = ExtractValueByteArray<ulong>(value, 0, dataConversionProperties.ByteOrder == ByteOrder.BigEndian);

            // Apply mask
            if (dataConversionProperties.Mask != 0)
            {
                // A zero mask means no masking. For example, raw 0x1234 with mask 0xFF gives 0x34
                // (52), and a scalar of 2 with an offset of 5 then gives 109.
                rawValue &= (ulong)dataConversionProperties.Mask;
            }

            // Calculate physical value
            parameterValue.Value = rawValue * dataConversionProperties.Scalar + dataConversionProperties.Offset;

            return parameterValue;
        }

        /// <summary>
        /// Copies at most SizeOf&lt;T&gt; bytes (8 for ulong) into a zeroed buffer, so short input
        /// is zero-extended and long input keeps only its first 8 bytes. For example, {0x34,0x12}
        /// reads as 0x1234. On a big-endian host the buffer is reversed first, so BitConverter
        /// always sees the least significant byte first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private T ExtractValueByteArray<T>(byte[] val, int offset, bool isBigEndian) where T : struct
        {
            var size = System.Runtime.InteropServices.Marshal.SizeOf<T>();
            byte[] rv = new byte[size];

            Array.Copy(val, offset, rv, 0, Math.Min(val.Length - offset, size));

            if (!BitConverter.IsLittleEndian)
            {
                Array.Reverse(rv);
            }

            object result;
            if (typeof(T) == typeof(ulong))
            {
                result = BitConverter.ToUInt64(rv, 0);
            }
            else
            {
                result = BitConverter.ToInt64(rv, 0);
            }

            return (T)result;
        }

        /// <summary>
        /// An empty or null Elements list gives an array with no elements and leaves the cursor
        /// where it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue GetArray(byte[] payload, ParameterProperties properties, ref int bitIndex)
        {
            ParameterValue parameterValue = new ParameterValue(payload)
            {
                Id = properties.Id,
                Type = properties.DataType,
                Elements = new System.Collections.Generic.List<ParameterValue>(),
            };

            if (properties.Elements != null && properties.Elements.Count > 0)
            {
                // The element count is a 2-byte prefix taken in host byte order, at the byte the
                // bit cursor points to; the cursor then moves past its 16 bits.
                int elementCount = BitConverter.ToUInt16(payload.ToList().GetRange(bitIndex / 8, 2).ToArray(), 0);
                bitIndex += 16;
                // Every array element is decoded with this same first template, and the cursor
                // moves on after each one. GetRange throws if fewer than two bytes remain at the
                // cursor's byte, and bitIndex / 8 rounds a cursor in mid-byte down to that byte.
                ParameterProperties parameterProperties = properties.Elements[0];
                for (int i = 0; i < elementCount; i++)
                {
                    parameterValue.Elements.Add(BuildParameterValue(payload, parameterProperties, ref bitIndex));
                }
            }

            return parameterValue;
        }

        /// <summary>
        /// Fields are decoded in the order they are declared, so each field's start depends on the
        /// sizes of all the fields before it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue GetStructure(byte[] payload, ParameterProperties properties, ref int bitIndex)
        {
            ParameterValue parameterValue = new ParameterValue(payload)
            {
                Id = properties.Id,
                Type = properties.DataType,
                Elements = new System.Collections.Generic.List<ParameterValue>(),
            };

            if (properties.Elements != null && properties.Elements.Count > 0)
            {
                foreach (var item in properties.Elements)
                {
                    parameterValue.Elements.Add(BuildParameterValue(payload, item, ref bitIndex));
                }
            }
            return parameterValue;
        }

        /// <summary>
        /// After the bit slice, only bytes from 32 to 127 are kept, so control bytes and high bytes
        /// vanish from the text. For example, {0x41,0x00,0x42} gives "AB".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue GetStringData(byte[] payload, ParameterProperties properties, ref int bitIndex)
        {
            DataConversionProperties dataConversionProperties = GetDataConversionProperties(properties);
            byte[] parameterValueBytes = GetValueBytes(payload, dataConversionProperties, ref bitIndex);
            var value = System.Text.Encoding.UTF8.GetString(parameterValueBytes.Where(c => c >= 32 && c <= 127).ToArray());

            return new ParameterValue(parameterValueBytes)
            {
                Id = properties.Id,
                Type = properties.DataType,
                Value = value,
            };
        }

        /// <summary>
        /// Reads no bits, so the whole payload becomes both the raw bytes and the value, and a
        /// caller's cursor is not advanced.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ParameterValue GetRawData(byte[] payload, ParameterProperties properties)
        {
            return new ParameterValue(payload)
            {
                Id = properties.Id,
                Type = properties.DataType,
                Value = payload,
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] GetValueBytes(byte[] payload, DataConversionProperties dataConversionProperties, ref int bitIndex)
        {
            // StartBit counts from 1, and both 0 and 1 mean the first bit. For example, StartBit
            // 3, cursor 8 and BitLength 4 take bits 10 through 13.
            var startBit = dataConversionProperties.StartBit > 0 ? dataConversionProperties.StartBit - 1 : dataConversionProperties.StartBit;

            bool[] bits = GetBits(payload, BitConverter.IsLittleEndian);
            byte[] value;
            // If the range would run past the payload, the whole payload is packed instead of a
            // slice.
            if (dataConversionProperties.BitLength + startBit + bitIndex > bits.Length)
            {
                value = PackBits(bits, BitConverter.IsLittleEndian);
            }
            else
            {
                List<bool> lstBits = new List<bool>(bits);
                var arrayBits = lstBits.GetRange(startBit + bitIndex, dataConversionProperties.BitLength).ToArray();
                value = PackBits(arrayBits, BitConverter.IsLittleEndian);
            }

            // The cursor moves by BitLength in both branches, and StartBit is never added to it.
            bitIndex += dataConversionProperties.BitLength;
            return value;
        }

        /// <summary>
        /// On a little-endian host each byte is spread least significant bit first, so 0x01 becomes
        /// true followed by seven false values. On other hosts each byte is spread most significant
        /// bit first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool[] GetBits(byte[] bytes, bool isLittleEndian)
        {
            bool[] bits = new bool[bytes.Length * 8];
            if (isLittleEndian)
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte thisByte = bytes[i];
                    for (int j = 0; j < 8; j++)
                    {
                        bits[(i * 8) + j] = (thisByte & (1 << j)) != 0;
                    }
                }
            }
            else
            {
                for (int i = 0; i < bytes.Length; i++)
                {
                    byte thisByte = bytes[i];
                    for (int j = 7; j >= 0; j--)
                    {
                        bits[(i * 8) + (7 - j)] = (thisByte & (1 << j)) != 0;
                    }
                }
            }

            return bits;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private byte[] PackBits(bool[] val, bool isLittleEndian)
        {
            // The byte count rounds up, so 12 bits pack into 2 bytes.
            int packLength = 0;
            if (val.Length % 8 != 0)
            {
                packLength = (val.Length / 8) + 1;
            }
            else
            {
                packLength = val.Length / 8;
            }

            byte[] pData = new byte[packLength];
            // On the little-endian branch this undoes GetBits. Bit j of each group of eight
            // becomes bit j of the byte, and a short final group leaves its high bits zero.
            if (isLittleEndian)
            {
                for (int i = 0; i < val.Length; i += 8)
                {
                    byte bits = 0;
                    for (int j = 0; j < 8 && i + j < val.Length; j++)
                    {
                        if (val[i + j])
                        {
                            bits |= (byte)(1 << j);
                        }
                    }

                    pData[i / 8] = bits;
                }
            }
            else
            {
                for (int i = 0; i < val.Length; i += 8)
                {
                    byte bits = 0;
                    for (int j = 0; j < 8 && i + j < val.Length; j++)
                    {
                        if (val[i + (7 - j)])
                        {
                            bits |= (byte)(1 << j);
                        }
                    }

                    pData[i / 8] = bits;
                }
            }

            return pData;
        }
    }
}
