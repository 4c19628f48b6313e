// Stand-in for the program's hidden-string accessors, which are not here: each returns a neutral placeholder made from its key (j5wkyNJoEQPLa8Rspw and EncryptedStrings come from MetadataServices).
internal static class StringTable
{
    internal static string Get(uint key) => key.ToString();
}

internal static class GQDo1JHu0SZaSVZYoH
{
    internal static class y9QxMPcmpsyFBxX5WF
    {
        internal static void Onc3DyKzmFIIv() { }
    }
}
