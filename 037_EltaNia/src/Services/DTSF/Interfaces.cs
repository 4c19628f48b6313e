/*
 * Declares how dynamic test screens are served. A container lists the available screens and hands
 * out a per-screen service by id. That service returns the screen's initial state and then handles
 * each user action, returning a result. RoutineResponseErrorCodes names the codes a routine
 * response may carry.
 */
using BaseServices.Models;
using System.Collections.Generic;
using System.ComponentModel;
using EltaNia.Models.Feature.DTSF;
using BaseServices.Services;

namespace EltaNia.Services.DTSF
{
    public interface IDTSFContainerService : IFeatureService, INotifyPropertyChanged
    {
        List<Common.Models.SupportedFeature> GetAvailableDTSFs();
        IDTSFService GetService(string id);



    }

    public interface IDTSFService : IFeatureService, INotifyPropertyChanged
    {
        DTSFFeature ReadInitialState();
        /// <summary>
        /// Takes one input at a time and returns its outcome synchronously, so the call returns
        /// only once the result is built.
        /// </summary>
        DTSFResult PerformAction(DTSFInput input);
    }

    /// <summary>
    /// Many names share one value: 0x10 stands for twenty of them, 0x31 for nine, 0x22 for four,
    /// 0x33 for three and 0x72 for two. A received code therefore cannot be turned back into a
    /// single name, and two same-valued constants used as case labels in one switch do not compile.
    /// </summary>
    public static class RoutineResponseErrorCodes
    {
        public const int SUCCESS = 0x00;
        public const int INVALID_ARG = 0x31;
        public const int PARENT_INACCESSIBLE = 0x10;
        public const int LOCK_ACTIVE = 0x22;
        public const int KEY_ON = 0x22;
        public const int UNSPECIFIED_FAILURE = 0x10;
        public const int NO_APPLICATION_TO_RUN = 0x22;
        public const int CHANGE_LOCK_REQUIRED = 0x33;
        public const int UNSAVABLE_CHANGE = 0x10;
        public const int INSUFFICIENT_ENCRYPTION = 0x10;
        public const int ARG_NOT_SUPPORTED = 0x31;
        public const int CRC_MISMATCH = 0x10;
        public const int LOCK_HELD = 0x10;
        public const int NOT_LOCKED = 0x10;
        public const int NOT_TRIGGERED = 0x10;
        public const int INVALID_PASSWORD = 0x31;
        public const int UNSUPPORTED_SAMPLE_RATE = 0x10;
        public const int TOO_MANY_ITEMS = 0x10;
        public const int TOO_MANY_BYTES = 0x10;
        public const int THROUGHPUT_TOO_HIGH = 0x10;
        public const int INVALID_PARAMETER_IN_LIST = 0x10;
        public const int MONITOR_ID_ALREADY_USED = 0x10;
        public const int NO_SESSION_MONITORS_AVAILABLE = 0x10;
        public const int INVALID_ADDRESS_IN_LIST = 0x10;
        public const int TOO_MANY_ITEMS_IN_MONITOR = 0x10;
        public const int INVALID_CYLINDER_NUMBER = 0x31;
        public const int INVALID_BARCODE = 0x31;
        public const int DUPLICATE_BARCODE = 0x31;
        public const int INVALID_MONITOR_ID = 0x10;
        public const int MEMORY_CHECKFAIL = 0x72;
        public const int USER_PERMISSION_DENIED = 0x33;
        /// <summary>
        /// SUCCESS, OPERATION_IN_PROCESS, PARAMETER_ENCODING_ERROR and PROTOCOL_COMMAND_ERROR are
        /// the only names here whose value no other name shares.
        /// </summary>
        public const int OPERATION_IN_PROCESS = 0x78;
        public const int VIOLATES_RULE = 0x31;
        public const int NOT_MEMORY_MAPPED = 0x10;
        public const int INVALID_MEMORY_RANGE = 0x10;
        public const int PARAMETER_ENCODING_ERROR = 0x13;
        public const int INVALID_PARAMETER_ID = 0x31;
        public const int INVALID_OPERATION_ID = 0x31;
        public const int TOOL_PERMISSION_DENIED = 0x33;
        public const int INVALID_APPLICATION_STATE = 0x22;
        public const int PROTOCOL_ERROR = 0x72;
        public const int PROTOCOL_COMMAND_ERROR = 0x11;
    }
}
