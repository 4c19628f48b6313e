/*
 * A collection item for a feature, with an id and an availability flag.
 */
using Applications.Core;

namespace EvsaNia.ViewModels
{
    public interface IFeatureViewModel : ICollectionItemViewModel
    {
        string Id { get; }
        bool IsAvailable { get; }
    }
}
