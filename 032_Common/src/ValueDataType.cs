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

        BOOLEAN
    }
}
