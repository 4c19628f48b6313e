using System;

namespace Torlalor.UpdateManager.Utilities
{
    public enum ProxyMode
    {
        NoProxy,
        WindowsSetting,
        Custom
    }

    /// <summary>
    /// A proxy server set by the user; the password is kept encrypted.
    /// </summary>
    [Serializable]
    public class ProxyInfo
    {
        public string Address { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// The proxy that downloads of this process go through.
    /// </summary>
    public static class CommunicationProvider
    {
        public static ProxyInfo Proxy { get; set; } = new ProxyInfo();

        public static ProxyMode ProxyMode { get; set; } = ProxyMode.WindowsSetting;
    }
}
