/*
 * Kinds of parameter value, with Unknown placed below zero.
 */
namespace Common
{
    public enum ParameterValueType
    {
        /// <summary>
        /// Because Unknown is -1, default(ParameterValueType) is Array, not Unknown.
        /// </summary>
        Unknown = -1,

        Array = 0,

        Block,

        Enumeration,

        Decimal,

        Integer,

        String,

        Structure,

        DateTime,

        Dynamic,

        Table,

        Contiguous_Structure,

        /// <summary>
        /// An explicit 11 is also the value that follows Contiguous_Structure (10), so no two kinds
        /// share a value.
        /// </summary>
        UnsignedInteger = 11
    }
}
