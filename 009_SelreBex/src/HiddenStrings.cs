// Hidden-string accessor of this part (its strings are not in the sources): returns a neutral placeholder made from the key, no decoding.
internal static class LocalizationHost
{
    internal static class StringTable
    {
        internal static string GetString(int key) => key.ToString(System.Globalization.CultureInfo.InvariantCulture);

        internal static string pQo4rcSIDK(int key) => key.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
