using System;
using System.IO;

namespace Torlalor.UpdateManager
{
    /// <summary>
    /// Names, paths and arguments that the update service, its clients and the update model share.
    /// </summary>
    public static class UpdateManagerConstants
    {
        private static readonly string CommonData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

        public static readonly string ServiceName = "UpdateManager";
        public static readonly string ServiceLoggerFileName = "UpdateService";
        public static readonly string ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string SettingsFolder = Path.Combine(CommonData, "Torlalor", "Settings", "UpdateManager") + Path.DirectorySeparatorChar;
        public static readonly string LogFolder = Path.Combine(SettingsFolder, "Logs");
        public static readonly string DownloadDirectory = Path.Combine(SettingsFolder, "Downloads");
        public static readonly string FIRSTFolder = Path.Combine(SettingsFolder, "FIRST");
        public static readonly string HmiCheckCustomFiledAppendPath = "/Torlalor/UpdateManager/HmiCheckCustomFiled.txt";
        public static readonly string UpdateAppBaseAppendPath = "/Torlalor/UpdateManager/";
        public static readonly string SpecialFilePath = "Torlalor/UpdateManager/Prerequisites.dll";
        public static readonly string AllDependenciesDLL = "AllDependencies.dll";
        public static readonly string BootStrapperDLL = "BootStrapper.dll";
        public static readonly string System_Memory_DLL = "System.Memory.dll";
        public static readonly string UpdateManagerFileName = "UpdateManager.exe";
        public static readonly string PushAppFilename = "UpdateManagerPush.exe";
        public static readonly string ExeExtension = ".exe";
        public static readonly string UpdateModelDatFilename = "UpdateModel.dat";
        public static readonly string Update_Manager_SupportFile = "UpdateManager-support.xml";
        public static readonly string UnderstandFileLocationNode = "fileLocation";
        public static readonly string UpdateServerUNCPath = @"\\";
        public static readonly string UM_SELF_UPDATE_flag = "UM_SELF_UPDATE.flag";
        public static readonly string AppFilesZip = "APPFILES";
        public static readonly string SuperUserVersionRegex = @"\d+(\.\d+)+";
        public static readonly string XceedZipLicenseKey = nameof(XceedZipLicenseKey);
        public static readonly string INSITE_RulesFileGenericName = "FIRSTRules";
        public static readonly string INSITE_RulesFile_9 = "FIRSTRules9";
        public static readonly string INSITE_ChineseRulesFileGenericName = "INSITE_ChineseRules";
        public static readonly string INSITE_ChineseRulesFile_1 = "INSITE_ChineseRules_1";

        public static readonly string UpdateToAllVersions = "-";
        public static readonly string PackageVersionAll = "x";
        public static readonly string PackageVersionMin = "0";
        public static readonly string PackageVersionMax = "65535";
        public static readonly string ApplicationWillCloseAfter = "30";
        public static readonly TimeSpan UndefinedPushFrequency = TimeSpan.Zero;

        public static readonly string SilentCheckArguments = "/silent";
        public static readonly string CheckNowPrevious = "/checknowprevious";
        public static readonly string SelfUpdateSuccess = "/selfupdatesuccess";
        public static readonly string SelfUpdateFailure = "/selfupdatefailure";
        public static readonly string PushAppArguments = "/push";

        public static readonly string ApplicationRestarterThreadName = "Update Service Restarter";
        public static readonly string UpdateManagerMutexString = "TorlalorUpdateManagerCheck";
        public static readonly string PushMutexName = "TorlalorUpdateManagerPush";

        public static readonly string RemotingSecureChannelHostName = "UpdateServiceChannel";
        public static readonly string RemotingSecureChannelPortStr = "TorlalorUpdateService";
        public static readonly string RemotingClientSecureChannelHostName = "UpdateClientChannel";
        public static readonly string RemotingClientSecureChannelPortStr = "TorlalorUpdateClient";
        public static readonly string PushUIAppRemotingSecureChannelHostName = "PushAppChannel";
        public static readonly string PushUIAppRemotingSecureChannelPortStr = "TorlalorPushApp";
        public static readonly string PushUIClientRemotingSecureChannelHostName = "PushClientChannel";
        public static readonly string PushUIClientRemotingSecureChannelPortStr = "TorlalorPushClient";
        public static readonly string RemotingInstallerObjectName = "UpdateInstaller";
        public static readonly string RemotingSchedulerObjectName = "UpdateScheduler";
        public static readonly string RemotingUpdateApplicationObjectName = "UpdateApplication";
        public static readonly string RemotingPushUIObjectName = "PushUI";
        public static readonly string RemotingSyncObjectName = "UpdateSync";
    }
}
