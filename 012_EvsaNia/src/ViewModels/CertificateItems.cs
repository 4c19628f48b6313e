/*
 * Holds one selectable row with two text columns, without change notification.
 */
namespace EvsaNia.ViewModels
{
    public class CertificateItems
    {
        public bool IsSelected { get; set; }

        public string Column2 { get; set; }
        
        public string Column3 { get; set; }
    }
}
