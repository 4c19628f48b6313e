// Hidden strings and call forms of this part: no text is kept here; each string key gives a neutral placeholder.
using System.Collections.Generic;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;

namespace FeatureFactories
{
    /// <summary>Hidden strings of the program: each key gives its number as text.</summary>
    internal static class ResourceLookup
    {
        internal static class StringTable
        {
        public static string GetString(int key) => key.ToString();
        }
    }

    /// <summary>Start-up hook that goes with the hidden strings; nothing to set up here.</summary>
    internal static class RuntimeBootstrap
    {
        internal static class Bootstrapper
        {
        public static void Initialize() { }
        }
    }
}

namespace CCU1Services.Services.Item.DTSF
{
    /// <summary>Names of the two EVCC ID fields: the feature finds them by their translation ids.</summary>
    internal static class ItemResources
    {
        public const string OEM_Short_Identifier_Name = "TXT_TT_PartNumber";
        public const string VIN_Name = "TXT_MCMMCMVersion";
    }
}

/// <summary>The shorter read, write and log forms this part calls.</summary>
internal static class CCU1CallForms
{
    public static IParameter Read(this IDataService dataService, string id) => dataService.Read(id, ReadWriteFlags.None);

    public static List<string> Write(this IDataService dataService, Dictionary<string, object> values) => dataService.Write(values, ReadWriteFlags.None);

    public static void WriteLine(this MsgLogger logger, string className, string methodName, string arguments = null, ReturnValue returnValue = null)
        => logger.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, arguments ?? "", className, methodName, null, returnValue), LogLevel.Trace);
}
