/*
 * Builds the data and settings for a live line chart that plots up to four dragged-in parameters
 * at once, each against its own coloured Y axis. The constructor reads axis limits and sample rate
 * from the shared grid view model's monitoring settings. It then creates one value collection per
 * supplied parameter and links four line series to four Y axes by index. Callers feed samples by
 * adding to the public value collections, which the bound chart observes. The X axis is rebuilt
 * whenever MaxLimitXAxis is set, and it is replaced once more at the end of construction.
 */
namespace EvsaNia.ViewModels
{
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Applications.Core;
using Applications.Core.Presentation.Behaviors;
using global::Common;
using global::Common.Models;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

/// <summary>
/// Description : This is a view model class of Graph generalized for all types of DMLObject products
/// </summary>
public class DMLGraphViewSingleViewModel : ViewModel
{
    #region Private Fields
    /// <summary>
    /// Class label passed into every log message built in this class, alongside the method name.
    /// </summary>
    private String _className = "DMLGraphViewSingleViewModel";
    private readonly Random _random = new Random();

    private int maxLimitXAxis;
    private int maxLimitYAxis;
    private int sampleRate;
    private Axis[] xAxes;
    private Axis[] yAxes;
    /// <summary>
    /// These are readonly, so they are assigned only in the constructor. Each stays null when the
    /// matching constructor argument is null, so code that appends samples must check for null
    /// first. Items added to these collections reach the chart through the series that hold them.
    /// </summary>
    public readonly ObservableCollection<double> observableValues1;
    public readonly ObservableCollection<double> observableValues2;
    public readonly ObservableCollection<double> observableValues3;
    public readonly ObservableCollection<double> observableValues4;
    
    private string parameter1Name;
    private string parameter2Name;
    private string parameter3Name;
    private string parameter4Name;
    
    private DMLGridViewModel dMLGridViewVM;

    #endregion Private Fields

    #region Constructors

    /// <summary>
    /// Parameterized Constructor of the class
    /// </summary>
    public DMLGraphViewSingleViewModel(IDragableItem para1 = null, IDragableItem para2 = null, IDragableItem para3 = null, IDragableItem para4 = null)
    {
        // Method label for the entry and exit log lines; if an exception is thrown in between, the
        // exiting line is never written.
        const string m = nameof(DMLGraphViewSingleViewModel);
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L1, "Entered ", _className, m, null, null, null), LogLevel.L1);

        #region Create Charts

        // Settings are read once here from the shared grid view model fetched by the service
        // locator. Later changes to its monitoring settings do not reach this chart unless these
        // properties are set again.
        dMLGridViewVM = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);
        MaxLimitYAxis = dMLGridViewVM.MonitoringSettings.MaxLimitYAxis;
        // Setting this property runs its setter, which already builds an XAxes array; that array
        // is replaced again at the end of the constructor.
        MaxLimitXAxis = dMLGridViewVM.MonitoringSettings.MaxLimitXAxis;
        // Convert.ToInt32 handles whatever type the setting holds. If it is a fractional number it
        // is rounded to the nearest integer with ties to even, so 2.5 gives 2 and 3.5 gives 4. A
        // value outside the int range throws OverflowException.
        SampleRate = Convert.ToInt32(dMLGridViewVM.MonitoringSettings.SampleRate);


        // Stroke colours for the four lines. The Y axes use their own named colours, so changing
        // one of these does not recolour the matching axis.
        var customColorG1 = new SKColor(255, 192, 203);
        var customColorG2 = new SKColor(229, 57, 53);
        var customColorG3 = new SKColor(198, 167, 0);
        var customColorG4 = new SKColor(0, 255, 0);

        // Each parameter is handled on its own, so gaps are allowed. With only para2 given, series
        // 0 keeps a null collection and nothing plots on axis 0, while series 1 plots on axis 1.
        if (para1 != null)
        {
            this.GraphParameter1 = para1;
            observableValues1 = new ObservableCollection<double>();
            Parameter1Name = para1.DragableItemDisplayText;
        }
        if (para2 != null)
        {
            this.GraphParameter2 = para2;
            observableValues2 = new ObservableCollection<double>();
            Parameter2Name = para2.DragableItemDisplayText;
        }
        if (para3 != null)
        {
            this.GraphParameter3 = para3;
            observableValues3 = new ObservableCollection<double>();
            Parameter3Name = para3.DragableItemDisplayText;
        }
        if (para4 != null)
        {
            this.GraphParameter4 = para4;
            observableValues4 = new ObservableCollection<double>();
            Parameter4Name = para4.DragableItemDisplayText;
        }

        // All four series are always created, whatever was passed in, and a series whose parameter
        // was missing holds a null Values collection. Fill set to null leaves the area under each
        // line unpainted, and GeometrySize 2 keeps the point markers small.
        Series = new ObservableCollection<ISeries>()
            {

                new LineSeries<double>
                {
                    LineSmoothness = 0, // to make sharp line
                    Values = observableValues1,
                    Stroke = new SolidColorPaint(customColorG1){ StrokeThickness = 2},
                    GeometryStroke = new SolidColorPaint(customColorG1){ StrokeThickness = 2},
                    Fill = null,
                    GeometrySize = 2,
                    ScalesYAt = 0

                },

                 new LineSeries<double>
                {
                    Values = observableValues2,
                    Stroke = new SolidColorPaint(customColorG2){ StrokeThickness = 2},
                    GeometryStroke = new SolidColorPaint(customColorG2){ StrokeThickness = 2},
                    GeometrySize = 2,
                    Fill = null,
                    LineSmoothness = 0,
                    ScalesYAt = 1
                },

                 new LineSeries<double>
                {
                    Values = observableValues3,
                    Stroke = new SolidColorPaint(customColorG4){ StrokeThickness = 2},
                    GeometryStroke = new SolidColorPaint(customColorG4){ StrokeThickness = 2},
                    GeometrySize = 2,
                    Fill = null,
                    LineSmoothness = 0,
                    ScalesYAt = 2
                },
                 new LineSeries<double>
                {
                    Values = observableValues4,
                    Stroke = new SolidColorPaint(customColorG3){ StrokeThickness = 2},
                    GeometryStroke = new SolidColorPaint(customColorG3){ StrokeThickness = 2},
                    GeometrySize = 2,
                    Fill = null,
                    LineSmoothness = 0,
                    ScalesYAt = 3
                }
            };
            // Axis order matters: series reference these by index through ScalesYAt, each series
            // its own axis in the series' colour (pink, red, green, yellow).
            YAxes = new Axis[]
            {
                new Axis()
                {
                    // Only this first axis sets a name text size; the other three use the library
                    // default. The labeler formats with "N0", meaning group separators and no
                    // decimals, so 1234.6 shows as 1,235 under a culture that uses commas.
                    NameTextSize = 10,
                    NamePaint = new SolidColorPaint(SKColors.Pink),
                    LabelsPaint = new SolidColorPaint(SKColors.Pink),
                    TextSize = 15,
                    Labeler =  (value) => value.ToString("N0")
                },
                new Axis
                {
                    NamePaint = new SolidColorPaint(SKColors.Red),
                    LabelsPaint = new SolidColorPaint(SKColors.Red),
                    TextSize = 15,
                    Labeler =  (value) => value.ToString("N0")
                },
                new Axis
                {
                    LabelsPaint = new SolidColorPaint(SKColors.Green),
                    NamePaint   = new SolidColorPaint(SKColors.Green),
                    Position    = LiveChartsCore.Measure.AxisPosition.End,
                    TextSize    = 15,
                    Labeler     = value => value.ToString("N0")

                },


                new Axis
                {
                    LabelsPaint = new SolidColorPaint(SKColors.Yellow),
                    NamePaint   = new SolidColorPaint(SKColors.Yellow),
                    Position    = LiveChartsCore.Measure.AxisPosition.End,
                    TextSize    = 15,
                    Labeler     = value => value.ToString("N0")
                }
            };





            // Overwrites the white x axis built by the MaxLimitXAxis setter above with white name
            // and labels, so the colours seen depend on this assignment running last. MaxLimit
            // here reads the property value already set from the monitoring settings; as in the
            // setter, zero or less leaves both limits unset so the chart scales the axis itself.
            XAxes = new Axis[]
            {
                new Axis()
                {
                    // The axis name is looked up at runtime in the application resource dictionary
                    // under the key XAXIS, so Application.Current must exist when this view model
                    // is built.
                    Name = Convert.ToString(Application.Current.Resources["XAXIS"]),
                    NameTextSize = 10,
                    NamePaint = new SolidColorPaint(SKColors.White),
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    TextSize = 10,
                    MaxLimit = MaxLimitXAxis > 0 ? MaxLimitXAxis : (double?)null,
                    MinLimit = MaxLimitXAxis > 0 ? 0 : (double?)null,
                    SeparatorsPaint = new SolidColorPaint(SKColors.LightSlateGray) { StrokeThickness = 1 }

                }
            };

        #endregion Create Charts
        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.L1, "Exiting ", _className, m, null, null, null), LogLevel.L1);
    }
    #endregion Constructors

    /// <summary>
    /// Set only when the matching constructor argument is non-null, otherwise left null. These are
    /// plain auto-properties that raise no change notification.
    /// </summary>
    public IDragableItem GraphParameter1 { get; set; }
    public IDragableItem GraphParameter2 { get; set; }
    public IDragableItem GraphParameter3 { get; set; }
    public IDragableItem GraphParameter4 { get; set; }

    /// <summary>
    /// Holds the display text copied from the dragged item at construction; later changes to that
    /// item's text are not picked up here.
    /// </summary>
    public string Parameter1Name
    {
        get
        {
            return parameter1Name;
        }
        set
        {
            SetPropertyValue(ref parameter1Name, value, true, nameof(Parameter1Name), false);
            
        }
    }
    public string Parameter2Name
    {
        get
        {
            return parameter2Name;
        }
        set
        {
            SetPropertyValue(ref parameter2Name, value, true, nameof(Parameter2Name), false);

        }
    }
    public string Parameter3Name
    {
        get
        {
            return parameter3Name;
        }
        set
        {
            SetPropertyValue(ref parameter3Name, value, true, nameof(Parameter3Name), false);
            
        }
    }
    public string Parameter4Name
    {
        get
        {
            return parameter4Name;
        }
        set
        {
            SetPropertyValue(ref parameter4Name, value, true, nameof(Parameter4Name), false);

        }
    }

    /// <summary>
    /// Unlike the other settings, this setter assigns the field directly and rebuilds the whole X
    /// axis. Every set, even with an unchanged value, therefore replaces XAxes and raises both
    /// change notifications.
    /// </summary>
    public int MaxLimitXAxis
    {
        get
        {
            return maxLimitXAxis;
        }
        set
        {
            maxLimitXAxis = value;
            // A positive value pins the axis from 0 to that value, so 100 gives a fixed 0 to 100
            // range. Zero or a negative value leaves both limits unset, and the chart fits the
            // axis to the data.
            if (maxLimitXAxis > 0)
            {
                XAxes = new Axis[]
                        {
                        new Axis()
                            {
                                Name = Convert.ToString(Application.Current.Resources["XAXIS"]),
                                NameTextSize = 10,
                                NamePaint = new SolidColorPaint(SKColors.Black),
                                LabelsPaint = new SolidColorPaint(SKColors.Blue),
                                TextSize = 10,
                                MaxLimit = maxLimitXAxis,
                                MinLimit = 0,
                                SeparatorsPaint = new SolidColorPaint(SKColors.LightSlateGray) { StrokeThickness = 1 }
                            }
                        };
            }
            else
            {
                XAxes = new Axis[]
                {
                    new Axis()
                    {
                        Name = Convert.ToString(Application.Current.Resources["XAXIS"]),
                        NameTextSize = 10,
                        NamePaint = new SolidColorPaint(SKColors.Black),
                        LabelsPaint = new SolidColorPaint(SKColors.Blue),
                        TextSize = 10,
                        SeparatorsPaint = new SolidColorPaint(SKColors.LightSlateGray) { StrokeThickness = 1 }
                    }
                };
            }
            // Needed because the field is assigned directly above rather than through
            // SetPropertyValue, which would otherwise raise this notification.
            NotifyPropertyChanged(nameof(MaxLimitXAxis));
        }
    }

    public int MaxLimitYAxis
    {
        get
        {
            return maxLimitYAxis;
        }
        set
        {
            SetPropertyValue(ref maxLimitYAxis, value, true, nameof(MaxLimitYAxis),false);
        }
    }


    public int SampleRate
    {
        get
        {
            return sampleRate;
        }
        set
        {
            SetPropertyValue(ref sampleRate, value, true, nameof(SampleRate));
        }
    }
    /// <summary>
    /// Assigned once in the constructor and raises no change notification. The chart sees later
    /// changes only when items in this collection are added or removed, not when the property
    /// itself is replaced.
    /// </summary>
    public ObservableCollection<ISeries> Series { get; set; }

    /// <summary>
    /// Replacing the array goes through SetPropertyValue, so a bound chart receives the new axes.
    /// Changing a property on an existing Axis does not pass through this setter.
    /// </summary>
    public Axis[] XAxes
    {
        get { return xAxes; }
        set { SetPropertyValue(ref xAxes, value, true, nameof(XAxes)); }
    }

    /// <summary>
    /// Any replacement array must hold at least four axes in the same order, because the series
    /// point into it by indices 0 to 3.
    /// </summary>
    public Axis[] YAxes
    {
        get { return yAxes; }
        set { SetPropertyValue(ref yAxes, value, true, nameof(YAxes)); }
    }
}

}
