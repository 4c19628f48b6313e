// Stand-in for the program's sign-in session, which is not here: no user ever signs in, so there is no bearer token to give.
namespace CalibrationHistory
{
    internal static class CurrentSession
    {
        internal static BearerTokenInfo GetLoggedInUserBearerTokenInfo() => throw new System.InvalidOperationException("No user is signed in.");

        internal sealed class BearerTokenInfo { internal SecurityServices.AuthToken Token { get; set; } }
    }
}
