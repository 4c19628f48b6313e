// Stand-in for the program's hidden start-up hook, which is not here: it does nothing.
internal static class GQDo1JHu0SZaSVZYoH
{
    internal static class y9QxMPcmpsyFBxX5WF
    {
        internal static void hCF4ZAVzIPRci() { }
    }
}
