/*
 * Holds the state of the firmware update screen as notifying properties. These are the choice of
 * target between BMU and PMU, two firmware file paths, a progress value, a status line and two
 * option check boxes. The constructor fills the target list, wires three RelayCommands and sets
 * the initial display text. The two select commands open a file dialog and store the chosen path
 * in the matching text property.
 */
namespace EvsaNia.ViewModels
{
    using System.Collections.ObjectModel;
    using global::Common;
    using global::Common.Models;
    using Applications.Core;
    using Microsoft.Win32;

    public class DL6FirmwareUpdateViewModel : ObservableObject
    {
        /// <summary>
        /// Starts null, and nothing in this class assigns it, so its value comes from outside the
        /// class.
        /// </summary>
        private string selectedTarget;
        public string SelectedTarget
        {
            get => selectedTarget;
            set => SetPropertyValue(ref selectedTarget, value);
        }

        private ObservableCollection<string> targetList;
        public ObservableCollection<string> TargetList
        {
            get => targetList;
            set => SetPropertyValue(ref targetList, value);
        }

        /// <summary>
        /// All three commands are assigned in the constructor. Their setters are public, so a
        /// caller may replace them.
        /// </summary>
        public System.Windows.Input.ICommand DownloadCommand { get; set; }
        public System.Windows.Input.ICommand SelectXMC1404Command { get; set; }
        public System.Windows.Input.ICommand SelectXMC4400Command { get; set; }

        //------------------Firmware specific items.
        private int progressValue;

        public int ProgressValue
        {
            get => progressValue;
            set => SetPropertyValue(ref progressValue, value);
        }

        private string statusTextBox;

        public string StatusTextBox
        {
            get => statusTextBox;
            set => SetPropertyValue(ref statusTextBox, value);
        }

        private string xMC4400TextBox;

        /// <summary>
        /// Holds either the path chosen through Execute_SelectXMC4400 or the placeholder text set
        /// in the constructor until a file is picked.
        /// </summary>
        public string XMC4400TextBox
        {
            get => xMC4400TextBox;
            set {
                SetPropertyValue(ref xMC4400TextBox, value);
            } 
        }

        private string xMC1404TextBox;

        public string XMC1404TextBox
        {
            get => xMC1404TextBox;
            set
            {
                SetPropertyValue(ref xMC1404TextBox, value);
            } 
        }

        private bool newOrUsedModuleChkBx;

        public bool NewOrUsedModuleChkBx
        {
            get => newOrUsedModuleChkBx;
            set => SetPropertyValue(ref newOrUsedModuleChkBx, value);
        }

        private bool useBelowFirmChkBx;

        public bool UseBelowFirmChkBx
        {
            get => useBelowFirmChkBx;
            set => SetPropertyValue(ref useBelowFirmChkBx, value);
        }

        string _className = "DL6FirmwareUpdateViewModel";
        public DL6FirmwareUpdateViewModel()
        {
            string MethodName = nameof(DL6FirmwareUpdateViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);

            // The two target names offered for selection, in this order.
            TargetList = new ObservableCollection<string> { "BMU", "PMU" };

            DownloadCommand = new RelayCommand(Execute_Download, CanExecute_Download);
            SelectXMC1404Command = new RelayCommand(Execute_SelectXMC1404, CanExecute_SelectXMC1404);
            SelectXMC4400Command = new RelayCommand(Execute_SelectXMC4400, CanExecute_SelectXMC4400);

            //Init our Check bar and Status bar
            ProgressValue = 99;
            StatusTextBox = "Active Steps";

            // These two values are written to the backing fields, so SetPropertyValue is not
            // called for them during construction.
            xMC1404TextBox = "No File Selected.";
            xMC4400TextBox = "No File Selected.";

            NewOrUsedModuleChkBx = false;
            UseBelowFirmChkBx = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }

        private bool CanExecute_SelectXMC4400(object obj)
        {
            return true;
        }

        private void Execute_SelectXMC4400(object obj)
        {
            string MethodName = "Execute_SelectXMC4400";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
            // The filter accepts every file type, so no extension check is made on the chosen
            // file.
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "All files (*.*)|*.*";
            // ShowDialog returns a nullable bool. Comparing with true skips both Cancel (false)
            // and null, which leaves the previous path or placeholder in place.
            if (op.ShowDialog() == true)
            {
                XMC4400TextBox = op.FileName;

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }

        private bool CanExecute_SelectXMC1404(object obj)
        {
            return true;
        }

        /// <summary>
        /// Follows the same flow as Execute_SelectXMC4400 but stores the chosen path in
        /// XMC1404TextBox instead.
        /// </summary>
        private void Execute_SelectXMC1404(object obj)
        {
            string MethodName = "Execute_SelectXMC1404";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
            OpenFileDialog op = new OpenFileDialog();
            op.Filter = "All files (*.*)|*.*";
            if (op.ShowDialog() == true)
            {
                XMC1404TextBox = op.FileName;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }

        /// <summary>
        /// Returns true for any parameter, so Download stays available even while both paths still
        /// hold the placeholder text.
        /// </summary>
        private bool CanExecute_Download(object obj)
        {
            return true;
        }

        private void Execute_Download(object obj)
        {
        }
    }
}
