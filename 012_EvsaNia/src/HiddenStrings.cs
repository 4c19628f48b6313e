// Stand-in for the program's hidden-string accessor: it returns a neutral placeholder made from its key, with no decoding.
namespace Strings
{
    internal static class StringLookup
    {
        internal static string wrLcWyFrxt(int key) => key.ToString();
    }
}
