using System.Windows;
using System.Windows.Controls;
using EvsaNia.ViewModels;

namespace EvsaNia.Views
{
    /// <summary>
    /// Interaction logic for SSASSBMainTabView.xaml
    /// </summary>
    public partial class SSASSBMainTabView : UserControl
    {
        /// <summary>
        /// Registered under the name "SourceGraphName" with a null default; the callback fires only when
        /// the value actually changes.
        /// </summary>
        public static readonly DependencyProperty SetSourceGraphName = DependencyProperty.Register(
            "SourceGraphName",
            typeof(string),
            typeof(SSASSBMainTabView),
            new PropertyMetadata(null, SetSourceGraph));

        public SSASSBMainTabView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// CLR wrapper over the dependency property; bindings set the property directly and skip
        /// this wrapper.
        /// </summary>
        public string SourceGraphName
        {
            get { return (string)GetValue(SetSourceGraphName); }
            set { SetValue(SetSourceGraphName, value); }
        }

        /// <summary>
        /// Pushes the new name to the view model, but only if a DataContext is already set and the
        /// value is non-null. A value set before the DataContext arrives is not forwarded later. A
        /// DataContext that is not an SSASSBViewModel throws InvalidCastException.
        /// </summary>
        private static void SetSourceGraph(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SSASSBMainTabView c = d as SSASSBMainTabView;
            if (c.DataContext != null && e.NewValue != null)
            {
                ((SSASSBViewModel)c.DataContext).SourceName = (string)e.NewValue;
            }
        }
    }
}
