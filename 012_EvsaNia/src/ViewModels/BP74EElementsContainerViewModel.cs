/*
 * Hosts the sections of one feature as a container of view models, reading the feature's state on
 * a worker thread the first time it is selected. A successful read either shows an
 * unsupported-feature dialog for four listed feature Ids, or builds one section view model per
 * section on the dispatcher and activates the first. Once the state has been read, selecting the
 * container starts the feature service and deselecting stops it. Reset clears the sections and the
 * active item without touching the stored feature or the flags.
 */
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;
using BraviMex.Services.Feature;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents container view model for manages Diagnostic features
    /// </summary>
    public class BP74EElementsContainerViewModel : DisplayElementsContainerViewModel<DisplayElementViewModel>
    {
        private IDialogService _dialogService = null;

        private string _className = "BP74EElementsContainerViewModel";

        /// <summary>
        /// With a null service, selection changes only call the base class and log; no read, start
        /// or stop is attempted.
        /// </summary>
        private IBP74EFeatureService FeatureService { get; set; }

        /// <summary>
        /// These flags make the initial read run once per instance; a null read leaves
        /// _isInitialized false so the next selection retries.
        /// </summary>
        private bool _isInitialized = false;
        private bool _isInitializing = false;
        /// <summary>
        /// Volatile because the worker thread reads it after the read finishes, to decide whether
        /// the container is still selected.
        /// </summary>
        private volatile bool _isSelected = false;

        /// <summary>
        /// Written by the worker thread from ReadInitialState, possibly as null, and read by Load
        /// on the dispatcher.
        /// </summary>
        public BP74EFeature InternalFeature { get; private set; }

        /// <summary>
        /// Initializes an instance of BP74EElementsContainerViewModel
        /// </summary>
        public BP74EElementsContainerViewModel(IBP74EFeatureService featureService)
        {
            FeatureService = featureService;
            ViewModelType = nameof(BP74EElementsContainerViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, ViewModelType), LogLevel.DEBUG);

            // Get instance of dialog service to display dialogs.
            IDialogService dialogService;
            if (ApplicationContext.ServiceLocator.TryGetInstance(out dialogService))
            {
                _dialogService = dialogService;
            }
            else
            {
                _dialogService = new ZenvivanDialogService();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, ViewModelType), LogLevel.DEBUG);
        }

        
        public void Load()
        {
            string functionName = nameof(Load);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName), LogLevel.DEBUG);

            // Load is called from a Task.Run thread, so the changes to Items and ActiveItem are
            // marshalled onto the dispatcher.
            ActiveDispatcher.Invoke(() => {
                // Creating container with common view model instances to be added once this feature is loaded.
                Items.Clear();


                // With no feature, a null section list or zero sections, Items is left empty and
                // ActiveItem is not changed.
                if ((InternalFeature != null) && (InternalFeature.Sections != null) && (0 < InternalFeature.Sections.Count))
                {
                    foreach (BP74EFeatureSection section in InternalFeature.Sections)
                    {
                        BP74EDisplaySectionViewModel displaySection = new BP74EDisplaySectionViewModel(section, section.DisplayOrder);
                        // Each section is loaded before it is added to Items.
                        displaySection.Load();
                        Items.Add(displaySection);
                    }
                        
                    // The first section in the feature's order becomes active; for example, with
                    // sections A then B, A is activated regardless of their DisplayOrder values.
                    ActiveItem = Items[0];
                }
            });

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = nameof(OnIsSelectedChanged);

            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.DEBUG))
            {
                List<Argument> functionParams = new List<Argument>
                {
                    new Argument()
                    {
                        Name = nameof(currentIsSelectedValue),
                        Value = currentIsSelectedValue,
                        Type = "bool"
                    }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName, functionParams), LogLevel.DEBUG);
            }

            base.OnIsSelectedChanged(currentIsSelectedValue);
            // Stored before the work below, so that a worker started earlier sees the latest
            // selection when it decides whether to start the feature.
            _isSelected = currentIsSelectedValue;

            // On Feature selected or not
            if (FeatureService != null)
            {
                if (currentIsSelectedValue)
                {
                    // The first selection starts the read; selecting again while it runs matches
                    // neither branch and does nothing, and after a completed read a selection only
                    // restarts the feature.
                    if (!_isInitialized && !_isInitializing)
                    {
                        _isInitializing = true;
                        Task.Run(() =>
                        {
                          try
                          {
                            if (FeatureService != null)
                            {
                                // Overwritten even with null; in that case nothing is built and
                                // the flag stays false.
                                InternalFeature = FeatureService.ReadInitialState();
                                if( InternalFeature != null)
                                {
                                    // A restricted feature gets the dialog instead of sections but
                                    // still counts as initialized, so the dialog appears only on
                                    // the first successful read.
                                    if (IsFeatureRestricted(InternalFeature) == true)
                                    {
                                        ShowFeatureUnsupportedDialog();
                                    }
                                    else
                                    {
                                        // Creating container with common view model instances to be added once this feature is loaded.
                                        Load();
                                    }
                                    _isInitialized = true;
                                }
                            }

                            // StartFeature runs only once the state has been read and the feature
                            // is still selected; a null read skips it and leaves a retry for the next selection.
                            if (_isInitialized && _isSelected)
                            {
                                FeatureService.StartFeature();
                            }
                          }
                          catch (Exception e)
                          {
                              // Exceptions from the read, the dialog, Load or StartFeature are
                              // logged at ERROR; if one is thrown before _isInitialized was set,
                              // the next selection retries.
                              MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessages.FUNCTION_EXCEPTION, _className, functionName, null, null, e), LogLevel.ERROR);
                          }
                          finally
                          {
                              // Cleared in every path, so that a failed or null read does not
                              // block later attempts.
                              _isInitializing = false;
                          }

                            return true;
                        });
                    }
                    else if (_isInitialized)
                    {
                        // A loaded tab selected again restarts the monitoring its deselection
                        // stopped.
                        FeatureService.StartFeature();
                    }
                }
                else
                {
                    // Deselection stops the feature even if no read has completed.
                    FeatureService.StopFeature();
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Clears the built sections and the active item but leaves InternalFeature and
        /// _isInitialized as they are, so a later selection only restarts the feature; calling Load
        /// rebuilds from the stored feature.
        /// </summary>
        public void Reset()
        {
            string functionName = nameof(Reset);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName), LogLevel.DEBUG);

            Items.Clear();

            ActiveItem = null;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        private bool IsFeatureRestricted(BP74EFeature feature)
        {
            string functionName = nameof(IsFeatureRestricted);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName), LogLevel.DEBUG);

            // A null feature counts as restricted.
            bool result = feature == null;
            if (!result)
            {
                // The Id is compared against four fixed values with case-sensitive string
                // equality; any other Id, including null, falls to the default case and is not
                // restricted.
                switch (feature.Id)
                {
                    case "DL5_BL_UPDT":
                    case "DL5_FW_UPDT":
                    case "DL3_FW_UPDT":
                    case "DL6_FW_UPDT":
                        result = true;
                        break;
                    default:
                        result = false;
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName, null, new ReturnValue() { Type = "bool", Value = result }), LogLevel.DEBUG);
            return result;
        }

        private void ShowFeatureUnsupportedDialog()
        {
            string functionName = nameof(ShowFeatureUnsupportedDialog);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName), LogLevel.DEBUG);

            // Fallback text, used unless the application resources hold a string under
            // BP74E_REFLASH_NOT_AVAILABLE.
            string message = "Reflash feature is currently disabled. Please contact Technical Support for assistance.\r\n\r\n\r\n" +
                             "Contact us at 1-800-555-0100\r\nEmail us at support@servicetools.example";
            try
            {
                // An absent or non-string resource gives null from the as cast and keeps the
                // fallback; an exception, such as when there is no current application, is logged
                // and the fallback is kept as well.
                message = (System.Windows.Application.Current.Resources["BP74E_REFLASH_NOT_AVAILABLE"] as string) ?? message;
            }
            catch (Exception e)
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, LogMessages.FUNCTION_EXCEPTION, _className, functionName, null, null, e), LogLevel.ERROR);
            }

            // The dialog's result is not read, so the outcome is the same whichever button is
            // pressed.
            DialogContext dialogContext = new DialogContext(message, MessageType.INFORMATION, ResultSelectionOptions.OkCancel, DialogResult.OK);

            IDialog reflashingUnavailableDialog = _dialogService.CreateDialog(dialogContext);
            reflashingUnavailableDialog.ShowDialog();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }
    }
}
