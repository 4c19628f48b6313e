/*
 * Plain holder for five independently settable strings with no logic; each is null until assigned.
 */
namespace EltaNia.Services
{
    public class ReportsHeaderData
    {
        public string HardwareNumber { get; set; }
        public string CalibrationID { get; set; }
        public string ConnectionType { get; set; }
        public string Title { get; set; }
        public string ApplicationVersion { get; set; }
    }
}
