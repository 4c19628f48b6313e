namespace Torlalor.UpdateManager.UpdateService
{
    /// <summary>
    /// Codes that head the update service's log entries.
    /// </summary>
    internal static class UpdateManagerMessageCodes
    {
        public const string APPLICATION_75 = "APPLICATION_75 ";
        public const string REMOTING_098 = "REMOTING_098 ";
        public const string UTILITIES_10 = "UTILITIES_10 ";
        public const string UTILITIES_108 = "UTILITIES_108 ";
        public const string UTILITIES_109 = "UTILITIES_109 ";
        public const string UTILITIES_11 = "UTILITIES_11 ";
        public const string UTILITIES_12 = "UTILITIES_12 ";
        public const string UTILITIES_127 = "UTILITIES_127 ";
        public const string UTILITIES_128 = "UTILITIES_128 ";
        public const string UTILITIES_31 = "UTILITIES_31 ";
        public const string UTILITIES_32 = "UTILITIES_32 ";
        public const string UTILITIES_33 = "UTILITIES_33 ";
        public const string UTILITIES_35 = "UTILITIES_35 ";
        public const string UTILITIES_37 = "UTILITIES_37 ";
        public const string UTILITIES_40 = "UTILITIES_40 ";
        public const string UTILITIES_41 = "UTILITIES_41 ";
        public const string UTILITIES_43 = "UTILITIES_43 ";
        public const string UTILITIES_44 = "UTILITIES_44 ";
        public const string UTILITIES_45 = "UTILITIES_45 ";
        public const string UTILITIES_46 = "UTILITIES_46 ";
        public const string UTILITIES_47 = "UTILITIES_47 ";
        public const string UTILITIES_48 = "UTILITIES_48 ";
        public const string UTILITIES_49 = "UTILITIES_49 ";
        public const string UTILITIES_50 = "UTILITIES_50 ";
        public const string UTILITIES_51 = "UTILITIES_51 ";
        public const string UTILITIES_52 = "UTILITIES_52 ";
        public const string UTILITIES_53 = "UTILITIES_53 ";
        public const string UTILITIES_54 = "UTILITIES_54 ";
        public const string UTILITIES_55 = "UTILITIES_55 ";
        public const string UTILITIES_56 = "UTILITIES_56 ";
        public const string UTILITIES_57 = "UTILITIES_57 ";
        public const string UTILITIES_74 = "UTILITIES_74 ";
        public const string UTILITIES_75 = "UTILITIES_75 ";
        public const string UTILITIES_79 = "UTILITIES_79 ";
        public const string UTILITIES_8 = "UTILITIES_8 ";
        public const string UTILITIES_80 = "UTILITIES_80 ";
        public const string UTILITIES_83 = "UTILITIES_83 ";
        public const string UTILITIES_89 = "UTILITIES_89 ";
        public const string UTILITIES_9 = "UTILITIES_9 ";
        public const string UTILITIES_99 = "UTILITIES_99 ";
    }
}
