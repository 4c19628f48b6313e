namespace EltaNia.Services
{
    using BaseServices.Models;
    using BaseServices.Services;
    using System;

    /// <summary>
    /// This monitor server manages monitor updates for DML screens
    /// </summary>
    public class DMLMonitorService : MonitorService, IDMLMonitorService
    {
        /// <summary>
        /// Event raised after the reading of parameters completes
        /// </summary>
        public event EventHandler ReadParametersCompleted;

        /// <summary>
        /// Creates a new instance of DMLMonitorService.
        /// </summary>
        /// <param name="id">Creator/owner identifier</param>
        /// <param name="dataService">The data service instance.</param>
        public DMLMonitorService(string id, IDataService dataService) : base(id, dataService)
        {

        }

        /// <summary>
        /// Reads parameters in the read list and updates the parameters with the latest values.
        /// When complete, the update event is invoked.
        /// </summary>
        protected override void ReadMonitors()
        {
            // The base read runs first, so handlers see the parameter values that were just
            // updated.
            base.ReadMonitors();
            // Raised on every read cycle, also when the list is empty, from whatever thread the
            // base monitor uses.
            ReadParametersCompleted?.Invoke(this, EventArgs.Empty);
        }

    }
}
