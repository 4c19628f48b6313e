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
}
