using System.Net.Security;

namespace Torlalor.UpdateManager.Remoting
{
    public static class RemotingConstants
    {

        public static readonly string ServiceChannelName = UpdateManagerConstants.RemotingSecureChannelHostName;
        public static readonly string ServicePortName = UpdateManagerConstants.RemotingSecureChannelPortStr;

        public static readonly string ClientChannelName = UpdateManagerConstants.RemotingClientSecureChannelHostName;
        public static readonly string ClientPortName = UpdateManagerConstants.RemotingClientSecureChannelPortStr;


        public static readonly string PushUIAppChannelName = UpdateManagerConstants.PushUIAppRemotingSecureChannelHostName;
        public static readonly string PushUIClientChannelName = UpdateManagerConstants.PushUIClientRemotingSecureChannelHostName;

        public static readonly string PushUIAppPortName = UpdateManagerConstants.PushUIAppRemotingSecureChannelPortStr;
        public static readonly string PushUIClientPortName = UpdateManagerConstants.PushUIClientRemotingSecureChannelPortStr;

        public static readonly string UpdateInstallerName = UpdateManagerConstants.RemotingInstallerObjectName;
        public static readonly string UpdateSchedulerName = UpdateManagerConstants.RemotingSchedulerObjectName;
        public static readonly string UpdateAppName = UpdateManagerConstants.RemotingUpdateApplicationObjectName;

        public static readonly string PushUIName = UpdateManagerConstants.RemotingPushUIObjectName;
        public static readonly string UpdateSyncName = UpdateManagerConstants.RemotingSyncObjectName;

        /// <summary>
        /// These initializers depend on static fields running in text order. ServicePortName and
        /// the object names above must be declared before them; otherwise the concatenation would
        /// see null, which becomes empty text, and the URIs would lack their port and object parts.
        /// </summary>
        public static readonly string UpdateInstallerUri = "ipc://" + ServicePortName + "/" + UpdateInstallerName;
        public static readonly string UpdateAppUri = "ipc://" + ServicePortName + "/" + UpdateAppName;
        public static readonly string UpdateSchedulerUri = "ipc://" + ServicePortName + "/" + UpdateSchedulerName;
        public static readonly string PushUiUri = "ipc://" + PushUIAppPortName + "/" + PushUIName;
        public static readonly string UpdateSyncUri = "ipc://" + ServicePortName + "/" + UpdateSyncName;

        public static readonly bool UseSecureChannels = true;
        public static readonly ProtectionLevel ProtectionLevel = ProtectionLevel.EncryptAndSign;
    }
}
