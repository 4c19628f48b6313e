/*
 * Drives a live line chart from a graph row description. The constructor builds one X axis and one
 * Y axis from the row's X_AXIS and Y_AXIS entries, then adds a line series and a legend entry for
 * each configured series, tagging each series with its parameter. A dispatcher timer then ticks
 * every 0.1 seconds. On each tick it reads every parameter's DisplayValue, parses it to a double,
 * appends it to that series' values and updates the matching legend text. After each append,
 * ScaleAxes may slide the X window and widen the Y range. Series values, series and legends are
 * linked only by the series title, so SeriesItem keys, series Name and LedgendName must match.
 */
using FendeDex.Models;
using Applications.Core;
using BaseServices.Models;
using Common;
using Common.Models;
using LiveChartsCore;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.VisualElements;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;

namespace EvsaNia.ViewModels
{
    public class GraphViewModel
    {
        #region Private Fields
        /// <summary>
        /// Passed to the log message builder so entry and exit lines name this class.
        /// </summary>
        private string _className = "GraphViewModel";
        private List<IParameter> parameters;
        DispatcherTimer _seriesUpdateDispatcherTimer = new DispatcherTimer();
        private ObservableCollection<ISeries> series;
        private ObservableCollection<LedgendViewModel> ledgends;
        /// <summary>
        /// Maps each series title to the collection bound as that series' Values, so adding a
        /// double here is how a point reaches the chart.
        /// </summary>
        private Dictionary<string, ObservableCollection<double>> SeriesItem = new Dictionary<string, ObservableCollection<double>>();
        private string headerText;
        #endregion

        #region Constructor
        public GraphViewModel(GalrotecGraphRow galrotecGraphRow)
        {
            string methodName = "GraphViewModel";
            // The argument list is built only when verbose logging is enabled, so it costs nothing
            // at other levels.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_LVL))
            {
                List<Argument> argList = new List<Argument>
               {
                       new Argument{Name ="galrotecGraphRow", Value = galrotecGraphRow, Type = "GalrotecGraphRow"},
               };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Entered ", _className, methodName, argList), LogLevel.VERBOSE_LVL);
            }

            parameters = new List<IParameter>();
            series = new ObservableCollection<ISeries>();
            ledgends = new ObservableCollection<LedgendViewModel>();
            headerText = galrotecGraphRow.Title;
            // Axes are found by fixed Ids, and their fields are read below with no null check, so
            // the row must contain both an X_AXIS and a Y_AXIS entry.
            GraphAxis axesVlaues = galrotecGraphRow.GraphAxis.FirstOrDefault(x => x.Id == "X_AXIS");
            GraphAxis yaxesVlaues = galrotecGraphRow.GraphAxis.FirstOrDefault(x => x.Id == "Y_AXIS");
            SetXAxis(axesVlaues.Title, axesVlaues.Min, axesVlaues.Max, axesVlaues.MinIntervalLength);
            SetYAxis(yaxesVlaues.Title, yaxesVlaues.Min, yaxesVlaues.Max, yaxesVlaues.MinIntervalLength);
            foreach (var item in galrotecGraphRow.GraphSeries)
            {
                // The TryParse result is not checked; on failure skColor keeps the default SKColor
                // value. The raw color string is still passed on, and only the legend uses it.
                SKColor.TryParse(item.Color, out SKColor skColor);
                AddSeries(new SolidColorPaint(skColor, 2), item.Title, item.Color, item.Parameter);
            }
            // The timer starts only after every series exists, because each tick walks Series and
            // casts each entry and its Tag.
            _seriesUpdateDispatcherTimer.Tick += new EventHandler(DispatcherTimer_Tick);
            _seriesUpdateDispatcherTimer.Interval = TimeSpan.FromSeconds(.1);
            _seriesUpdateDispatcherTimer.Start();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Exiting ", _className, methodName), LogLevel.VERBOSE_LVL);
        }
        /// <summary>
        /// Runs on the dispatcher thread that created the timer. It passes each series' Name and
        /// its parameter's current text to AddSeriesValue, which finds the value collection by that
        /// name.
        /// </summary>
        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < series.Count; i++)
            {
                // Every series added by AddSeries is a LineSeries<double> whose Tag holds its
                // IParameter, which makes both casts hold.
                var parameter = ((LineSeries<double>)Series[i]).Tag;
                AddSeriesValue(Series[i].Name, ((IParameter)parameter).DisplayValue);
            }
        }
        #endregion

        #region Public Properties
        public ObservableCollection<ISeries> Series
        {
            get
            {
                return series;
            }
        }
        public ObservableCollection<LedgendViewModel> Ledgends
        {
            get
            {
                return ledgends;
            }
        }
        /// <summary>
        /// Each array holds a single axis, replaced by SetXAxis or SetYAxis. ScaleAxes reads and
        /// changes element 0 in place.
        /// </summary>
        public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }
        public string HeaderText
        {
            get
            {
                return headerText;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates the value collection, registers it under the series name, and binds it to a line
        /// series with no point markers and no area fill. It also adds a legend entry, whose value
        /// shows "0" until the first tick.
        /// </summary>
        public void AddSeries(SolidColorPaint seriesStroke, string seriesName, string brushColor, IParameter parameter)
        {
            string methodName = "AddSeries";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_LVL))
            {
                List<Argument> argList = new List<Argument>
               {
                       new Argument{Name ="seriesStroke", Value = seriesStroke, Type = "SolidColorPaint"},
                       new Argument{Name ="seriesName", Value = seriesName, Type = "string"},
                       new Argument{Name ="brushColor", Value = brushColor, Type = "string"},
                       new Argument{Name ="parameter", Value = parameter, Type = "IParameter"},
               };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Entered ", _className, methodName, argList), LogLevel.VERBOSE_LVL);
            }


            // Dictionary.Add throws on a duplicate key, so each series title must be unique. A
            // repeated title stops here before its series or legend is added.
            SeriesItem.Add(seriesName, new ObservableCollection<double>());
            Series.Add(new LineSeries<double>()
            {
                Values = SeriesItem[seriesName],
                Stroke = seriesStroke,
                GeometryStroke = null,
                GeometryFill = null,
                Fill = null,
                Name = seriesName,
                Tag = parameter,
                LineSmoothness = 5,
            });
            ledgends.Add(new LedgendViewModel { LedgendName = seriesName, LedgendValue = "0", LedgendColor = brushColor });
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Exiting ", _className, methodName), LogLevel.VERBOSE_LVL);

        }
        public void SetXAxis(string axisName, double axesMinLimit, double axesMaxLimit, double axesInterval)
        {
            string methodName = "SetXAxis";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_LVL))
            {
                List<Argument> argList = new List<Argument>
               {
                       new Argument{Name ="axisName", Value = axisName, Type = "string"},
                       new Argument{Name ="axesMinLimit", Value = axesMinLimit, Type = "double"},
                       new Argument{Name ="axesMaxLimit", Value = axesMaxLimit, Type = "double"},
                       new Argument{Name ="axesInterval", Value = axesInterval, Type = "double"},
               };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Entered ", _className, methodName, argList), LogLevel.VERBOSE_LVL);
            }

            // The X step is fixed at 1. ScaleAxes uses this step as the amount the X window slides
            // per new point.
            XAxes = new Axis[]
            {
                new Axis{
                    Name = axisName,
                    NamePaint = new SolidColorPaint(SKColors.White),
                    NameTextSize = 15,
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    SeparatorsPaint = new SolidColorPaint{Color = SKColors.LightSlateGray,StrokeThickness = 1},
                    MinStep = 1,
                    MinLimit = axesMinLimit,
                    MaxLimit = axesMaxLimit,
                    TextSize = 12,
                    ShowSeparatorLines = true,
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Exiting ", _className, methodName), LogLevel.VERBOSE_LVL);
        }

        public void SetYAxis(string axisName, double axesMinLimit, double axesMaxLimit, double axesInterval)
        {
            string methodName = "SetYAxis";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.VERBOSE_LVL))
            {
                List<Argument> argList = new List<Argument>
               {
                       new Argument{Name ="axisName", Value = axisName, Type = "string"},
                       new Argument{Name ="axesMinLimit", Value = axesMinLimit, Type = "double"},
                       new Argument{Name ="axesMaxLimit", Value = axesMaxLimit, Type = "double"},
                       new Argument{Name ="axesInterval", Value = axesInterval, Type = "double"},
               };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Entered ", _className, methodName, argList), LogLevel.VERBOSE_LVL);
            }
            // Unlike the X axis, the Y step comes from axesInterval. ScaleAxes uses it as the
            // margin left beyond a new extreme value.
            YAxes = new Axis[]
            {
                new Axis{
                    Name = axisName,
                    NamePaint = new SolidColorPaint(SKColors.White),
                    NameTextSize = 15,
                    LabelsPaint = new SolidColorPaint(SKColors.White),
                    SeparatorsPaint = new SolidColorPaint{Color = SKColors.LightSlateGray,StrokeThickness = 1},
                    MinStep = axesInterval,
                    MinLimit = axesMinLimit,
                    MaxLimit = axesMaxLimit,
                    TextSize = 12,
                }
            };
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.VERBOSE_LVL, "Exiting ", _className, methodName), LogLevel.VERBOSE_LVL);
        }

        /// <summary>
        /// Add Value in the series list
        /// </summary>
        /// <param name="seriesName">name of the series</param>
        /// <param name="seriesVal">Value to add in the series</param>
        public void AddSeriesValue(string seriesName, string seriesVal)
        {
            // Starts at 0 so the legend shows "0" for an unknown series name. When the text does
            // not parse, TryParse also sets it to 0, and that 0 is added as a point.
            double parsedValue = 0;
            if (SeriesItem.ContainsKey(seriesName))
            {
                double.TryParse(seriesVal, out parsedValue);
                SeriesItem[seriesName].Add(parsedValue);
                // Called once per series per tick, after that series has gained its new point.
                ScaleAxes(parsedValue, SeriesItem[seriesName]);
            }
            // The legend is matched by name, taking the first match, and is updated even when no
            // value collection has that name.
            LedgendViewModel ledgend = ledgends.FirstOrDefault(x => x.LedgendName == seriesName);
            if (ledgend != null)
                ledgend.LedgendValue = parsedValue.ToString();
        }

        /// <summary>
        /// Increase x and y axes range
        /// </summary>
        /// <param name="seriesValue">New Value added in Series</param>
        /// <param name="destinationList">Series list Containing the Values</param>
        private void ScaleAxes(double seriesValue, ObservableCollection<double> destinationList)
        {
            // Checks every series against the current axes, not only the one that just gained a
            // point.
            if (Series != null)
            {
                foreach (var series in Series)
                {
                    // Reads the parameter's current DisplayValue again instead of the appended
                    // value. A series whose text does not parse leaves the axes unchanged.
                    bool isValueParsed = double.TryParse(((IParameter)(((LineSeries<double>)series).Tag)).DisplayValue, out double result);
                    if (isValueParsed)
                    {
                        // Nothing is rescaled, Y included, until a series holds at least as many
                        // points as the X maximum.
                        if (((ICollection<double>)series.Values).Count() >= XAxes[0].MaxLimit)
                        {
                            if (((ICollection<double>)series.Values).Count() >= XAxes[0].MaxLimit)
                            {
                                // Example: X runs 0 to 100 with step 1. Once a series reaches 100
                                // points, MaxLimit becomes 101 and MinLimit becomes 1. The visible
                                // window keeps its width of 100 and slides one point to the right.
                                XAxes[0].MaxLimit = ((ICollection<double>)series.Values).Count() + XAxes[0].MinStep;
                                XAxes[0].MinLimit = XAxes[0].MinLimit + XAxes[0].MinStep;
                            }
                            if (result > YAxes[0].MaxLimit)
                            {
                                // The Y range only grows. Example: step 5, maximum 100, value 103
                                // gives a new MaxLimit of 108.
                                YAxes[0].MaxLimit = result + YAxes[0].MinStep;
                            }
                            if (result < YAxes[0].MinLimit)
                            {
                                // Lowers the minimum the same way, leaving one step of margin
                                // below the new low value. Neither limit is ever pulled back.
                                YAxes[0].MinLimit = result - YAxes[0].MinStep;
                            }
                        }
                    }
                }
            }
        }
        #endregion

    }
    /// <summary>
    /// Backs one legend row. The name is a plain auto-property set once in AddSeries, while value
    /// and color go through the base class's SetPropertyValue.
    /// </summary>
    public class LedgendViewModel : ViewModel
    {
        private string ledgendValue;
        private string ledgendColor;
        public String LedgendName { get; set; }
        /// <summary>
        /// Holds the text of the last parsed double for this series, written on every timer tick.
        /// </summary>
        public String LedgendValue
        {
            get { return ledgendValue; }
            set { SetPropertyValue(ref ledgendValue, value); }
        }
        /// <summary>
        /// Holds the raw color string from the graph row, so it is set even when that string did
        /// not parse for the line stroke.
        /// </summary>
        public String LedgendColor
        {
            get { return ledgendColor; }
            set { SetPropertyValue(ref ledgendColor, value); }
        }
    }
}
