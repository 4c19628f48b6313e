/*
 * Pairs a module name and numeric ID with parameters keyed by string; Values stays null until
 * assigned.
 */
using System.Collections.Generic;
using BaseServices.Models;

namespace EltaNia.Models.Feature.BatteryDashboard
{
    public class BatteryDashboardCard
    {
        public string ModuleName { get; set; }
        public uint ID { get; set; }
        public Dictionary<string, IParameter> Values { get; set; }
    }
}
