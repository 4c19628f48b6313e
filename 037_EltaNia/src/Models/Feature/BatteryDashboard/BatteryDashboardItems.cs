/*
 * Wraps the list of BatteryDashboardCard entries; Cards stays null until assigned.
 */
using System.Collections.Generic;
namespace EltaNia.Models.Feature.BatteryDashboard
{
    public partial class BatteryDashboardItems
    {
        public List<BatteryDashboardCard> Cards { get; set; }
    }
}
