/*
 * Backs a bootloader reflash screen. The first time the element is selected, it reads the initial
 * state from the injected service on a worker thread and stores it as Context; until that read
 * yields a usable state, every command's can-execute check returns false. Two file-selection
 * commands open an open-file dialog filtered to names ending in app.bin, and copy the chosen path
 * both to a bindable property and to the matching file field of Config. The reflash command hands
 * Config to the service. It requires both chosen files to exist on disk only when
 * Config.UseExternalAppSource is set. Every command also refuses to act while the service reports
 * an operation in progress.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Input;
using Applications.Core;
using Common;
using Common.Models;
using BraviMex.Models;
using BraviMex.Services.Feature;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Represents copntainer view model for BP74E Bootloader update
    /// </summary>
    public class BP74EBootloaderUpdateViewModel : DisplayElementViewModel
    {
        /// <summary>
        /// Taken from the service locator when one is registered, otherwise a ZenvivanDialogService
        /// is built, so it is never null after construction.
        /// </summary>
        private IDialogService _dialogService;

        /// <summary>
        /// Used as the class label in every log message written by this view model.
        /// </summary>
        private string _className = "BP74EBootloaderUpdateViewModel";

        /// <summary>
        /// Created once with the view model and exposed read-only; the file commands write the
        /// selected paths into this same instance, and it is the object passed to Service.Reflash.
        /// </summary>
        private BP74EBLUpdateConfig _bp74eBlUpdateConfig = new BP74EBLUpdateConfig();
        public BP74EBLUpdateConfig Config
        {
            get { return _bp74eBlUpdateConfig; }
        }

        private string _xmc1404CustomFirmware = string.Empty;
        /// <summary>
        /// Bindable copy of the XMC1404 path last picked through the dialog; setting it directly
        /// does not change Config.XMC1404BLFile, which is the value the reflash check and the
        /// service actually read.
        /// </summary>
        public string XMC1404CustomFirmware
        {
            get { return _xmc1404CustomFirmware; }
            set
            {
                SetPropertyValue(ref _xmc1404CustomFirmware, value, notifyOnPropertyChange: true, nameof(XMC1404CustomFirmware));
            }
        }

        private string _xmc4400CustomFirmware = string.Empty;
        /// <summary>
        /// Bindable copy of the XMC4400 path; like the XMC1404 property, it is separate from
        /// Config.XMC4400BLFile.
        /// </summary>
        public string XMC4400CustomFirmware
        {
            get { return _xmc4400CustomFirmware; }
            set
            {
                SetPropertyValue(ref _xmc4400CustomFirmware, value, notifyOnPropertyChange: true, nameof(XMC4400CustomFirmware));
            }
        }

        public ICommand SelectXMC1404FirmwareCommand { get; private set; }

        public ICommand SelectXMC4400FirmwareCommand { get; private set; }

        public ICommand ReflashCommand { get; private set; }
        /// <summary>
        /// Assigned only from a non-null ReadInitialState result of type BP74EBLUpdateFeature;
        /// within this class it is used only as a null gate for the three commands.
        /// </summary>
        public BP74EBLUpdateFeature Context { get; private set; }

        public IBP74EBLUpdateService Service { get; private set; }
        private bool _isInitialized = false;
        /// <summary>
        /// Set while a read task is running, so that repeated selections during the read do not
        /// start a second one.
        /// </summary>
        private bool _isInitializing = false;

        /// <summary>
        /// Initializes an instance of BP74EBootloaderUpdateViewModel
        /// </summary>
        public BP74EBootloaderUpdateViewModel(IBP74EBLUpdateService bootloaderUpdateService)
        {
            ViewModelType = nameof(BP74EBootloaderUpdateViewModel);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, ViewModelType), LogLevel.DEBUG);

            // A null service is accepted; the initial read and every command check test for it, so
            // no command can run without one.
            Service = bootloaderUpdateService;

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

            // Each handler re-runs its own CanExecute check, so invoking a command while its
            // conditions do not hold does nothing.
            SelectXMC1404FirmwareCommand = new RelayCommand(Execute_SelectXMC1404FirmwareCommand, CanExecute_SelectXMC1404FirmwareCommand);

            SelectXMC4400FirmwareCommand = new RelayCommand(Execute_SelectXMC4400FirmwareCommand, CanExecute_SelectXMC4400FirmwareCommand);
            
            ReflashCommand = new RelayCommand(Execute_ReflashCommand, CanExecute_ReflashCommand);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, ViewModelType), LogLevel.DEBUG);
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

            // Only a selection starts the read, and only when no read has completed or is in
            // flight; a deselection just calls the base class and logs.
            if (currentIsSelectedValue && !_isInitialized && !_isInitializing)
            {
                _isInitializing = true;
                // The service call runs on a thread-pool thread, so this method returns before
                // Context has been set.
                Task.Run(() => {
                    try
                    {
                        if (Service != null)
                        {
                            // The as cast turns a result of any other type into null, which leaves
                            // Context unchanged.
                            BP74EBLUpdateFeature state = Service.ReadInitialState() as BP74EBLUpdateFeature;
                            if (state != null)
                            {
                                Context = state;
                            }
                            // Set whenever Service is non-null and the read did not throw, whether
                            // or not a usable state came back, so no further read is attempted
                            // after that.
                            _isInitialized = true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A throwing read is logged at DEBUG with only its message; _isInitialized
                        // stays false, so the next selection tries again.
                        MsgLogger.Instance.WriteLine(_className + " " + functionName + ": " + ex.Message, LogLevel.DEBUG);
                        return false;
                    }
                    finally
                    {
                        // Cleared in every case so that a missing Service or a failed read allows
                        // another attempt on the next selection.
                        _isInitializing = false;
                    }
                   
                    return true;
                });
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Picking a custom file needs a loaded Context, an idle service and
        /// Config.UseExternalAppSource switched on; with it off, the reflash check ignores the file
        /// paths.
        /// </summary>
        private bool CanExecute_SelectXMC1404FirmwareCommand(object commandParameter)
        {
            return ((Context != null) && (Service != null) && !Service.IsOperationInProgress && Config.UseExternalAppSource);
        }

        private void Execute_SelectXMC1404FirmwareCommand(object commandParameter)
        {
            string functionName = nameof(Execute_SelectXMC1404FirmwareCommand);

            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.DEBUG))
            {
                List<Argument> functionParams = new List<Argument>
                    {
                        new Argument()
                        {
                            Name = nameof(commandParameter),
                            Value = commandParameter,
                            Type = "object"
                        }
                    };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName, functionParams), LogLevel.DEBUG);
            }

            // Checked again here so that a call made while the conditions do not hold does
            // nothing.
            if (CanExecute_SelectXMC1404FirmwareCommand(commandParameter))
            {
                // Show File dialog
                FileDialogContext fileDialogContext = new FileDialogContext
                {
                    CheckFileExists = true,
                    FileDialogType = FileDialogType.OpenFileDialog,
                    FileMode = DialogFileMode.LoadFile,
                    Filter = "BP74E Application Firmware Files (*app.bin)|*app.bin"
                };

                // The chosen path is read from fileDialogContext.FileName after ShowDialog
                // returns.
                IDialog dialog = _dialogService.CreateDialog(fileDialogContext);
                // Any result other than OK, such as cancelling, leaves both the property and
                // Config unchanged.
                if (DialogResult.OK == dialog.ShowDialog())
                {
                    XMC1404CustomFirmware = fileDialogContext.FileName;
                    // Config is updated too, because CanExecute_ReflashCommand and Service.Reflash
                    // read Config.XMC1404BLFile rather than the display property.
                    Config.XMC1404BLFile = fileDialogContext.FileName;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        /// <summary>
        /// Same conditions as the XMC1404 check, so the two file commands are enabled and disabled
        /// together.
        /// </summary>
        private bool CanExecute_SelectXMC4400FirmwareCommand(object commandParameter)
        {
            return ((Context != null) && (Service != null) && !Service.IsOperationInProgress && Config.UseExternalAppSource);
        }

        private void Execute_SelectXMC4400FirmwareCommand(object commandParameter)
        {
            string functionName = nameof(Execute_SelectXMC4400FirmwareCommand);

            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.DEBUG))
            {
                List<Argument> functionParams = new List<Argument>
                    {
                        new Argument()
                        {
                            Name = nameof(commandParameter),
                            Value = commandParameter,
                            Type = "object"
                        }
                    };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName, functionParams), LogLevel.DEBUG);
            }

            if (CanExecute_SelectXMC4400FirmwareCommand(commandParameter))
            {
                // Show File dialog
                FileDialogContext fileDialogContext = new FileDialogContext
                {
                    CheckFileExists = true,
                    FileDialogType = FileDialogType.OpenFileDialog,
                    FileMode = DialogFileMode.LoadFile,
                    Filter = "BP74E Application Firmware Files (*app.bin)|*app.bin"
                };

                IDialog dialog = _dialogService.CreateDialog(fileDialogContext);
                if (DialogResult.OK == dialog.ShowDialog())
                {
                    XMC4400CustomFirmware = fileDialogContext.FileName;
                    // Stored in Config.XMC4400BLFile for the reflash check and the service call.
                    Config.XMC4400BLFile = fileDialogContext.FileName;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);
        }

        private bool CanExecute_ReflashCommand(object commandParameter)
        {

            // With UseExternalAppSource false, no file is checked. With it true, both paths must
            // exist; File.Exists returns false for a null, empty or missing path. For example, if
            // the XMC4400 file is deleted after it was picked, the command becomes disabled.
            return (Context != null) && (Service != null) && !Service.IsOperationInProgress && (!Config.UseExternalAppSource || ( File.Exists(Config.XMC1404BLFile) && File.Exists(Config.XMC4400BLFile) ) );
        }


        /// <summary>
        /// Declared async void to fit the RelayCommand action; the exit log below is written only
        /// after the awaited Reflash completes.
        /// </summary>
        private async void Execute_ReflashCommand(object commandParameter)
        {
            string functionName = nameof(Execute_ReflashCommand);

            if (MsgLogger.Instance.CanLogMsg(logLevel: LogLevel.DEBUG))
            {
                List<Argument> functionParams = new List<Argument>
                    {
                        new Argument()
                        {
                            Name = nameof(commandParameter),
                            Value = commandParameter,
                            Type = "object"
                        }
                    };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_ENTERED, _className, functionName, functionParams), LogLevel.DEBUG);
            }

            // Re-checked right before the call, so a reflash already in progress
            // (IsOperationInProgress) blocks a second start from this command.
            if (CanExecute_ReflashCommand(commandParameter))
            {
                // Config is the same instance the file commands wrote into, so both chosen paths
                // travel with it.
                await Service.Reflash(Config);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, LogMessages.FUNCTION_EXITED, _className, functionName), LogLevel.DEBUG);

        }
    }
}
