// Log texts, names and formats used by the connection and model classes of this part.
namespace BaseServices.Models
{
    internal static class Constants
    {
        /// <summary>Raw value of an ECM time that has not been read.</summary>
        internal const string NotValidECMTimeValue = "";
    }
}

namespace BaseServices.Helpers
{
    internal static class Constants
    {
        internal const string BYTE_FORMAT = "X2";
        internal const string EX_PARAM = "parameterValue";
        internal const string EX_UNABLE_TO_PARSE_VALUE_DATA_TYPE = "Unable to parse the value for its data type";
        internal const string LOG_CAN_ID_OR_CONDITION_MISMATCH = "Can id or condition mismatch";
        internal const string LOG_CONTAINS_RESULT = "Contains result";
        internal const string LOG_ENDS_WITH_RESULT = "Ends with result";
        internal const string LOG_IDENTIFIER_COUNT_MISMATCH = "Identifier count mismatch";
        internal const string LOG_IDENTIFIER_MISMATCH = "Identifier mismatch";
        internal const string LOG_MATCHING_SYSTEM_FOUND = "Matching system found";
        internal const string LOG_MATCH_RESULT = "Match result";
        internal const string LOG_METHOD_ENTRY = "Method entry";
        internal const string LOG_METHOD_EXIT = "Method exit";
        internal const string LOG_NOT_EQUAL_RESULT = "Not equal result";
        internal const string LOG_NO_DETECTED_IDENTIFIERS = "No detected identifiers";
        internal const string LOG_NO_MATCHING_SYSTEM = "No matching system";
        internal const string LOG_NUMERIC_COMPARISON_RESULT = "Numeric comparison result";
        internal const string LOG_PARSED_NUMERIC_VALUE = "Parsed numeric value";
        internal const string LOG_PARSED_STRING_VALUE = "Parsed string value";
        internal const string LOG_STARTS_WITH_RESULT = "Starts with result";
        internal const string LOG_STRING_COMPARISON_RESULT = "String comparison result";
        internal const string LOG_SYSTEM_IS_NULL = "System is null";
        internal const string LOG_SYSTEM_MATCHED = "System matched";
        internal const string LOG_UNKNOWN_IDENTIFICATION_CONDITION = "Unknown identification condition";
        internal const string LOG_UNSUPPORTED_TYPE = "Unsupported type";
        internal const string MI_AreEqual = "AreEqual";
        internal const string MI_CompareIdentifier = "CompareIdentifier";
        internal const string MI_GetMatchingSystem = "GetMatchingSystem";
        internal const string MI_GetMatchingSystemForTheIdentifier = "GetMatchingSystemForTheIdentifier";
        internal const string MI_GroupSystemsByIdentifiers = "GroupSystemsByIdentifiers";
        internal const string MI_IdentifySystem = "IdentifySystem";
        internal const string MI_IsSameIdentifier = "IsSameIdentifier";
        internal const string MI_MatchesIdentifier = "MatchesIdentifier";
        internal const string SYSTEM_IDENTIFIER_OVERRIDEABLE = "true";
        internal const string TS_ClassName_VehicleSystemIdentifierValidator = nameof(BaseServices.Services.Connection.VehicleSystemIdentifierValidator);
    }
}
