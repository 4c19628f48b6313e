/*
 * Pairs a display name with its content view model for one special-feature item.
 */
namespace EvsaNia
{
    public class SpecialFeatureViewModel : Applications.Core.CollectionItemViewModel
    {
        public SpecialFeatureViewModel() { }

        public string DisplayName { get; set; }
        public SpecialFeatureContentViewModel Content { get; set; }
    }
}
