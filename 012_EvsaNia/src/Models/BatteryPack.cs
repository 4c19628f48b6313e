/*
 * Holds a battery pack's name, current and new serial numbers, and change status.
 */
namespace EvsaNia.Models
{
    public class BatteryPack
    {
        public string BatteryPackName { get; set; }
        public string CurrSerNum { get; set; }
        public string NewSerNum { get; set; }
        public string ChngStatus { get; set; }
    }
}
