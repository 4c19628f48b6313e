/*
 * Switches one histogram between a main view and a graphs view inside a single display container,
 * with one of the two active at a time. The constructor builds both child view models over the
 * same histogram data and gives each a command that calls SetActiveItem. Each command's
 * OverrideParameter is then set to the other child. The main view starts as the active item.
 * SetActiveItem accepts only the two children as targets, so any other parameter leaves the active
 * view unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Applications.Core;

using BMSServices.Services.Features.DTSF;

using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model that handles BP97 Histogram.
    /// </summary>
    public class BP97HistogramViewModel : DisplayElementsContainerViewModel<DisplayElementViewModel>
    {
        #region Private Fields
        /// <summary>
        /// Both children are created once in the constructor and kept, so switching reuses the same
        /// instances and does not rebuild them.
        /// </summary>
        private BP97HistogramMainViewModel _histogramMainViewModel;
        private BP97HistogramGraphsViewModel _histogramGraphsViewModel;
        #endregion
        #region Public Properties

        /// <summary>
        /// Gets the Histogram data.
        /// </summary>
        public BP97Histogram Data { get; private set; }
        #endregion

        #region Private Fields

        private string _className = "BP97HistogramViewModel";

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor that accepts Histogram data.
        /// </summary>
        /// <param name="histogram">Histogram data</param>
        public BP97HistogramViewModel(BP97Histogram histogram)
        {
            string functionName = "BP97HistogramViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Max))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = nameof(histogram), Value = histogram, Type = "BP97Histogram" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Entered ", _className, functionName, arguments), LogLevel.Max);
            }

            Data = histogram;

            // The two commands share one handler. They differ only in the OverrideParameter given
            // to each after both children exist.
            ParameterizedRelayCommand<object> showMainViewCommand = new ParameterizedRelayCommand<object>(SetActiveItem);
            ParameterizedRelayCommand<object> showGraphsViewCommand = new ParameterizedRelayCommand<object>(SetActiveItem);

            // The commands have to exist before the children, because each child takes its switch
            // command in its constructor.
            _histogramGraphsViewModel = new BP97HistogramGraphsViewModel(histogram, showMainViewCommand);
            _histogramMainViewModel = new BP97HistogramMainViewModel(histogram, showGraphsViewCommand);

            // The main view model executes its switch command with a null parameter, and
            // SetActiveItem ignores anything but the two children. The switch therefore relies on
            // this override to name the target child.
            showGraphsViewCommand.OverrideParameter = _histogramGraphsViewModel;
            showMainViewCommand.OverrideParameter = _histogramMainViewModel;
            // The main view is the first one shown, and the graphs view gets no items until it
            // becomes active and selected.
            base.ActiveItem = _histogramMainViewModel;

            ViewModelType = "BP97HistogramViewModel";

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Exiting ", _className, functionName), LogLevel.Max);
        }
        #endregion

        /// <summary>
        /// Sets ActiveItem to the requested child. The parameter is compared by reference against
        /// the two stored children, so another object or null is ignored and only logged.
        /// </summary>
        private void SetActiveItem(object commandParameter)
        {
            string functionName = "SetActiveItem";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Max))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = nameof(commandParameter), Value = commandParameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Entered ", _className, functionName, arguments), LogLevel.Max);
            }

            if (commandParameter == _histogramMainViewModel || commandParameter == _histogramGraphsViewModel)
            {
                ActiveItem = commandParameter as DisplayElementViewModel;
            }

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Exiting ", _className, functionName), LogLevel.Max);
        }
    }
}
