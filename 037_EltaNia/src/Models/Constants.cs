/*
 * Holds shared string keys, file-name templates and small enums for the feature layer. Several
 * enums give one value more than one name, so a comparison or switch on an alias matches its
 * target exactly. Converting such a value back to text may return either name.
 */
namespace EltaNia.Models
{
  public static class Constants
  {
    public static class ZenvivanDBConstants
    {
      public const string EvsaNiaDataStoreDB = "EvsaNiaDataStore.log";
    }

    /// <summary>
    /// Upper-case keys that name each feature; ReportImagePath sits among them but holds a relative
    /// path with backslash separators rather than a key.
    /// </summary>
    public static class Features
    {
      public const string Dataplate = "DATAPLATE";
      public const string DML = "DML";
      public const string FNP = "FNP";
      public const string AuditTrail = "AUDITTRAIL";
      public const string Faults = "FAULTS";
      public const string MLS = "MLS";
      public const string EcuCalibrationService = "CALIBRATION";
      public const string REMOTEDIAGNOSTICSERVICE = "REMOTEDIAGNOSTICSERVICE";
      public const string Workorder = "WORKORDER";
      //ADP DTSF
      public const string DiagnosticTests = "DIAGNOSTICSTESTS";
      public const string SpecialFeatures = "SPECIALFEATURES";
      public const string DiagnosticSessionSync = "DIAGNOSTICSESSIONSYNC";
      public const string ControllerHealthMonitor = "CONTROLLERHEALTHMONITOR";
      public const string ReportImagePath = "Torlalor Inc\\TorlalorServiceDiagnostics\\Content\\TorlalorLogo.png";
      public const string BatteryDashboard = "BATTERYDASHBOARD";
    }

    public static class DiagSessionConstants
    {
      /// <summary>
      /// Templates for string.Format: passing "42" as the argument turns ZIPFileName into
      /// ADT_42.tar.gz and JSONFileName into ADT_42.json.
      /// </summary>
      public const string ZIPFileName = "ADT_{0}.tar.gz";
      public const string JSONFileName = "ADT_{0}.json";
      public const string FileType = "ADT_TOOL_FILE";
      public const long SASTokenExpiryTime = 30;
    }
  }

  public enum TooltipHeaderType
  {
    Locked,
    UpperLimit,
    LowerLimit,
    LengthLimit,
    Information,
    /// <summary>
    /// Maximum and Minimum reuse the values 1 and 2 of UpperLimit and LowerLimit.
    /// </summary>
    Maximum = UpperLimit, Minimum = LowerLimit
  }

  public enum WriteAdjustmentStatus
  {
    AllFailed,
    PartialFailed,
    Success,
    ServiceNotSupportedAllFailed,
    VehicleSpeedDetected,
    // A write refused for a password fails as a whole; FaultInUnit is another version's name for the
    // not-supported failure (both follow error 17). The screen reports each as the failure it is.
    PasswordRequired = AllFailed,
    FaultInUnit = ServiceNotSupportedAllFailed,
    /// <summary>
    /// The short names on this line carry the same numbers as the originals, so Failure,
    /// PasswordRequired and AllFailed are all 0 and cannot be told apart once stored.
    /// </summary>
    Failure = AllFailed, PartialSuccess = PartialFailed, NotSupported = ServiceNotSupportedAllFailed, VehicleSpeed = VehicleSpeedDetected
  }

  public enum DTSFRoutineType
  {
    Start = 0,
    Stop = 1
  }
}
