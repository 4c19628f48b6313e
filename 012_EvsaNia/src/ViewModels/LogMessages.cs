namespace EvsaNia.ViewModels
{
    /// <summary>
    /// The log texts that the BP74E view models write on entering, leaving and failing a method.
    /// </summary>
    internal static class LogMessages
    {
        internal const string FUNCTION_ENTERED = "Entered ";
        internal const string FUNCTION_EXITED = "Exiting ";
        internal const string FUNCTION_EXCEPTION = "Exception occurred ";
    }
}
