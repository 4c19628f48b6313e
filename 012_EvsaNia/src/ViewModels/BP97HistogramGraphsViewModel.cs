/*
 * Shows a histogram's graph images in a paginated container and offers a command back to the main
 * histogram view. The constructor only stores the data, wraps the parent's switch command and sets
 * up pagination. The image items are built when the view becomes selected, one BP97GraphViewModel
 * per path in Data.GraphImagePaths. When the view is deselected, the items are cleared, so the
 * container is empty whenever the view is not selected. The parent creates this view model with
 * the command that makes the main view model active again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

using Applications.Core;

using BMSServices.Services.Features.DTSF;

using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model that handles BP97 Histogram's graphs.
    /// </summary>
    public class BP97HistogramGraphsViewModel : DisplayElementViewModel
    {
        #region Public Properties

        /// <summary>
        /// Gets the histogram's graph images.
        /// </summary>
        public ContainerViewModel<BP97GraphViewModel> Images
        {
            get;
            private set;
        } = new ContainerViewModel<BP97GraphViewModel>();

        /// <summary>
        /// Gets the Histogram data.
        /// </summary>
        public BP97Histogram Data { get; private set; }

        /// <summary>
        /// Gets the command that asks the parent to
        /// switch back to the histogram main view.
        /// </summary>
        public ICommand SwitchToMainViewCommand { get; private set; }
        #endregion

        #region Private Fields

        private string _className;

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor that accepts Histogram data.
        /// </summary>
        /// <param name="data">The histogram's data</param>
        /// <param name="switchToMainViewCommand">Command  that switches to main view</param>
        public BP97HistogramGraphsViewModel(BP97Histogram data, ParameterizedRelayCommand<object> switchToMainViewCommand)
        {
            string functionName = "BP97HistogramGraphsViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Max))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = nameof(data), Value = data, Type = "BP97Histogram" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Entered ", _className, functionName, arguments), LogLevel.Max);
            }

            // The same histogram object is shared with the sibling main view model, so graph paths
            // it produces are read here when this view is selected.
            Data = data;

            // With a null switch command, SwitchToMainViewCommand stays null and the view has no
            // command to bind to.
            if (switchToMainViewCommand != null)
            {
                // The parent's command is wrapped in a plain RelayCommand that forwards both
                // Execute and CanExecute to it.
                SwitchToMainViewCommand = new RelayCommand(switchToMainViewCommand.Execute, switchToMainViewCommand.CanExecute);
            }

            ViewModelType = "BP97HistogramGraphsViewModel";

            // Pages hold two images each, and this setting also applies when pagination is
            // switched back on after items are added or cleared.
            Images.ItemsPerPage = 2;
            Images.IsPaginated = true;
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Exiting ", _className, functionName), LogLevel.Max);
        }
        #endregion

        /// <inheritdoc/>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Max))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = nameof(currentIsSelectedValue), Value = currentIsSelectedValue, Type = "bool" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Entered ", _className, functionName, arguments), LogLevel.Max);
            }

            // The base handler runs first, and the images are then rebuilt or dropped to match the
            // new selection state.
            base.OnIsSelectedChanged(currentIsSelectedValue);

            if (currentIsSelectedValue)
            {
                // Without data or a path list, selecting adds nothing, and the view stays empty.
                if (Data != null
                    && Data.GraphImagePaths != null)
                {
                    // Pagination is turned off around the bulk add and turned back on once every
                    // path has become an item.
                    Images.IsPaginated = false;

                    foreach (string path in Data.GraphImagePaths)
                    {
                        Images.Items.Add(new BP97GraphViewModel(path));
                    }

                    Images.IsPaginated = true;
                }
            }
            else
            {
                // Deselecting empties the container, so the next selection adds each image again
                // from the current path list and does not keep stale items.
                Images.IsPaginated = false;
                Images.Items.Clear();
                Images.IsPaginated = true;
            }

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Exiting ", _className, functionName), LogLevel.Max);
        }
    }
}
