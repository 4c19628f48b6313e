// Stand-in for the hidden strings of the system service: each returns a neutral placeholder made from its key.
namespace BaseServices.Utils
{
    internal static class Constants
    {
        internal static class strings
        {
            internal static string _7UzE => nameof(_7UzE);
            internal static string _7aze => nameof(_7aze);
            internal static string _7cxE => nameof(_7cxE);
            internal static string _Dt => nameof(_Dt);
            internal static string _Oszk => nameof(_Oszk);
            internal static string _Pc => nameof(_Pc);
            internal static string _T => nameof(_T);
            internal static string _c => nameof(_c);
            internal static string _mN0n => nameof(_mN0n);
            internal static string _mN3J => nameof(_mN3J);
            internal static string _mN4H => nameof(_mN4H);
            internal static string _mNMP => nameof(_mNMP);
            internal static string _meT => nameof(_meT);
            internal static string _met => nameof(_met);
            internal static string _oN => nameof(_oN);
        }
    }
}
