// Hidden-string accessors of this part (see BUILD.md "Hidden strings"): each returns a neutral
// placeholder made from its key, the key's number as text; nothing is decoded.
internal static class StringResources
{
    internal static string GetString(int key) => key.ToString();
}

namespace TLdSULBflgLbarABRa
{
    internal static class StringResources
    {
        internal static string A4aBAHggCe(int key) => key.ToString();
    }
}
