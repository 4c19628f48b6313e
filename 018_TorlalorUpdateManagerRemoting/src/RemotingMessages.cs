namespace Torlalor.UpdateManager.Remoting
{
    internal static class RemotingMessages
    {
        public const string Invalid_GetObject = "No remoting provider exists for the requested type.";
        public const string Log_Service_Not_Running_GetObject = "The update service is not running; no proxy is handed out.";
        public const string Log_Push_Not_Running_GetObject = "The push application is not running; no proxy is handed out.";
        public const string IsPushAppRunningErrorEntry = "Checking whether the push application runs failed.";
    }

    internal static class InstallerMessages
    {
        public const string Log_ObjectRemoveFromObjectCollectionFailure = "The proxy could not be tracked in the proxy collection.";
    }

    internal static class Resources
    {
        public const string UPDIpcChannelOpening = "Opening the IPC client channel.";
        public const string UPDIpcChannelClosing = "Closing the IPC client channel.";
        public const string UPDRemotingClientAddCollectionFailed = "The remoting client could not be added to the collection.";
    }
}

namespace Native.Security
{
    /// <summary>
    /// Hidden strings of the product: a neutral placeholder made from the key, nothing decoded.
    /// </summary>
    internal static class NativeCryptoHelper
    {
        public static string DecryptString(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
