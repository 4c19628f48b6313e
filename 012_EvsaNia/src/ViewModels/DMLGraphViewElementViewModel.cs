/*
 * Holds the chart state for one monitored parameter: a single line series fed from a public
 * collection of doubles, plus X and Y axis arrays that the view binds to. The constructor takes
 * the axis limits and sample rate from the monitoring settings of the grid view model found
 * through the service locator. It then follows that settings object's property changes. Each
 * change to the value collection re-centres the Y axis on the most recent value. Axes are never
 * edited in place; new Axis arrays are assigned through the XAxes and YAxes setters, so each
 * replacement raises a change notification.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using Common;
using Common.Models;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Events;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using Applications.Core;
using Applications.Core.Presentation.Behaviors;
using SkiaSharp;

namespace EvsaNia.ViewModels
{
    public class DMLGraphViewElementViewModel : ViewModel, IDragableItem
    {
        private int maxLimitXAxis;
        public int MaxLimitXAxis
        {
            get { return maxLimitXAxis; }
            // Each assignment rebuilds the X axis. A positive limit pins the range to 0..limit,
            // while zero or a negative value leaves MinLimit and MaxLimit unset so the chart sizes
            // the axis itself. The value is stored and announced directly rather than through
            // SetPropertyValue, so the axis is rebuilt and the notification fires even when the
            // same number is assigned again. ObservableValues_CollectionChanged also reads this
            // value for the height of the Y range.
            set
            {
                maxLimitXAxis = value;


                if (maxLimitXAxis > 0)
                {
                    XAxes = new Axis[]
                    {
                        new Axis
                        {
                            NameTextSize = 10,
                            TextSize = 10,
                            NamePaint = new SolidColorPaint(SKColors.White),
                            LabelsPaint = new SolidColorPaint(SKColors.White),
                            ShowSeparatorLines = true,
                            SeparatorsPaint = new SolidColorPaint(SKColors.White),
                            ZeroPaint = new SolidColorPaint(SKColors.White)
                            {
                                StrokeThickness = 2,
                            },
                            MaxLimit = maxLimitXAxis,
                            MinLimit = 0,
                        }
                    };
                }
                else
                {
                    XAxes = new Axis[]
                    {
                        new Axis
                        {
                            NameTextSize = 10,
                            TextSize = 10,
                            NamePaint = new SolidColorPaint(SKColors.White),
                            LabelsPaint = new SolidColorPaint(SKColors.White),
                            ShowSeparatorLines = true,
                            SeparatorsPaint = new SolidColorPaint(SKColors.White),
                            ZeroPaint = new SolidColorPaint(SKColors.White)
                            {
                                StrokeThickness = 2,
                            },
                        }
                    };
                }

                NotifyPropertyChanged("MaxLimitXAxis");
            }
        }
        private int maxLimitYAxis;
        public int MaxLimitYAxis
        {
            get { return maxLimitYAxis; }
            set
            {                
                SetPropertyValue<int>(ref maxLimitYAxis, value, true, "MaxLimitYAxis", false);
            }
        }
        private int sampleRate;

        public int SampleRate
        {
            get { return sampleRate; }
            set
            {
                SetPropertyValue<int>(ref sampleRate, value, true, "SampleRate", false);
            }
        }


        /// <summary>
        /// Holds the values plotted by the line series and is the same instance as the series'
        /// Values. Adding a number therefore both draws a point and runs
        /// ObservableValues_CollectionChanged.
        /// </summary>
        public readonly ObservableCollection<double> observableValues;
        public ObservableCollection<ISeries> Series { get; set; }
        private string title;

        public string Title
        {
            get { return title; }
            set
            {
                SetPropertyValue<string>(ref title, value, true, "Title", false);
            }
        }

        private Axis[] xAxes;
        public Axis[] XAxes
        {
            get { return xAxes; }
            set
            {
                SetPropertyValue<Axis[]>(ref xAxes, value, true, "XAxes", false);
            }
        }
        private Axis[] yAxes;
        private DMLGridViewModel dMLGridViewVM;

        public Axis[] YAxes
        {
            get { return yAxes; }
            set
            {
                SetPropertyValue<Axis[]>(ref yAxes, value, true, "YAxes", false);
            }
        }

        public DMLParameterViewModel GraphParameter { get; set; }

        /// <summary>
        /// Text shown for IDragableItem; it reads the backing field, so it always matches Title.
        /// </summary>
        public string DragableItemDisplayText => title;

        private string _className = "DMLGraphViewElementViewModel";

        public DMLGraphViewElementViewModel(DMLParameterViewModel parameter)
        {
            string mName = "DMLGraphViewElementViewModel";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.METHOD_ARGS))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = "parameter", Value = parameter, Type = "DMLParameterViewModel"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.METHOD_ARGS, "Entered ", _className, mName, arguments), LogLevel.METHOD_ARGS);
            }

            this.GraphParameter = parameter;

            // Resolves the grid view model with an empty key. Its MonitoringSettings supplies the
            // axis limits and sample rate copied below.
            dMLGridViewVM = ApplicationContext.ServiceLocator.GetInstance<DMLGridViewModel>(string.Empty);

            MaxLimitYAxis = dMLGridViewVM.MonitoringSettings.MaxLimitYAxis;
            MaxLimitXAxis = dMLGridViewVM.MonitoringSettings.MaxLimitXAxis;
            SampleRate = Convert.ToInt32(dMLGridViewVM.MonitoringSettings.SampleRate);
            // Subscribing after the initial copy means later setting changes reach
            // MonitoringSetting_Changed. Nothing in this class detaches the handler, so the
            // settings object keeps a reference to this view model through it.
            dMLGridViewVM.MonitoringSettings.PropertyChanged += MonitoringSetting_Changed;

            Title = parameter.Name;

            observableValues = new ObservableCollection<double>();

            // One line series with no area fill, straight segments (LineSmoothness 0) and small
            // point markers.
            Series = new ObservableCollection<ISeries>
            {
                new LineSeries<double>
                {
                    Values = observableValues,
                    Stroke = new SolidColorPaint(SKColors.White) { StrokeThickness = 1 },
                    Fill = null,
                    GeometrySize = 3,
                    GeometryFill = new SolidColorPaint(SKColors.AliceBlue),
                    GeometryStroke = new SolidColorPaint(SKColors.Gray) { StrokeThickness = 1 },
                    LineSmoothness = 0
                }
            };

            observableValues.CollectionChanged += ObservableValues_CollectionChanged;
            // Builds the same X axis the MaxLimitXAxis setter produced during the assignment
            // above, with the positive-limit check written inline. Null limits leave the range to
            // the chart.
            XAxes = new Axis[]
            {
                new Axis
                {
                    NameTextSize = 10,
                    TextSize = 10,
                    NamePaint = new SolidColorPaint(SKColors.White),
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    ShowSeparatorLines = true,
                    SeparatorsPaint = new SolidColorPaint(SKColors.White),
                    ZeroPaint = new SolidColorPaint(SKColors.White)
                    {
                        StrokeThickness = 2,
                    },
                    MaxLimit = MaxLimitXAxis > 0 ? MaxLimitXAxis : (double?)null,
                    MinLimit = MaxLimitXAxis > 0 ? 0 : (double?)null,
                }
            };

            // The initial Y axis is fixed at 0..50 and titled with the parameter unit. It stays
            // until the first value arrives and the collection handler replaces it. The labeler
            // formats ticks with N0: no decimal places, group separators by culture.
            YAxes = new Axis[]
            {
                new Axis
                {
                    Name = parameter.Unit,
                    NameTextSize = 10,
                    TextSize = 10,
                    NamePaint = new SolidColorPaint(SKColors.White),
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    ShowSeparatorLines =  false,
                    SeparatorsPaint = new SolidColorPaint(SKColors.White),
                    ZeroPaint = new SolidColorPaint(SKColors.White)
                    {
                        StrokeThickness = 2
                    },
                    MaxLimit = 50,
                    MinLimit = 0,
                    Labeler = value => value.ToString("N0")
                }
            };
            // The exit line is written without the CanLogMsg check; the level is passed to
            // WriteLine instead.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.METHOD_ARGS, "Exiting ", _className, mName), LogLevel.METHOD_ARGS);
        }

        private void ObservableValues_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            string mName = "ObservableValues_CollectionChanged";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.METHOD_ARGS))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = "sender", Value = sender, Type = "object"},
                    new Argument() { Name = "e", Value = e, Type = "NotifyCollectionChangedEventArgs"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.METHOD_ARGS, "Entered ", _className, mName, arguments), LogLevel.METHOD_ARGS);
            }

            // Runs for every kind of collection change, including removals. A removal or reset
            // that empties the collection skips the update, so the previous Y range stays.
            if (observableValues != null && observableValues.Any())
            {
                // The newest value becomes the centre of the Y range.
                double middleXValue = observableValues.Last();

                // MaxLimitXAxis / 2 is integer division, so an odd width loses one. With a last
                // value of 20 and MaxLimitXAxis 7, the range is 17..23. The local maxXAxis holds
                // the lower bound and minXAxis the upper, and they go to MinLimit and MaxLimit
                // accordingly. If MaxLimitXAxis is 0, both bounds equal the latest value.
                double maxXAxis = middleXValue - MaxLimitXAxis / 2;
                double minXAxis = middleXValue + MaxLimitXAxis / 2;
                YAxes = new Axis[]
                {
                new Axis
                {
                    // The title is rebuilt from GraphParameter.Unit, so it follows whichever
                    // parameter is currently assigned to GraphParameter.
                    Name = GraphParameter.Unit,
                    NameTextSize = 10,
                    TextSize = 10,
                    NamePaint = new SolidColorPaint(SKColors.White),
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    ShowSeparatorLines =  false,
                    SeparatorsPaint = new SolidColorPaint(SKColors.White),
                    ZeroPaint = new SolidColorPaint(SKColors.White)
                    {
                        StrokeThickness = 2
                    },
                    MaxLimit = minXAxis,
                    MinLimit = maxXAxis,
                    Labeler = value => value.ToString("N0")
                }
                };
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.METHOD_ARGS, "Exiting ", _className, mName), LogLevel.METHOD_ARGS);
        }

        /// <summary>
        /// Routes settings changes by property name; any other property name is ignored. The sender
        /// is cast to MonitoringSettings, which holds because the constructor attaches this handler
        /// only to the grid view model's MonitoringSettings.
        /// </summary>
        private void MonitoringSetting_Changed(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            string mName = "MonitoringSetting_Changed";
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.METHOD_ARGS))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument() { Name = "sender", Value = sender, Type = "object"},
                    new Argument() { Name = "e", Value = e, Type = "PropertyChangedEventArgs"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.METHOD_ARGS, "Entered ", _className, mName, arguments), LogLevel.METHOD_ARGS);
            }

            if (e.PropertyName == "MaxLimitXAxis")
            {
                // Assigning through the property setter rebuilds the X axis and raises its
                // notifications, so the view picks up the new range.
                MaxLimitXAxis = ((MonitoringSettings)sender).MaxLimitXAxis;
            }
            else if(e.PropertyName == "MaxLimitYAxis")
            {
                MaxLimitYAxis = ((MonitoringSettings)sender).MaxLimitYAxis;
            }
            else if (e.PropertyName == "SampleRate")
            {
                // The same conversion as in the constructor is used, so a value set later is
                // stored the same way as the initial one.
                SampleRate = Convert.ToInt32(((MonitoringSettings)sender).SampleRate);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.METHOD_ARGS, "Exiting ", _className, mName), LogLevel.METHOD_ARGS);
        }
    }
}
