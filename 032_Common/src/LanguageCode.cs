namespace Common
{
    /// <summary>
    /// Represents possible language codes
    /// </summary>
    public enum LanguageCode
    {
        /// <summary>
        /// English 
        /// </summary>
        EN = 0,

        /// <summary>
        /// French
        /// </summary>
        FR,

        /// <summary>
        /// Spanish
        /// </summary>
        ES,

        /// <summary>
        /// Japanese
        /// </summary>
        JP,

        // Other names the parts use for these values.
        US_English = EN, English = EN, en = EN, FrFR = FR, EsES = ES, JaJP = JP
    }

    public static class LanguageCodeNames
    {
        private static readonly string[] Names = { nameof(LanguageCode.EN), nameof(LanguageCode.FR), nameof(LanguageCode.ES), nameof(LanguageCode.JP) };

        /// <summary>
        /// The code's own name (EN, FR, ES, JP), as the language's files are named; the enum's other
        /// names share these values, so its own ToString may give any of them (US_English, EsES).
        /// </summary>
        public static string Name(this LanguageCode code)
        {
            int index = (int)code;
            return index >= 0 && index < Names.Length ? Names[index] : code.ToString();
        }
    }
}
