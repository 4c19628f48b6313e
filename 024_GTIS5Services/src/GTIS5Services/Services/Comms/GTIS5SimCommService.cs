using System;
using System.Collections.Generic;
using System.Linq;

using EltaNia.Services.Comms;

using Applications.Core;

using CommServices.Services;
using CommServices.Services.Comms;

using Common;
using Common.Models;

using SimServices.Models;

namespace GTIS5Services.Services.Comms
{
    /// <summary>
    /// GTIS5 comms service for simulator.
    /// </summary>
    public class GTIS5SimCommService : ZenvivanUDSSimCommsService
    {
        /// <summary>
        /// Holds the name written into this class's log entries; it is set in the constructor.
        /// </summary>
        protected string _className;

        /// <summary>
        /// DTCs of the loaded simulator file.
        /// </summary>
        protected List<DTCValue> DTCs;

        #region Constructor ----------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="GTIS5SimCommService"/> class.
        /// </summary>
        /// <param name="workingDir">Simulator working directory.</param>
        /// <param name="commsConfigurations">Communication configurations.</param>
        public GTIS5SimCommService(string workingDir, List<ICommsConfiguration> commsConfigurations)
            : base(workingDir, commsConfigurations)
        {
            _className = nameof(GTIS5SimCommService);
        }
#endregion

        /// <summary>
        /// Extracts the DTC data from the sim metadata input.
        /// </summary>
        /// <param name="metadata">Simulator metadata object.</param>
        protected override void ExtractDTCDataFromMetadata(SimMetadata metadata)
        {
            string methodName = nameof(ExtractDTCDataFromMetadata);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument(){Name="Metadata", Value= metadata, Type = typeof(SimMetadata).FullName},
                };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }

            // The list is replaced, not appended to, so reloading metadata drops earlier DTCs;
            // missing metadata or a missing group leaves it empty.
            DTCs = new List<DTCValue>();

            foreach (DTC dtc in metadata?.DTCGroup?.DTCs ?? Enumerable.Empty<DTC>())
            {
                // Fields that fail to parse become 0 and the entry is still added, so a bad record
                // appears as a zeroed DTC instead of being skipped.
                DTCs.Add(new DTCValue
                {
                    Code = long.TryParse(dtc.Code, out long code) ? code : 0,
                    SPN = uint.TryParse(dtc.SPN, out uint spn) ? spn : 0,
                    FMI = byte.TryParse(dtc.FMI, out byte fmi) ? fmi : (byte)0,
                    Status = int.TryParse(dtc.Status, out int status) ? status : 0
                });
            }
        }

        /// <summary>
        /// Reads the DTCs with the given status.
        /// </summary>
        /// <param name="statusMask">The dtc status mask.</param>
        /// <returns>List of DTCs.</returns>
        public override List<DTCValue> ReadDTCs(byte statusMask)
        {
            string methodName = nameof(ReadDTCs);

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Flow))
            {
                List<Argument> arguments = new List<Argument>
                {
                     new Argument(){Name="statusMask", Value= statusMask, Type = typeof(byte).FullName}
                };

                MsgLogger.Instance.WriteLine(
                    AppEventId.MethodEnter,
                    className: _className,
                    methodName: methodName,
                    arguments: arguments,
                    message: string.Empty,
                    exception: null);
            }

            // Only DTCs whose status shares at least one bit with the status mask are
            // returned.
            List<DTCValue> result = (DTCs ?? new List<DTCValue>())
                .Where(d => (d.Status & statusMask) != 0)
                .ToList();
            MsgLogger.Instance.WriteLine(
                    AppEventId.MethodExit,
                    className: _className,
                    methodName: methodName,
                    returnValue: new ReturnValue() { Type = typeof(List<DTCValue>).FullName, Value = result },
                    message: string.Empty,
                    exception: null);
            // Returns an empty list, never null, if no metadata has been loaded.
            return result;
        }
    }
}
