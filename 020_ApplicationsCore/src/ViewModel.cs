using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Applications.Core
{
    /// <inheritdoc cref="IViewModel" />
    /// <summary>
    /// This class represents implementation of a <seealso cref="ViewModel"/>. It handles all logic related to a pair of Model - View generally.
    /// </summary>
    public class ViewModel : ObservableObject, IViewModel
    {
        /// <inheritdoc />
        /// <summary>
        /// ViewModel type represented in a string.
        /// </summary>
        public string ViewModelType
        {
            get
            {
                return this.viewModelType;
            }
            set
            {
                this.viewModelType = value;
            }
        }

        string viewModelType;
        public WPFDispatcher DefaultDispatcher { get; private set; }

        Visibility visibility;
        public Visibility Visibility
        {
            get
            {
                return this.visibility;
            }

            set
            {
                // Raised under the property's own name, the one a binding to Visibility listens for.
                this.SetPropertyValue(ref this.visibility, value, true, nameof(this.Visibility));
            }
        }

        bool isEnabled;
        public bool IsEnabled
        {
            get
            {
                return this.isEnabled;
            }

            set
            {
                // Unlike the other properties, this passes the bare name "IsEnabled". That matches
                // the PropertyName tested in TabMenuItemViewModel's switch via
                // nameof(this.IsEnabled).
                this.SetPropertyValue(ref this.isEnabled, value, true, nameof(this.IsEnabled));
            }
        }

        public bool IsInDesignMode
        {
            get
            {
                // The design-mode flag is read from the default metadata of IsInDesignModeProperty
                // for DependencyObject. This is a process-wide value, not one tied to a specific
                // element.
                return (bool)DesignerProperties.IsInDesignModeProperty.GetMetadata(typeof(DependencyObject)).DefaultValue;
            }
        }

        /// <summary>
        /// Provides a default constructor.
        /// </summary>
        public ViewModel()
            : base()
        {
            // The backing field is set directly, so no change notification is raised during
            // construction.
            this.isEnabled = true; // Default

            this.DefaultDispatcher = new WPFDispatcher();
            // The handler is attached before any dispatcher is assigned, so every later assignment
            // to DefaultDispatcher.CurrentDispatcher updates the base dispatcher.
            this.DefaultDispatcher.CurrentDispatcherChanged += delegate
            {
                // The base dispatcher follows the wrapper: it is cleared when the WPF dispatcher
                // becomes null, and it is the wrapper itself otherwise, so dispatching is never
                // routed through a wrapper with nothing to dispatch to.
                base.Dispatcher = this.DefaultDispatcher.CurrentDispatcher == null ? null : this.DefaultDispatcher;
            };

            this.HandleOnViewLoadCommand = new RelayCommand(this.HandleOnViewLoad);
        }

        ICommand handleOnViewLoadCommand;
        /// <summary>
        /// Provides <seealso cref="ICommand"/> variable binding to a <see cref="P:Applications.Core.ViewModel.HandleOnViewLoadCommand" /> object of a <seealso cref="ViewModel"/> class.
        /// </summary>
        public ICommand HandleOnViewLoadCommand
        {
            get
            {
                return this.handleOnViewLoadCommand;
            }
            private set
            {
                this.handleOnViewLoadCommand = value;
            }
        }

        void HandleOnViewLoad(object commandParameter)
        {
            this.OnViewLoaded(commandParameter);
        }

        /// <summary>
        /// To be called after the view is loaded. Override this method in descendant classes to implement custom post-view-load behavior.
        /// </summary>
        /// <param name="commandParameter">Command parameter.</param>
        protected virtual void OnViewLoaded(object commandParameter)
        {
            
        }

        /// <summary>
        /// Raises PropertyChanged for the property named by a lambda such as () => this.ActiveItem.
        /// </summary>
        protected void NotifyPropertyChanged<T>(System.Linq.Expressions.Expression<System.Func<T>> propertyExpression)
        {
            this.NotifyPropertyChanged(Common.PropertySupport.ExtractPropertyName(propertyExpression));
        }

        /// <summary>
        /// Look for an element with the given name inside a dependencyObject and its parent tree
        /// </summary>
        /// <param name="dependencyObject">The element to start the search from</param>
        /// <param name="resourceName"></param>
        /// <returns>Element found</returns>
        public static object TryFindResourceRecursively(DependencyObject dependencyObject, string resourceName)
        {
            if (dependencyObject == null)
            {
                return null;
            }
            // Only a FrameworkElement can search resources, so for other nodes the lookup moves
            // straight on to the visual parent.
            object resource = null;
            FrameworkElement fe = dependencyObject as FrameworkElement;
            if (fe != null)
            {
                resource = fe.TryFindResource(resourceName);
            }
            if (resource != null)
            {
                return resource;
            }
            // The walk follows the visual tree, not the logical tree, one recursion per ancestor
            // until it finds a resource or reaches the root, where it returns null.
            DependencyObject parent = VisualTreeHelper.GetParent(dependencyObject);
            if (parent != null)
            {
                return TryFindResourceRecursively(parent, resourceName);
            }
            return null;
        }
    }
}
