using System;
using BaseServices.Models;

namespace BaseServices.Services
{
    /// <summary>
    /// Read-only view of a monitor, for callers that must not change the monitored set.
    /// </summary>
    public interface IReadOnlyMonitorService
    {
        /// <summary>
        /// Rate actually reached, which can differ from the desired rate.
        /// </summary>
        int ActualSamplingRate { get; }
        /// <summary>
        /// Sampling rate requested through Start.
        /// </summary>
        int DesiredSamplingRate { get; }
        string Id { get; }
        bool IsRunning { get; }
        ReadOnlyParameterGroup Parameters { get; }

        /// <summary>
        /// The desired sampling rate defaults to 1000.
        /// </summary>
        bool Start(int desiredSamplingRate = 1000);
        /// <summary>
        /// Stops sampling; the monitored parameters remain.
        /// </summary>
        bool Stop();
    }

    public interface IMonitorService : IFeatureService, IReadOnlyMonitorService
    {
        /// <summary>
        /// Adds Parameter to the monitor and starts monitoring, if not done yet
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool AddParameter(IParameter parameter);
        /// <summary>
        /// Adds by id, with the same behaviour as the IParameter overload.
        /// </summary>
        bool AddParameter(string id);

        /// <summary>
        /// Stops monitoring that Parameter and removes it from the Parameters group being monitored
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        bool RemoveParameter(IParameter parameter);
        /// <summary>
        /// Removes by id, with the same behaviour as the IParameter overload.
        /// </summary>
        bool RemoveParameter(string id);

        /// <summary>
        /// Removes all monitored parameters.
        /// </summary>
        void Clear();

        /// <summary>
        /// The callback takes no arguments, so it must read values from Parameters.
        /// </summary>
        void SetMonitorCallback(Action callback);
    }
}
