/*
 * Plain ID and checked-flag pair for one finger checkbox.
 */
namespace EvsaNia.ViewModels
{
    public class ReadFingerStatuses
    {
        public string ID { get; set; }
        public bool IsChecked { get; set; }
    }
}
