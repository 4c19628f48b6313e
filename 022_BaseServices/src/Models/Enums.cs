using System;

namespace BaseServices.Models
{
    /// <summary>
    /// Starts at zero, so CAN2 is 1 and CAN3 is 2.
    /// </summary>
    public enum CANChannel
    {
        CAN1 = 0,
        CAN2,
        CAN3
    }

    /// <summary>
    /// Identifies which kind of factory is meant.
    /// </summary>
    public enum FactoryType
    {
        System,
        Data,
        Feature,
        Metadata
    }

    /// <summary>
    /// Values are bit flags and may be combined, e.g. UseCached | CheckTISRules gives 0x03.
    /// </summary>
    [Flags]
    public enum ReadWriteFlags : long
    {
        None = 0x0,
        UseCached = 0x01,
        CheckTISRules = 0x02,
        CheckServiceRules = 0x04,
        /// <summary>
        /// Takes precedence over UseCached when both are set.
        /// </summary>
        ForceReadFromController = 0x08, //Forces to read from controller, even if present in monitor/cache
        // Kinds of access the parts name; each is its own bit (a plain read or write leaves them clear).
        Display = 0x10, AllowUnsupported = 0x20, ResilientWrite = 0x40, Save = 0x80, Numerical = 0x100, ForceDestinationWrite = 0x200,
        CheckLimits = 0x400, SCM = 0x800, FailIfNoMatchingEnvProfile = 0x1000, UI = 0x2000, IsCalibration = 0x4000, ProtocolHardwareLayer = 0x8000,
        VolatileOnly = 0x10000, MonitoringActive = 0x20000, DontPublishRead = 0x40000, RawMode = 0x80000, Semantic = 0x100000, CategoryII = 0x200000,
        AbortIfLessThanMinPollRate = 0x400000, AccessControl = 0x800000, AliasNamesOff = 0x1000000, CanUseConnection = 0x2000000, DTSF_FLAG = 0x4000000,
        Force = 0x8000000, HMI = 0x10000000, LocalOnly = 0x20000000, LocoReadAll = 0x40000000, MetaData = 0x80000000, OmitRequestResponseData = 0x100000000,
        Runtime = 0x200000000, Silent = 0x400000000, SkipStatusCheck = 0x800000000, Submit = 0x1000000000, UseParameterValueOverWriteFlags = 0x2000000000,
        Verified = 0x4000000000, DISABLE_CACHE_UPDATE = 0x8000000000, Execute = 0x10000000000, Cal = 0x20000000000, ThrowOnFailure = 0x40000000000,
        CalRAM = 0x80000000000, DeviceRAM = 0x100000000000, AllowInvalidRange = 0x200000000000, RawAndPhysical = 0x400000000000,
        // Other names the parts use for the values above.
        NONE = None, Default = None, DefaultFlag = None, Read = None, UseCache = UseCached, ReadFromCache = UseCached,
        ReadFromECU = ForceReadFromController, ForceEcmRead = ForceReadFromController, ForceSourceRead = ForceReadFromController,
        ACCEPT_CACHE = UseCached, Cached = UseCached, CachedFirstThenHardware = UseCached, CanUseCache = UseCached, EnableCaching = UseCached, RW_CACHE = UseCached, UseParameterCache = UseCached,
        Refresh = ForceReadFromController, ReadFromDevice = ForceReadFromController, IgnoreCache = ForceReadFromController, NoCache = ForceReadFromController,
        ReadInHardware = ForceReadFromController, READ_FROM_HARDWARE = ForceReadFromController, F_READ_FROM_ECU = ForceReadFromController, G_FRESH_READ = ForceReadFromController,
        NoUpdateNoEvent = None, Standard = None, TIS = CheckTISRules, Service = CheckServiceRules, CHECK_LIMITS = CheckLimits, ReadMetadata = MetaData,
    }

    /// <summary>
    /// Lifecycle stages reported for a reflash.
    /// </summary>
    public enum ReflashEventType
    {
        ReflashStarted,
        ReflashFinished,
        ReflashFailed,
        // The end of a reflash, when its screen returns (the FnP screen reloads then).
        Cancel = ReflashFinished,
        // Other names the parts use for the values above.
        Started = ReflashStarted, Finished = ReflashFinished, Successful = ReflashFinished,
    }

    public enum UnitGroup
    {
        // Any changes to this requires change in enums used with framework's Configuration APIs (TargetFramework\BaseServices\Models\UnitGroup.cs)
        UnitGroupUK = 0,
        /// <summary>
        /// Numeric values are fixed because another enum must keep the same values.
        /// </summary>
        UnitGroupUSA = 1,
        UnitGroupMetric = 2,
        UnitGroupLA = 3,
        // Other names the parts use for the values above.
        UK = UnitGroupUK, USA = UnitGroupUSA, Metric = UnitGroupMetric, LatinAmerica = UnitGroupLA,
    }
}
