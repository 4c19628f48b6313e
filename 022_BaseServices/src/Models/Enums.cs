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
    public enum ReadWriteFlags
    {
        None = 0x0,
        UseCached = 0x01,
        CheckTISRules = 0x02,
        CheckServiceRules = 0x04,
        /// <summary>
        /// Takes precedence over UseCached when both are set.
        /// </summary>
        ForceReadFromController = 0x08, //Forces to read from controller, even if present in monitor/cache
    }

    /// <summary>
    /// Lifecycle stages reported for a reflash.
    /// </summary>
    public enum ReflashEventType
    {
        ReflashStarted,
        ReflashFinished,
        ReflashFailed,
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
    }
}
