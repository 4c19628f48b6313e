namespace Common
{
    /// <summary>
    /// UNKNOWN is zero. The other ordinals follow the declaration order, so members should only be
    /// appended.
    /// </summary>
    public enum ValueDataType
    {
        UNKNOWN,

        STRING,

        DOUBLE,

        SINGLE,

        INT16,

        INT32,

        INT64,

        INT8,

        UINT8,

        UINT16,

        UINT32,

        UINT64,

        ARRAY,

        STRUCTURE,

        ENUMERATION,

        BLOCK,

        BYTEARRAY,

        BYTEFIELD,

        BOOLEAN,

        // Kinds the parts name that none of the above stands for; they follow on in order.
        SIGNED, UNSIGNED, ENUMERATED, MATH_ALIAS, DISCRETE, RATIONAL, MAPPED, ID_REFERENCE,
        BYTE, Int, Long, LongInverted, LongInverted2, LongIntel, LongMotorola,
        ULong, ULongInverted, ULongInverted2, ULongIntel, ULongMotorola,

        // Other names the parts use for the values above.
        Undefined = UNKNOWN, String = STRING, Double = DOUBLE, FLOAT = SINGLE, Float = SINGLE,
        Int16 = INT16, Int32 = INT32, Int64 = INT64, SByte = INT8,
        Byte = BYTE, UInt8 = UINT8, UInt16 = UINT16, UInt32 = UINT32, UInt64 = UINT64,
        Array = ARRAY, Structure = STRUCTURE, ENUM = ENUMERATION, Enum = ENUMERATION, Enumeration = ENUMERATION,
        ByteArray = BYTEARRAY, BYTE_ARRAY = BYTEARRAY, BYTE_FIELD = BYTEFIELD, Bool = BOOLEAN, Boolean = BOOLEAN
    }
}
