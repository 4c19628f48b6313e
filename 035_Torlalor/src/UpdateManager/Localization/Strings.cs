namespace Torlalor.UpdateManager.Localization
{
    /// <summary>
    /// Texts of the update manager's dialogs.
    /// </summary>
    public static class Strings
    {
        public static string UpdateManagerTitle => "Update Manager";
        public static string ProductIsRunningText => "{0} is running.";
        public static string ProductRunningText => "Close {0} to go on with the installation of its updates.";
        public static string Cancel => "Cancel";
        public static string AutomaticallyInstallUpdatesMessage => "{0} available updates for {1} can be downloaded and installed next time you close them.";
        public static string Minutes => " Minutes";
        public static string Hour => " Hour";
        public static string Hours => " Hours";
        public static string Day => " Day";
    }
}

namespace Torlalor.UpdateManager.UpdateProcess.Properties
{
    internal static class Resources
    {
        public static System.Drawing.Bitmap MsgInfoIcon => System.Drawing.SystemIcons.Information.ToBitmap();
    }
}
