namespace CoolantHeaterReset
{
    /// <summary>
    /// Texts of the heater reset screen: log tags, and the translation keys of its status lines.
    /// </summary>
    internal static class FeatureStrings
    {
        public const string _0_Entry = "Entry";
        public const string _0_Exit_1 = "Exit";
        public const string RESETTING_HEATER_MESSAGE = "RESETTING_HEATER_MESSAGE";
        public const string GALVEZA_RESET_TEST_PASSED = "GALVEZA_RESET_TEST_PASSED";
        public const string GALVEZA_RESET_TEST_FAILED = "GALVEZA_RESET_TEST_FAILED";
        public const string RESET_HEATER_ERROR_MESSAGE = "Exception caught while resetting the heater: {0}";
    }
}
