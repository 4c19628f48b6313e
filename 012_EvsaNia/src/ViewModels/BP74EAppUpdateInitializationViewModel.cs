/*
 * Backs an update step that offers one command asking the update service to reboot its target node
 * into the bootloader. The command is enabled only while the service exists, no operation is
 * running, a target is set and that target is not already in bootloader mode, and execution checks
 * this again. When the view becomes selected, a confirmation text is pushed into BootMessage,
 * chosen by whether the PMU or the BMC node is selected.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Applications.Core;
using Applications.Core.DataModel;
using BraviMex.Services.Feature;
using BraviMex.Models;
using Common;
using Common.Models;
using Common.Exceptions;

namespace EvsaNia.ViewModels
{
    public class BP74EAppUpdateInitializationViewModel : DisplayElementViewModel
    {
        #region Fields
        private IDL5FWUpdateService _bp74EAppReflashService = null;
        /// <summary>
        /// Set only when the given feature is a BP74EFWUpdateFeature; any other feature leaves it
        /// null.
        /// </summary>
        private BP74EFWUpdateFeature _bp74EAppReflashFeature = null;
        private string _className = "BP74EAppUpdateInitializationViewModel";
        #endregion

        #region Properties
        public ProgressMessage BootMessage { get; private set; }
        #endregion

        #region Commands
        public ICommand RebootIntoBootloaderCommand { get; private set; }
        #endregion

        #region Constructor
        public BP74EAppUpdateInitializationViewModel(BP74EFeature feature, IDL5FWUpdateService dL5FWUpdateService)
        {
            ViewModelType = "BP74EAppUpdateInitializationViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<Argument> argumentList = new List<Argument>() { new Argument { Name = "feature", Value = feature, Type = "BP74EFeature" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, ViewModelType, argumentList));
            }
            _bp74EAppReflashService = dL5FWUpdateService;
            if (feature is BP74EFWUpdateFeature)
            {
                _bp74EAppReflashFeature = (BP74EFWUpdateFeature)feature;
            }

            RebootIntoBootloaderCommand = new RelayCommand(Execute_RebootIntoBootloaderCommand, CanExecute_RebootIntoBootloaderCommand);
            // Starts empty and is filled only when the view becomes selected with a target
            // present.
            BootMessage = new ProgressMessage(string.Empty);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, ViewModelType));
        }

        private bool CanExecute_RebootIntoBootloaderCommand(object commandParameter)
        {
            // The && chain short-circuits, so the service and target are null-checked before
            // Target is cast to BP74ENode, and the target must be of that type. The command is
            // disabled while an operation is running or once the node already runs in bootloader
            // mode.
            return _bp74EAppReflashService != null && !_bp74EAppReflashService.IsOperationInProgress && _bp74EAppReflashService.Target is not null && NodeExecutionMode.Bootloader != ((BP74ENode)_bp74EAppReflashService.Target).ExecutionMode;
        }

        private async void Execute_RebootIntoBootloaderCommand(object commandParameter)
        {
            string functionName = "Execute_RebootIntoBootloaderCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<Argument> argumentList = new List<Argument> { new Argument { Name = "commandParameter", Value = commandParameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, argumentList));
            }

            // Enablement is checked again because the command can be executed directly, without
            // CanExecute being consulted. The Exiting log is written only after the awaited reboot
            // completes.
            if (CanExecute_RebootIntoBootloaderCommand(commandParameter))
            {
               await _bp74EAppReflashService.RebootIntoBootloaderAsync();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName));
        }
        #endregion

        #region Methods
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            string functionName = "OnIsSelectedChanged";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.FINE))
            {
                List<Argument> argumentList = new List<Argument> { new Argument { Name = "currentIsSelectedValue", Value = currentIsSelectedValue, Type = "bool" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Entered ", _className, functionName, argumentList));
            }

            base.OnIsSelectedChanged(currentIsSelectedValue);
            // Only a selection, not a deselection, with a service and target present refreshes the
            // message.
            if (currentIsSelectedValue && _bp74EAppReflashService != null && _bp74EAppReflashService.Target is not null)
            {
                string rebootMessage = string.Empty;
                // PMU is checked before BMC, so if both are selected the PMU text is used. If
                // neither is, the message stays empty and the update clears any previous text.
                if (NodeSelectionMode.Selected == _bp74EAppReflashService.PMUSelectionMode)
                {
                    // The key itself is kept as the text only when the resource lookup throws. A
                    // lookup that returns a non-string gives null through the as cast.
                    rebootMessage = "PMU_REBOOT_CNF_MSG";
                    try
                    {
                        rebootMessage = Application.Current.Resources["PMU_REBOOT_CNF_MSG"] as string;
                    }
                    catch
                    {
                    }
                }
                else if (NodeSelectionMode.Selected == _bp74EAppReflashService.BMCSelectionMode)
                {
                    rebootMessage = "BMC_REBOOT_CNF_MSG";
                    try
                    {
                        rebootMessage = Application.Current.Resources["BMC_REBOOT_CNF_MSG"] as string;
                    }
                    catch
                    {
                    }
                }
                BootMessage.Update(0, rebootMessage);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.FINE, "Exiting ", _className, functionName));
        }
        #endregion
    }
}
