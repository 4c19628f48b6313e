namespace BaseServices.Services.Connection
{
    /// <summary>
    /// Log texts that the pieces of ConnectionService read under their own names.
    /// </summary>
    public partial class ConnectionService
    {
        private const string LOG_SOURCE = "ConnectionService";

        private static class Resources
        {
            internal const string MethodsInput = "Method input";
            internal const string MethodsOutput = "Method output";
            internal const string MethodsException = "Method exception";
        }
    }
}
