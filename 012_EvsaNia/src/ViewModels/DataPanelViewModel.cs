/*
 * Holds one titled panel for a view: an identifier, a header caption and the ordered row view
 * models it shows.
 */
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class DataPanelViewModel
    {
       public string Id { get; set; }
       public string HeaderText { get; set; }
       public ObservableCollection<DataModelPanel> Parameters { get; set; } = new ObservableCollection<DataModelPanel>();   
    }
}
