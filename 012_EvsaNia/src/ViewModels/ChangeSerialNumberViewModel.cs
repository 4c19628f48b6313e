/*
 * Holds the battery pack list for the serial number change view as an observable collection. The
 * constructor creates the collection empty, so a binding finds an empty list rather than null at
 * start.
 */
namespace EvsaNia.ViewModels
{
    using System.Collections.ObjectModel;
    using Applications.Core;

    public class ChangeSerialNumberViewModel : ViewModel
    {
        private ObservableCollection<EvsaNia.Models.BatteryPack> batteryPackList;

        public ObservableCollection<EvsaNia.Models.BatteryPack> BatteryPackList
        {
            get => batteryPackList;
            set => SetPropertyValue(ref batteryPackList, value);
        }

        //Constructor
        public ChangeSerialNumberViewModel()
        {
            BatteryPackList = new ObservableCollection<EvsaNia.Models.BatteryPack>();
        }
    }

}
