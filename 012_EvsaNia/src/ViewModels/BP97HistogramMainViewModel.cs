using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using EltaNia.Models.Feature.DTSF;

using Applications.Core;
using Applications.Core.Presentation.Behaviors;

using BMSServices.Services.Features.DTSF;

using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model that handles BP97 Histogram's main view.
    /// </summary>
    public class BP97HistogramMainViewModel : DisplayElementViewModel
    {
        #region Private Fields

        /// <summary>
        /// Never assigned here, so log messages from this class carry a null class name.
        /// </summary>
        private string _className;
        private IDialogService _dialogService;
        private ParameterizedRelayCommand<object> _switchToGraphsViewCommand;
        private bool _isGraphGenerationInProgress;
        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the Histogram data.
        /// </summary>
        public BP97Histogram Data { get; private set; }

        /// <summary>
        /// Gets or sets the histogram data grid columns metadata information.
        /// </summary>
        public SortedList<int, DynamicDataGridColumnMetadata> ColumnsMetadata { get; private set; }

        /// <summary>
        /// Gets the command that switches to the graphs view.
        /// </summary>
        public ICommand SwitchToGraphsViewCommand { get; private set; }

        /// <summary>
        /// Gets the command to read usage data.
        /// </summary>
        public ICommand UsageReadCommand { get; private set; }

        /// <summary>
        /// Gets the command to write usage data.
        /// </summary>
        public ICommand UsageWriteCommand { get; private set; }

        /// <summary>
        /// Gets the command to load usage data.
        /// </summary>
        public ICommand UsageLoadCommand { get; private set; }

        /// <summary>
        /// Gets the command to save usage data.
        /// </summary>
        public ICommand UsageSaveCommand { get; private set; }

        /// <summary>
        /// Gets the command to read contactor  data.
        /// </summary>
        public ICommand ContactorReadCommand { get; private set; }

        /// <summary>
        /// Gets the command to save contactor data.
        /// </summary>
        public ICommand ContactorSaveCommand { get; private set; }

        /// <summary>
        /// Gets the command to reset contactor data.
        /// </summary>
        public ICommand ContactorResetCommand { get; private set; }

        #endregion

        /// <summary>
        /// Constructor that accepts Histogram data and the command that switches to the graphs view.
        /// </summary>
        public BP97HistogramMainViewModel(BP97Histogram data, ParameterizedRelayCommand<object> switchToGraphsViewCommand)
        {
            Data = data;
            _switchToGraphsViewCommand = switchToGraphsViewCommand;
            SwitchToGraphsViewCommand = new RelayCommand(Execute_SwitchToGraphsViewCommand, CanExecute_SwitchToGraphsViewCommand);
            UsageReadCommand = Wrap(data?.UsageReadCommand);
            UsageWriteCommand = Wrap(data?.UsageWriteCommand);
            UsageLoadCommand = Wrap(data?.UsageLoadCommand);
            UsageSaveCommand = Wrap(data?.UsageSaveCommand);
            ContactorReadCommand = Wrap(data?.ContactorReadCommand);
            ContactorSaveCommand = Wrap(data?.ContactorSaveCommand);
            ContactorResetCommand = Wrap(data?.ContactorResetCommand);
            // The grid's columns come from the histogram's column infos, keyed by display order.
            ColumnsMetadata = new SortedList<int, DynamicDataGridColumnMetadata>();
            foreach (DTSFGridColumnInfo column in data?.Columns ?? Enumerable.Empty<DTSFGridColumnInfo>())
            {
                ColumnsMetadata.Add(column.DisplayOrder, new DynamicDataGridColumnMetadata<string>(column.Name, column.BindingPropertyName) { ColumnDisplayOrder = column.DisplayOrder, ColumnBindingPropertyName = column.BindingPropertyName, ColumnHeader = column.Name });
            }
            ViewModelType = "BP97HistogramMainViewModel";
        }

        private static ICommand Wrap(IRelayCommand<object> command) => command == null ? null : new RelayCommand(command.Execute, command.CanExecute);

        #region Private Methods

        /// <summary>
        /// Determines whether the calling command can be executed or not.
        /// </summary>
        /// <param name="commandParameter">Command parameter</param>
        /// <returns>True if command can be executed; otherwise False.</returns>
        private bool CanExecute_SwitchToGraphsViewCommand(object commandParameter)
        {
            // The graphs view can be opened only when a selected row is named "2D" or "3D" and no
            // graph generation is running; with no selected rows it stays disabled.
            if (_switchToGraphsViewCommand != null
                && Data != null)
            {
                if (Data.SelectedRows.Count > 0)
                {
                    if (Data.SelectedRows.Any((x) =>
                    {
                        if (x is GridItem item)
                        {
                            if (item.Name == "2D" || item.Name == "3D")
                            {
                                return true;
                            }
                        }

                        return false;
                    }))
                    {
                        // Blocks a second request while graphs are still being produced.
                        return !_isGraphGenerationInProgress;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Executes the calling command.
        /// </summary>
        /// <param name="commandParameter">Command parameter</param>
        private async void Execute_SwitchToGraphsViewCommand(object commandParameter)
        {
            string functionName = "Execute_SwitchToGraphsViewCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Max))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){ Name = nameof(commandParameter), Value = commandParameter, Type = "object" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Entered ", _className, functionName, arguments), LogLevel.Max);
            }

            // Graph loading runs on a worker thread so the UI stays responsive; a failure is
            // logged and swallowed, and the view still switches, showing whatever images exist.
            _isGraphGenerationInProgress = true;
            await Task.Run(() =>
            {
                try
                {
                    // Data is not null-checked here; CanExecute requires it, but a direct Execute
                    // with null Data throws inside the task, where the catch logs it.
                    if (Data.LoadGraphsCommand != null)
                    {
                        Data.LoadGraphsCommand.Execute(null);
                    }
                }
                catch (Exception e)
                {
                    MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Error, "Exception occurred ", _className, functionName, exception: e), LogLevel.Error);
                }

                return true;
            });
            _isGraphGenerationInProgress = false;

            // Runs after the await, back on the calling (UI) context, so the view switch happens
            // only once loading has finished or failed.
            if (_switchToGraphsViewCommand != null)
            {
                _switchToGraphsViewCommand.Execute(null);
            }

            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.Max, "Exiting ", _className, functionName), LogLevel.Max);
        }
        #endregion
    }
}
