/*
 * Converts between scalar values or strings and raw bytes: ToByteArray goes by the runtime type,
 * ToValue by a ValueDataType. Numbers go through BitConverter and so use the host's byte order.
 * Strings use UTF-8 with no length prefix or terminator.
 */
using System;
using System.Text;
using Common;

namespace CommServices.Helper
{
    public static class DataFormatHelper
    {
        private static readonly Encoding _encoder = Encoding.UTF8;

        /// <summary>
        /// Null and any unlisted type, such as decimal or char, fall through every pattern and
        /// throw ArgumentException; bool gives one byte.
        /// </summary>
        public static byte[] ToByteArray(object value)
        {
            if (value is bool valBool)
                return BitConverter.GetBytes(valBool);

            if (value is byte valueByte)
                return new byte[] { valueByte };

            // An sbyte is widened to short, so it yields two sign-extended bytes rather than one,
            // e.g. -1 → FF FF.
            if (value is sbyte valueSByte)
                return BitConverter.GetBytes((short)valueSByte);

            if (value is short valueShort)
                return BitConverter.GetBytes(valueShort);

            if (value is ushort valueUShort)
                return BitConverter.GetBytes(valueUShort);

            if (value is int valueInt)
                return BitConverter.GetBytes(valueInt);

            if (value is uint valueUInt)
                return BitConverter.GetBytes(valueUInt);

            if (value is long valueLong)
                return BitConverter.GetBytes(valueLong);

            if (value is ulong valueULong)
                return BitConverter.GetBytes(valueULong);

            if (value is float valueFloat)
                return BitConverter.GetBytes(valueFloat);

            if (value is double valueDouble)
                return BitConverter.GetBytes(valueDouble);

            if (value is string valueString)
                return _encoder.GetBytes(valueString);

            throw new ArgumentException("Not recognized value type", "value");
        }

        /// <summary>
        /// Reads from index 0 and ignores any bytes past the type's size. A too-short array makes
        /// BitConverter throw, and an empty one makes the SByte and Byte cases throw
        /// IndexOutOfRangeException. String decodes the whole array.
        /// </summary>
        public static object ToValue(byte[] value, ValueDataType dataType)
        {
            switch (dataType)
            {
                case ValueDataType.String:
                    return _encoder.GetString(value);
                case ValueDataType.Double:
                    return BitConverter.ToDouble(value, 0);
                case ValueDataType.Int16:
                    return BitConverter.ToInt16(value, 0);
                case ValueDataType.Int32:
                    return BitConverter.ToInt32(value, 0);
                case ValueDataType.Int64:
                    return BitConverter.ToInt64(value, 0);
                case ValueDataType.SByte:
                    // Reads one byte. On a little-endian host this is the low byte of the two that
                    // ToByteArray writes for an sbyte, so the value round-trips.
                    return (sbyte)value[0];
                case ValueDataType.Byte:
                    return value[0];
                case ValueDataType.UInt16:
                    return BitConverter.ToUInt16(value, 0);
                case ValueDataType.UInt32:
                    return BitConverter.ToUInt32(value, 0);
                case ValueDataType.UInt64:
                    return BitConverter.ToUInt64(value, 0);
                case ValueDataType.Float:
                    return BitConverter.ToSingle(value, 0);
                default:
                    throw new ArgumentException("Not recognized value type", "dataType");
            }
        }
    }
}
