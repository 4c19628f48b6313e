// The program's hidden string and number tables are not decoded here: each value is a neutral placeholder made from its key.
internal static class StringTable
{
    internal static string GetString(int key) => key.ToString();
}

internal static class NumberTable
{
    internal static int GetInt32(int key) => key;

    internal static float GetSingle(int key) => key;
}
