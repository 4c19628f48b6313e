// Hidden-string accessor of this part (its strings are not in the sources): returns a neutral placeholder made from the key, no decoding.
namespace PelbeNor
{
    internal static class Resources
    {
        internal static class Lookup
        {
            internal static string jaF3pdf1Vb(int key) => key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
