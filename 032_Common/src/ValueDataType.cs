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
        Multiplex, Collection,
        GROUP, LIST, PHYSICAL_LIST, BIT, UINT, DTC_STRING, DTC_ID, UTC, FLOAT64, FLOAT32, CHAR,
        DTRaw, ARRAYOFCOMPOSITES,
        CHAR_ARRAY, ASCII, Time, Clob, Short, SI_Double, SI_Float, SI_Integer, SAE_ENCODED_VALUE, VALUE_CONTAINER, ENUM_ARRAY, FloatArray, UInt32Array,
        // TELMERIO parameter and routine argument types.
        ARRAY_INT8, ARRAY_INT32, BITMASK, BUFFER, CODED, MultiValue, SynthesisArray, VARIANT_COLL, VT_NULLABLE_INT_ARRAY, VT_NULLABLE_UINT_ARRAY,
        NaturalNumber, NON_NEGATIVE_INTEGER, POSITIVE_INTEGER,

        // Other names the parts use for the values above.
        // The work-order template transfer's name for an enumeration (compared by its key, as templates hold it).
        ST_Enum = ENUMERATION,
        Undefined = UNKNOWN, String = STRING, Double = DOUBLE, FLOAT = SINGLE, Float = SINGLE,
        Int16 = INT16, Int32 = INT32, Int64 = INT64, SByte = INT8,
        Byte = BYTE, UInt8 = UINT8, UInt16 = UINT16, UInt32 = UINT32, UInt64 = UINT64,
        Array = ARRAY, Structure = STRUCTURE, ENUM = ENUMERATION, Enum = ENUMERATION, Enumeration = ENUMERATION, enumeration = ENUMERATION,
        ByteArray = BYTEARRAY, BYTE_ARRAY = BYTEARRAY, BYTE_FIELD = BYTEFIELD, Bool = BOOLEAN, Boolean = BOOLEAN,
        INT = Int, LONG = Long, ULONG = ULong, Float64 = FLOAT64, Float32 = FLOAT32, Char = CHAR, TYPE_STRING = STRING, DATA_TYPE_INT = INT32, TEXT = STRING,
        SignedInteger = SIGNED, StringType = STRING,
        SINT8 = INT8, SINT16 = INT16, SINT32 = INT32, SINT64 = INT64, REAL = DOUBLE, Unknown = UNKNOWN, Complex = STRUCTURE, UBYTE_ARRAY = BYTEARRAY,
        Group = GROUP, Int8 = INT8, bit = BIT, DECIMAL = DOUBLE, INTEGER = INT32, ENUMERATION_TYPE = ENUMERATION
    }
}
