/*
 * Combines view model, observable, change-notification and validation contracts with one read-only
 * display string.
 */
using Applications.Core.ViewModels;
using System.ComponentModel;

namespace Applications.Core.Presentation.Behaviors
{
    public interface IDragableItem : IViewModel, IObservableObject, INotifyPropertyChanged, IDataErrorInfo
    {
        string DragableItemDisplayText { get; }
    }
}
