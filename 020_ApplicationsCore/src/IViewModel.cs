/*
 * Adds design-mode detection, a type label, a WPFDispatcher, and enabled and visibility state to
 * observable objects.
 */
using System.Windows;

namespace Applications.Core
{
    public interface IViewModel : IObservableObject
    {
        bool IsInDesignMode { get; }

        string ViewModelType { get; }

        WPFDispatcher DefaultDispatcher { get; }

        bool IsEnabled { get; set; }

        Visibility Visibility { get; set; }
    }
}
