namespace EvsaNia.Views
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows;
    using System.Windows.Controls;
    using EvsaNia.ViewModels;
    using LiveChartsCore;
    using LiveChartsCore.SkiaSharpView;

    /// <summary>
    /// Interaction logic for GraphView.xaml
    /// </summary>
    public partial class GraphView : UserControl
    {
        #region Properties (Dependency)
        /// <summary>
        /// DependencyProperty instance when XAxes is set
        /// </summary> 
        public static readonly DependencyProperty SetXAxes = DependencyProperty.Register(
            nameof(XAxes),
            typeof(Axis[]),
            typeof(GraphView),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnSetXAxes)));

        /// <summary>
        /// DependencyProperty instance when YAxes is set
        /// </summary> 
        public static readonly DependencyProperty SetYAxes = DependencyProperty.Register(
            nameof(YAxes),
            typeof(Axis[]),
            typeof(GraphView),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnSetYAxes)));

        /// <summary>
        /// DependencyProperty instance is set
        /// </summary>
        public static readonly DependencyProperty SetSeries = DependencyProperty.Register(
            nameof(Series),
            typeof(ObservableCollection<ISeries>),
            typeof(GraphView),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnSetSeries)));

        /// <summary>
        /// DependencyProperty instance is set
        /// </summary>
        public static readonly DependencyProperty SetHeaderText = DependencyProperty.Register(
            nameof(HeaderText),
            typeof(string),
            typeof(GraphView),
            new PropertyMetadata(
                string.Empty,
                new PropertyChangedCallback(OnSetHeaderText)));


        /// <summary>
        /// DependencyProperty instance is set
        /// </summary>
        public static readonly DependencyProperty SetLedgend = DependencyProperty.Register(
            nameof(Ledgend),
            typeof(ObservableCollection<LedgendViewModel>),
            typeof(GraphView),
            new PropertyMetadata(
                null,
                new PropertyChangedCallback(OnSetLedgend)));

        #endregion Dependency



        /// <summary>
        /// Initializes a new instance of the <see cref="GraphView"/> class.
        /// </summary>
        public GraphView() => InitializeComponent();

        /// <summary>
        /// Gets or sets the XAxes
        /// </summary>
        public IList<Axis> XAxes
        {
            // The property is declared as IList<Axis> but registered as Axis[]. Only arrays pass
            // the dependency property's type check, so assigning a List<Axis> throws at SetValue.
            get
            {
                return (IList<Axis>)GetValue(SetXAxes);
            }

            set
            {
                SetValue(SetXAxes, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetXAxes(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphView).OnXAxes(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnXAxes(DependencyPropertyChangedEventArgs e)
        {
            // This is a direct cast, so the chart gets the same array instance. Changing its
            // elements later affects the chart without raising this callback, and a null clears
            // the chart's axes.
            crtChart.XAxes = (Axis[])e.NewValue;
        }

        /// <summary>
        /// Gets or sets the YAxes
        /// </summary>
        public IList<Axis> YAxes
        {
            // The type rule is the same as for XAxes: values must be Axis arrays even though the
            // getter exposes IList<Axis>.
            get
            {
                return (IList<Axis>)GetValue(SetYAxes);
            }

            set
            {
                SetValue(SetYAxes, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetYAxes(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphView).OnSetYAxes(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetYAxes(DependencyPropertyChangedEventArgs e)
        {
            // This replaces the chart's Y axes wholesale. Only assigning a new array re-enters
            // this callback.
            crtChart.YAxes = (Axis[])e.NewValue;
        }


        /// <summary>
        /// Gets or sets the Series
        /// </summary>
        public ObservableCollection<ISeries> Series
        {
            get
            {
                return (ObservableCollection<ISeries>)GetValue(SetSeries);
            }

            set
            {
                SetValue(SetSeries, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetSeries(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphView).OnSetSeries(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetSeries(DependencyPropertyChangedEventArgs e)
        {
            // The chart receives the same collection instance, so adding or removing series in it
            // is seen by the chart without calling this again. Only replacing the whole collection
            // runs this callback.
            crtChart.Series = (ObservableCollection<ISeries>)e.NewValue;
        }

        /// <summary>
        /// Gets or sets the HeaderText
        /// </summary>
        public string HeaderText
        {
            get
            {
                return (string)GetValue(SetHeaderText);
            }

            set
            {
                SetValue(SetHeaderText, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetHeaderText(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphView).OnSetHeaderText(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetHeaderText(DependencyPropertyChangedEventArgs e)
        {
            // A null header becomes an empty string through Convert.ToString.
            txbHeader.Text = Convert.ToString(e.NewValue);
        }

        /// <summary>
        /// Gets or sets the Ledgend
        /// </summary>
        public ObservableCollection<LedgendViewModel> Ledgend
        {
            get
            {
                return (ObservableCollection<LedgendViewModel>)GetValue(SetLedgend);
            }

            set
            {
                SetValue(SetLedgend, value);
            }
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="d">Dependency objects</param>
        /// <param name="e">Dependency property</param>
        private static void OnSetLedgend(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as GraphView).OnSetLedgend(e);
        }

        /// <summary>
        /// Method executed when dependency is set
        /// </summary>
        /// <param name="e">Dependency property</param>
        private void OnSetLedgend(DependencyPropertyChangedEventArgs e)
        {
            // The list shows the same collection instance, so items added to it later appear
            // without resetting the property.
            ListLedgend.ItemsSource = (ObservableCollection<LedgendViewModel>)e.NewValue;
        }
    }
}
