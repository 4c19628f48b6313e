using System.Diagnostics;
using System.Reflection;

namespace MetadataServices.Constants
{
    public static class Constants_Property
    {
        /// <summary>Resource name of the unit translations, shared by every product.</summary>
        public const string MetaVersion = "UNITS";
    }
}

namespace MetadataServices.Metadata
{
    public static class MetadataConstants
    {
        /// <summary>Ending of a system metadata database file: "&lt;system id or category&gt;_Metadata.db".</summary>
        public const string SystemMetaDataFile = "_Metadata.db";

        /// <summary>The parameter that holds the metadata version a BP74E node reports.</summary>
        public static class SidebandMetadataVersion { public const string Id = "SidebandMetadataVersion"; }
    }
}

namespace MetadataServices.Services
{
    internal static class Constants
    {
        public const string Memory = ":memory:";
        public const string SQLite_In_Memory_Warning = "In-memory database: the data does not outlive the connection";
        public const string DiagnosticsDataTable = "DiagnosticsData";
        public const string DiagnosticsDataTableRecordId = "ID";
        public const string DiagnosticsDataTableColumnClientId = "ClientID";
        public const string DiagnosticsDataTableColumnLastSyncFailureDetails = "LastSyncFailureDetails";
        public const string DiagnosticsDataTableColumnStorageType = "StorageType";
        public const string DiagnosticsDataTableColumnIsPushedToCloud = "IsPushedToCloud";
        public const string DiagnosticsDataTableColumnData = "Data";
    }

    public partial class AppSecurityMetadataService
    {
        private const string EnterTranseampId = "Enter", ReturnTranseampId = "Return";

        private static class ReturnType { public const string Bool = "bool"; }

        private static class ArgumentType { public const string String = "string"; }
    }
}

namespace MetadataServices.Models
{
    public static class SCConstants
    {
        /// <summary>System type name under which the templates of every system type are listed.</summary>
        public const string STNPRE = "STNPRE";
    }

    public static class ReflectionUtility
    {
        public static string GetThisClassName() => new StackFrame(1).GetMethod().DeclaringType.Name;

        public static string GetFullyQualifiedName(this MethodBase method) => method.DeclaringType.FullName + "." + method.Name;
    }
}

namespace Common.Models.Utility
{
    public static class Enums
    {
        public static class ModuleClassNames { public const string SystemMetadataServiceClrName = "SystemMetadataService"; }
    }

    public static class MsgIdConstants
    {
        public const string METHOD_ENTRY = "Enter", METHOD_EXIT = "Exit", MDS_SYSTEM_METADATA_OPENCONN_ENTRY = "OpenConnection",
            MDS_SYSTEM_METADATA_CLOSECONN_ENTRY = "CloseConnection", MDS_SYSTEM_METADATA_EXECQUERY_ENTRY = "ExecuteQuery",
            MDS_SYSTEM_METADATA_EXECQUERY_EXCEPTION = "ExecuteQuery returned no rows";
    }

    public static class ArgumentNames { public const string ID = "id"; }

    public static class ArgumentTypes { public const string STRING = "string"; }

    public static class ReturnValueTypes { public const string RULEMETADATA = "RuleMetadata"; }
}

namespace Common.Infrastructure
{
}
