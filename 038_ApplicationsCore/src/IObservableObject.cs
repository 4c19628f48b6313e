using System.ComponentModel;

namespace Applications.Core
{
    /// <summary>
    /// Basic implementation for an observable object
    /// </summary>
    public interface IObservableObject : INotifyPropertyChanged, IDataErrorInfo
    {
        /// <summary>
        /// Settable, so implementations can route change notices through whichever dispatcher is
        /// assigned later.
        /// </summary>
        IDispatcher Dispatcher { get; set; }
        /// <summary>
        /// Summary flag for the whole object; the IDataErrorInfo indexer and Error give the
        /// messages behind it.
        /// </summary>
        bool HasError { get; }

        /// <summary>
        /// Mark current state as clean/not changed
        /// </summary>
        void MarkClean();

        /// <summary>
        /// Reset changed properties to original values
        /// </summary>
        void RollbackDirtyValues();

        /// <summary>
        /// Adds an instance property to the class. Attached properties lets you set additional data to any
        /// <see cref="IObservableObject"/> without the need to create new subclass just for these properties.
        /// Only works for non-static property bindings.
        /// </summary>
        /// <remarks>
        /// The property state is set to <see cref="PropertyState.Unknown"/> and the error message is set
        /// to <see cref="string.Empty"/>.
        /// </remarks>
        bool AttachProperty<T>(string propertyName, T value);

        /// <summary>
        /// Tries to get attached property defined with <see cref="AttachProperty{T}(string, T)"/>. Throws an
        /// if the type doesn't match the original type.
        /// </summary>
        bool TryGetAttachedPropertyValue<T>(string propertyName, out T value);
    }
}
