/*
 * Holds the observable collection of display elements that make up the content of one
 * special-feature item, created empty on construction.
 */
using EvsaNia.ViewModels;
using System.Collections.ObjectModel;


namespace EvsaNia
{
    public class SpecialFeatureContentViewModel : Applications.Core.CollectionItemViewModel
    {
        public SpecialFeatureContentViewModel()
        {
            DisplayElements = new ObservableCollection<DisplayElementViewModel>();
        }

        public ObservableCollection<DisplayElementViewModel> DisplayElements { get; private set; }
    }
}
