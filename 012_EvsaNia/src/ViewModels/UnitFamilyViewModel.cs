/*
 * Wraps a UnitGroup and a display name as one item in a collection, and fixes both values once at
 * construction.
 */
using Applications.Core;
using BaseServices.Models;

namespace EvsaNia.ViewModels
{
    public class UnitFamilyViewModel : CollectionItemViewModel
    {
        public string Name { get; private set; }
        public UnitGroup Family { get; private set; }

        public UnitFamilyViewModel(UnitGroup unitGroup, string name)
        {
            Name = name;
            Family = unitGroup;
        }
    }
}
