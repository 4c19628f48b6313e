namespace MetadataServices.Models
{
    /// <summary>
    /// Indicates how to interpret the value in the "value" attribute.
    /// </summary>
    public enum RoutineArgType
    {
        /// <summary>
        /// The value is an identifier that the program maps to a meaning, not a literal.
        /// </summary>
        CodedConstant, // An identifier by which a program can assign a meaning to a value.
        Value, // An as-is value.
        // Further kinds that family services test for.
        Byte, BYTE_INPUT, CodedValue
    }
}
