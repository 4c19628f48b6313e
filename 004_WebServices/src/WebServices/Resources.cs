namespace WebServices
{
    internal static class Resources
    {
        /// <summary>
        /// Accessor of the program's hidden strings: the strings are not here, so each key gives
        /// a neutral placeholder, its number as text.
        /// </summary>
        internal static class StringTable
        {
            internal static string H9agSgf5tv(int key)
            {
                return key.ToString();
            }
        }
    }
}
