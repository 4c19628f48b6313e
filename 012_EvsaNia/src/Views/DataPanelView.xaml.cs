namespace EvsaNia.Views
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Interaction logic for DataPanelView.xaml
    /// </summary>
    public partial class DataPanelView : UserControl
    {
        #region Properties(Dependency)

        /// <summary>
        /// DependencyProperty instance when column number is set
        /// </summary>
        public static readonly DependencyProperty SetColumnCount = DependencyProperty.Register(
            nameof(ColumnCount),
            typeof(int),
            typeof(DataPanelView),
            new PropertyMetadata(
                1,
                new PropertyChangedCallback(OnSetColumnCount)));

        /// <summary>
        /// DependencyProperty instance when button template is set
        /// </summary>
        public static readonly DependencyProperty SetIsAdvancedTemplate = DependencyProperty.Register(
            nameof(IsAdvancedTemplate),
            typeof(bool),
            typeof(DataPanelView),
            new PropertyMetadata(
                false,
                new PropertyChangedCallback(OnSetIsAdvancedTemplate)));

        /// <summary>
        /// DependencyProperty instance when button is set
        /// </summary>
        public static readonly DependencyProperty SetToggleButtonParameters = DependencyProperty.Register(
            nameof(ToggleButtonParameters),
            typeof(string),
            typeof(DataPanelView),
            new PropertyMetadata(
                string.Empty,
                new PropertyChangedCallback(OnSetToggleButtonParameters)));

        /// <summary>
        /// DependencyProperty instance is set
        /// </summary>
        public static readonly DependencyProperty SetToggleVisibilityParameters = DependencyProperty.Register(
            nameof(ToggleVisibilityParameters),
            typeof(bool),
            typeof(DataPanelView),
            new PropertyMetadata(
                false,
                new PropertyChangedCallback(OnSetToggleVisibilityParameters)));

        #endregion Dependency

        /// <summary>
        /// Initializes a new instance of the <see cref="DataPanelView"/> class.
        /// </summary>
        public DataPanelView()
        {
            // The layout-dependent setup below touches named elements from the XAML, so it has to
            // run after InitializeComponent has created them.
            InitializeComponent();

            // The starting state matches the IsAdvancedTemplate default of false. The callback
            // only fires on a change, so a panel that never sets the property relies on these two
            // lines for its plain layout.
            monitorItemControlV2.Visibility = Visibility.Collapsed;
            monitorItemControl.Visibility = Visibility.Visible;

            #region Button Event

            // Checked and Unchecked only fire on a transition. The toggle's starting state is
            // therefore applied to the items only when ToggleVisibilityParameters turns true.
            ToggleButtonControl.Checked += new RoutedEventHandler(ToggleButton_Checked);
            ToggleButtonControl.Unchecked += new RoutedEventHandler(ToggleButton_Unchecked);
           
            #endregion Button Event
        }

        #region Getter & Setter

        /// <summary>
        /// Gets or sets the column count
        /// </summary>
        public int ColumnCount
        {
            get
            {
                return (int)GetValue(SetColumnCount);
            }

            set
            {
                SetValue(SetColumnCount, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetColumnCount(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataPanelView).OnSetColumnCount(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetColumnCount(DependencyPropertyChangedEventArgs e)
        {
            // The XAML picks the column count up through this resource key rather than a binding,
            // so the key must keep matching the XAML spelling exactly.
            Resources["UniformGridColumCount"] = e.NewValue;
        }

        /// <summary>
        /// Gets or sets the is advanced template
        /// </summary>
        public bool IsAdvancedTemplate
        {
            get
            {
                return (bool)GetValue(SetIsAdvancedTemplate);
            }

            set
            {
                SetValue(SetIsAdvancedTemplate, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetIsAdvancedTemplate(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataPanelView).OnSetIsAdvancedTemplate(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetIsAdvancedTemplate(DependencyPropertyChangedEventArgs e)
        {
            // The two layouts are exclusive: exactly one of the item controls is visible at a
            // time. Switching layouts does not copy IsEnabled across, so the newly shown control
            // keeps whatever enabled state it last had.
            if ((bool)e.NewValue)
            {
                monitorItemControlV2.Visibility = Visibility.Visible;
                monitorItemControl.Visibility = Visibility.Collapsed;
            }
            else
            {
                monitorItemControlV2.Visibility = Visibility.Collapsed;
                monitorItemControl.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Gets or sets the button parameters
        /// </summary>
        public string ToggleButtonParameters
        {
            get
            {
                return (string)GetValue(SetToggleButtonParameters);
            }

            set
            {
                SetValue(SetToggleButtonParameters, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetToggleButtonParameters(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataPanelView).OnSetToggleButtonParameters(e);
        }

        /// <summary>
        /// Only the control of the current layout is enabled. The hidden one keeps its old state
        /// until it is shown and the toggle changes again.
        /// </summary>
        private void ToggleButton_Checked(object sender, RoutedEventArgs e)
        {
            // Checked also fires for an indeterminate-to-true path only when IsChecked is true.
            // This guard ignores the null (three-state) case.
            if ((sender as ToggleButton).IsChecked == true)
            {
                if (IsAdvancedTemplate)
                {
                    monitorItemControlV2.IsEnabled = true;
                }
                else
                {
                    monitorItemControl.IsEnabled = true;
                }
            }
        }

        private void ToggleButton_Unchecked(object sender, RoutedEventArgs e)
        {
            // Comparing with false rather than negating true keeps an indeterminate (null) toggle
            // from disabling the items.
            if ((sender as ToggleButton).IsChecked == false)
            {
                if (IsAdvancedTemplate)
                {
                    monitorItemControlV2.IsEnabled = false;
                }
                else
                {
                    monitorItemControl.IsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetToggleButtonParameters(DependencyPropertyChangedEventArgs e)
        {
            // Convert.ToString turns a null value into an empty string, so clearing the property
            // blanks the button instead of throwing.
            ToggleButtonControl.Content = Convert.ToString(e.NewValue);
        }

        /// <summary>
        /// Gets or sets the toggle visibility parameters
        /// </summary>
        public bool ToggleVisibilityParameters
        {
            get
            {
                return (bool)GetValue(SetToggleVisibilityParameters);
            }

            set
            {
                SetValue(SetToggleVisibilityParameters, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetToggleVisibilityParameters(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as DataPanelView).OnSetToggleVisibilityParameters(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetToggleVisibilityParameters(DependencyPropertyChangedEventArgs e)
        {
            // Showing the toggle re-applies its current checked state to the active item control.
            // The state may have drifted while the toggle was hidden, or the layout may have
            // changed.
            if ((bool)e.NewValue)
            {
                GridVisibility.Visibility = Visibility.Visible;

                if (ToggleButtonControl.IsChecked == true)
                {
                    if (IsAdvancedTemplate)
                    {
                        monitorItemControlV2.IsEnabled = true;
                    }
                    else
                    {
                        monitorItemControl.IsEnabled = true;
                    }
                }
                else
                {
                    if (IsAdvancedTemplate)
                    {
                        monitorItemControlV2.IsEnabled = false;
                    }
                    else
                    {
                        monitorItemControl.IsEnabled = false;
                    }
                }
            }
            else
            {
                // Hiding the toggle leaves the items' IsEnabled as it was, so a panel hidden while
                // unchecked stays disabled.
                GridVisibility.Visibility = Visibility.Collapsed;
            }
        }
        #endregion Getter & Setter
    }
}
