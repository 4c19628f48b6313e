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
        JP
    }
}
