/*
 * Describes a selectable view model that sits in an ordered collection.
 */
namespace Applications.Core
{
    public interface ICollectionItemViewModel : IViewModel, ISelectable
    {
        int DisplayOrder { get; set; }

        bool CanSelectionChangedTo(bool proposedIsSelectedValue);
    }
}
