/*
 * Backs a firmware-update screen. It holds the checkboxes that choose which units to flash, the
 * labels and visibilities that move the screen from a selection stage to a progress stage, and
 * three commands. Execute_Select stores the file picked in a file dialog and sets FlagForPath,
 * which CanExecute_StartFlashing reads to enable flashing. Execute_StartFlashing clears
 * FlagForReboot, which disables the reboot command, swaps ChildUC to a progress view and awaits
 * the MasterProgress item held in demo. The BMC checkboxes and their select-all box keep each
 * other in step through UpdateSelectAllBMC, while the PMU and BMU select-all boxes only push their
 * value down to their members.
 */
using Applications.Core;
using Common;
using Common.Models;
using Microsoft.Win32;
using CyvoDex;
using System;
using System.Collections.ObjectModel;
using System.Runtime;
using System.Runtime.Remoting.Contexts;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BMSServices.Models;
using SecurityServices;
using System.Xaml;
using EvsaNia.Views;

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// Derives from ViewModel; every bindable setter below routes its value through the inherited
    /// SetPropertyValue together with its own property name.
    /// </summary>
    public class NewFirmwareUpdateViewModel : ViewModel
    {
        /// <summary>
        /// Backing fields for the BMC group, the three select-all boxes and the blob-transfer
        /// option; all start false, so nothing is selected when the screen opens.
        /// </summary>
        private bool bmcCkhBox, selectAllPMUChkBox, selectAllBMUChkBox, selectAllBMCChkBox, forceBlobTransferChkBox, xmc4400ChkBox, xmc1404ChkBox;
        /// <summary>
        /// One backing field per PMU and BMU checkbox, plus PDE and configuration;
        /// SelectAllPMUChkBox writes the seven PMU fields, and SelectAllBMUChkBox writes the
        /// fifteen BMU fields together with PDE and configuration.
        /// </summary>
        private bool pmu1ChkBox, pmu2ChkBox, pmu3ChkBox, pmu4ChkBox, pmu5ChkBox, pmu6ChkBox, pmu7ChkBox, bmu1ChkBox, bmu2ChkBox, bmu3ChkBox, bmu4ChkBox, bmu5ChkBox, bmu6ChkBox, bmu7ChkBox, bmu8ChkBox, bmu9ChkBox, bmu10ChkBox, bmu11ChkBox, bmu12ChkBox, bmu13ChkBox, bmu14ChkBox, bmu15ChkBox, pde1ChkBox, configChkBox;
        /// <summary>
        /// Only statusVisibility gets an initialiser here; the other four start at the enum
        /// default, Visible. The constructor collapses the expanded reboot area and the waiting
        /// bar, so the select-firmware button and the shrunk reboot area are what show at first.
        /// </summary>
        private Visibility statusVisibility = Visibility.Collapsed, selectFirmwareButtonVisibility, shrinkRebootVisibility, expandedRebootVisibility, waitingProgressBarVisibility;
        private int waitingTimeProgress = 0;
        /// <summary>
        /// Class name passed into every trace entry built with Conversions.BuildLogMsg.
        /// </summary>
        private string _className = "NewFirmwareUpdateViewModel";
        /// <summary>
        /// Visibilities of the two flashing buttons, which are shown one at a time: the constructor
        /// shows the standard one, and Execute_Select swaps them once a real file is picked.
        /// </summary>
        private Visibility standardFlashingButton, defaultFlashingButton;
        /// <summary>
        /// After construction this holds a single item, the same object as demo.
        /// </summary>
        private ObservableCollection<MasterProgress> masterProgress;
        private ObservableCollection<PMUProgress> pMUStatusProgress;
        private ObservableCollection<ParameterViewModel> parameterVMs;
        private int progressValue;
        #region UI Propeties
        /// <summary>
        /// Each ...Tag property gets its FwUBitFlgs value in AssignBitFlagsToControls, the last
        /// call in the constructor; until then it holds the enum default.
        /// </summary>
        public FwUBitFlgs PMU1ChkBoxTag { get; set; }
        public FwUBitFlgs PMU2ChkBoxTag { get; set; }
        public FwUBitFlgs PMU3ChkBoxTag { get; set; }
        public FwUBitFlgs PMU4ChkBoxTag { get; set; }
        public FwUBitFlgs PMU5ChkBoxTag { get; set; }
        public FwUBitFlgs PMU6ChkBoxTag { get; set; }
        public FwUBitFlgs PMU7ChkBoxTag { get; set; }
        public FwUBitFlgs BmcCkhBoxTag { get; set; }
        public FwUBitFlgs SelectAllChkBoxTag { get; set; }
        public FwUBitFlgs ForceBlobTransferChkBoxTag { get; set; }
        public FwUBitFlgs Xmc4400ChkBoxTag { get; set; }
        public FwUBitFlgs Xmc1404ChkBoxTag { get; set; }
        public FwUBitFlgs BMU1ChkBoxTag { get; set; }
        public FwUBitFlgs BMU2ChkBoxTag { get; set; }
        public FwUBitFlgs BMU3ChkBoxTag { get; set; }
        public FwUBitFlgs BMU4ChkBoxTag { get; set; }
        public FwUBitFlgs BMU5ChkBoxTag { get; set; }
        public FwUBitFlgs BMU6ChkBoxTag { get; set; }
        public FwUBitFlgs BMU7ChkBoxTag { get; set; }
        public FwUBitFlgs BMU8ChkBoxTag { get; set; }
        public FwUBitFlgs BMU9ChkBoxTag { get; set; }
        public FwUBitFlgs BMU10ChkBoxTag { get; set; }
        public FwUBitFlgs BMU11ChkBoxTag { get; set; }
        public FwUBitFlgs BMU12ChkBoxTag { get; set; }
        public FwUBitFlgs BMU13ChkBoxTag { get; set; }
        public FwUBitFlgs BMU14ChkBoxTag { get; set; }
        public FwUBitFlgs BMU15ChkBoxTag { get; set; }
        public FwUBitFlgs PDEChkBoxTag { get; set; }
        public FwUBitFlgs ConfigChkBoxTag { get; set; }
        /// <summary>
        /// Starts true so CanExecute_Reboot allows rebooting before any flashing;
        /// Execute_StartFlashing sets it false.
        /// </summary>
        private bool flagForReboot = true;
        public bool BmcCkhBox
        {
            get
            {
                return bmcCkhBox;
            }
            set
            {
                // The guard ends the feedback loop: UpdateSelectAllBMC can set SelectAllBMCChkBox,
                // whose setter writes this property back to true, and the write stops here when
                // the value is already equal.
                if (bmcCkhBox != value)
                {
                    bmcCkhBox = value;
                    SetPropertyValue(ref bmcCkhBox, value, true, nameof(BmcCkhBox));
                    // Recomputes the BMC select-all box whenever this member of the group changes.
                    UpdateSelectAllBMC();

                }
            }
        }
        public bool SelectAllPMUChkBox
        {
            get
            { return selectAllPMUChkBox; }
            set
            {

                // There is no equality guard, so setting the same value again still rewrites all
                // seven PMU boxes. The PMU setters do not report back, so clearing one PMU box
                // leaves this box checked.
                SetPropertyValue(ref selectAllPMUChkBox, value, true, nameof(SelectAllPMUChkBox));
                PMU1ChkBox = value;
                PMU2ChkBox = value;
                PMU3ChkBox = value;
                PMU4ChkBox = value;
                PMU5ChkBox = value;
                PMU6ChkBox = value;
                PMU7ChkBox = value;
            }
        }
        public bool SelectAllBMUChkBox
        {
            get
            {
                return selectAllBMUChkBox;
            }
            set
            {
                // Cascades to all fifteen BMU boxes and also to PDE and configuration, which this
                // screen treats as part of the BMU group.
                SetPropertyValue(ref selectAllBMUChkBox, value, true, nameof(SelectAllBMUChkBox));
                BMU1ChkBox = value;
                BMU2ChkBox = value;
                BMU3ChkBox = value;
                BMU4ChkBox = value;
                BMU5ChkBox = value;
                BMU6ChkBox = value;
                BMU7ChkBox = value;
                BMU8ChkBox = value;
                BMU9ChkBox = value;
                BMU10ChkBox = value;
                BMU11ChkBox = value;
                BMU12ChkBox = value;
                BMU13ChkBox = value;
                BMU14ChkBox = value;
                BMU15ChkBox = value;
                PDEChkBox = value;
                ConfigChkBox = value;
            }
        }
        public bool SelectAllBMCChkBox
        {
            get
            {
                return selectAllBMCChkBox;

            }
            set
            {
                // Compares with the current value so that the calls back and forth with
                // UpdateSelectAllBMC stop once nothing changes.
                if (SelectAllBMCChkBox != value)
                {
                    selectAllBMCChkBox = value;
                    SetPropertyValue(ref selectAllBMCChkBox, value, true, nameof(SelectAllBMCChkBox));
                    // Only checking cascades down. Unchecking comes from UpdateSelectAllBMC when
                    // one member goes false, and it leaves the other members as they are. Trace
                    // from all false, user checks this box: BmcCkhBox=true runs
                    // UpdateSelectAllBMC, which sees Xmc1404 false and sets this box back to
                    // false; Xmc1404ChkBox=true keeps it false; Xmc4400ChkBox=true makes all three
                    // true, so it is set true again, and the repeated cascade stops at the
                    // members' guards.
                    if (selectAllBMCChkBox)
                    {
                        BmcCkhBox = value;
                        Xmc1404ChkBox = value;
                        Xmc4400ChkBox = value;
                    }
                }
            }
        }
        public bool ForceBlobTransferChkBox
        {
            get
            {
                return forceBlobTransferChkBox;
            }
            set
            {
                SetPropertyValue(ref forceBlobTransferChkBox, value, true, nameof(forceBlobTransferChkBox));
            }
        }
        /// <summary>
        /// Member of the BMC group with BmcCkhBox and Xmc1404ChkBox; its guarded setter feeds
        /// UpdateSelectAllBMC the same way theirs do.
        /// </summary>
        public bool Xmc4400ChkBox
        {
            get
            {
                return xmc4400ChkBox;
            }
            set
            {
                if (xmc4400ChkBox != value)
                {
                    xmc4400ChkBox = value;
                    SetPropertyValue(ref xmc4400ChkBox, value, true, nameof(Xmc4400ChkBox));
                    UpdateSelectAllBMC();
                }
            }
        }
        /// <summary>
        /// Third member of the BMC group; it follows the same guarded pattern as Xmc4400ChkBox.
        /// </summary>
        public bool Xmc1404ChkBox
        {
            get
            {
                return xmc1404ChkBox;
            }
            set
            {
                if (xmc1404ChkBox != value)
                {
                    xmc1404ChkBox = value;
                    SetPropertyValue(ref xmc1404ChkBox, value, true, nameof(Xmc1404ChkBox));
                    UpdateSelectAllBMC();
                }
            }
        }
        /// <summary>
        /// Plain PMU checkbox, linked to SelectAllPMUChkBox only by being written from it; PMU2 to
        /// PMU7 follow the same pattern.
        /// </summary>
        public bool PMU1ChkBox
        {
            get
            {
                return pmu1ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu1ChkBox, value, true, nameof(PMU1ChkBox));
            }
        }
        public bool PMU2ChkBox
        {
            get
            {
                return pmu2ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu2ChkBox, value, true, nameof(PMU2ChkBox));
            }
        }
        public bool PMU3ChkBox
        {
            get
            {
                return pmu3ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu3ChkBox, value, true, nameof(PMU3ChkBox));
            }
        }
        public bool PMU4ChkBox
        {
            get
            {
                return pmu4ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu4ChkBox, value, true, nameof(PMU4ChkBox));
            }
        }
        public bool PMU5ChkBox
        {
            get
            {
                return pmu5ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu5ChkBox, value, true, nameof(PMU5ChkBox));
            }
        }
        public bool PMU6ChkBox
        {
            get
            {
                return pmu6ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu6ChkBox, value, true, nameof(PMU6ChkBox));
            }
        }
        public bool PMU7ChkBox
        {
            get
            {
                return pmu7ChkBox;
            }
            set
            {
                SetPropertyValue(ref pmu7ChkBox, value, true, nameof(PMU7ChkBox));
            }
        }
        /// <summary>
        /// BMU boxes 1 to 15 share this pattern, and SelectAllBMUChkBox writes them all together.
        /// </summary>
        public bool BMU1ChkBox
        {
            get
            {
                return bmu1ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu1ChkBox, value, true, nameof(BMU1ChkBox));
            }
        }
        public bool BMU2ChkBox
        {
            get
            {
                return bmu2ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu2ChkBox, value, true, nameof(BMU2ChkBox));
            }
        }
        public bool BMU3ChkBox
        {
            get
            {
                return bmu3ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu3ChkBox, value, true, nameof(BMU3ChkBox));
            }
        }
        public bool BMU4ChkBox
        {
            get
            {
                return bmu4ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu4ChkBox, value, true, nameof(BMU4ChkBox));
            }
        }
        public bool BMU5ChkBox
        {
            get
            {
                return bmu5ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu5ChkBox, value, true, nameof(BMU5ChkBox));
            }
        }
        public bool BMU6ChkBox
        {
            get
            {
                return bmu6ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu6ChkBox, value, true, nameof(BMU6ChkBox));
            }
        }
        public bool BMU7ChkBox
        {
            get
            {
                return bmu7ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu7ChkBox, value, true, nameof(BMU7ChkBox));
            }
        }
        public bool BMU8ChkBox
        {
            get
            {
                return bmu8ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu8ChkBox, value, true, nameof(BMU8ChkBox));
            }
        }
        public bool BMU9ChkBox
        {
            get
            {
                return bmu9ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu9ChkBox, value, true, nameof(BMU9ChkBox));
            }
        }
        public bool BMU10ChkBox
        {
            get
            {
                return bmu10ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu10ChkBox, value, true, nameof(BMU10ChkBox));
            }
        }
        public bool BMU11ChkBox
        {
            get
            {
                return bmu11ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu11ChkBox, value, true, nameof(BMU11ChkBox));
            }
        }
        public bool BMU12ChkBox
        {
            get
            {
                return bmu12ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu12ChkBox, value, true, nameof(BMU12ChkBox));
            }
        }
        public bool BMU13ChkBox
        {
            get
            {
                return bmu13ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu13ChkBox, value, true, nameof(BMU13ChkBox));
            }
        }
        public bool BMU14ChkBox
        {
            get
            {
                return bmu14ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu14ChkBox, value, true, nameof(BMU14ChkBox));
            }
        }
        public bool BMU15ChkBox
        {
            get
            {
                return bmu15ChkBox;
            }
            set
            {
                SetPropertyValue(ref bmu15ChkBox, value, true, nameof(BMU15ChkBox));
            }
        }
        /// <summary>
        /// Backed by pde1ChkBox; SelectAllBMUChkBox sets it along with the BMU boxes, and its tag
        /// is FwUBitFlgs.PDE.
        /// </summary>
        public bool PDEChkBox
        {
            get
            {
                return pde1ChkBox;
            }
            set
            {
                SetPropertyValue(ref pde1ChkBox, value, true, nameof(PDEChkBox));
            }
        }
        /// <summary>
        /// Also set by SelectAllBMUChkBox; its tag is FwUBitFlgs.CAL.
        /// </summary>
        public bool ConfigChkBox
        {
            get
            {
                return configChkBox;
            }
            set
            {
                SetPropertyValue(ref configChkBox, value, true, nameof(ConfigChkBox));
            }
        }
        /// <summary>
        /// Starts Collapsed through its field initialiser and becomes Visible when flashing starts.
        /// </summary>
        public Visibility StatusVisibility
        {
            get
            {
                return statusVisibility;
            }
            set
            {
                SetPropertyValue(ref statusVisibility, value, true, nameof(StatusVisibility));
            }
        }
        /// <summary>
        /// Visible by default; Execute_StartFlashing collapses it as the screen moves to the
        /// progress stage.
        /// </summary>
        public Visibility SelectFirmwareButtonVisibility
        {
            get
            {
                return selectFirmwareButtonVisibility;
            }
            set
            {
                SetPropertyValue(ref selectFirmwareButtonVisibility, value, true, nameof(SelectFirmwareButtonVisibility));
            }
        }
        /// <summary>
        /// Execute_StartFlashing collapses this shrunk reboot area and shows the expanded one in
        /// its place.
        /// </summary>
        public Visibility ShrinkRebootVisibility
        {
            get
            {
                return shrinkRebootVisibility;
            }
            set
            {
                SetPropertyValue(ref shrinkRebootVisibility, value, true, nameof(ShrinkRebootVisibility));
            }
        }
        /// <summary>
        /// Collapsed by the constructor and made Visible by Execute_StartFlashing.
        /// </summary>
        public Visibility ExpandedRebootVisibility
        {
            get
            {
                return expandedRebootVisibility;
            }
            set
            {
                SetPropertyValue(ref expandedRebootVisibility, value, true, nameof(ExpandedRebootVisibility));
            }
        }
        /// <summary>
        /// Collapsed by the constructor.
        /// </summary>
        public Visibility WaitingProgressBarVisibility
        {
            get
            {
                return waitingProgressBarVisibility;
            }
            set
            {
                SetPropertyValue(ref waitingProgressBarVisibility, value, true, nameof(WaitingProgressBarVisibility));
            }
        }
        /// <summary>
        /// Starts at 0 from its field initialiser.
        /// </summary>
        public int WaitingTimeProgress
        {
            get
            {
                return waitingTimeProgress;
            }
            set
            {
                SetPropertyValue(ref waitingTimeProgress, value, true, nameof(WaitingTimeProgress));
            }
        }
        public Visibility StandardFlashingButton
        {
            get
            {
                return standardFlashingButton;
            }
            set
            {
                SetPropertyValue(ref standardFlashingButton, value, true, nameof(StandardFlashingButton));
            }
        }
        public Visibility DefaultFlashingButton
        {
            get
            {
                return defaultFlashingButton;
            }
            set
            {
                SetPropertyValue(ref defaultFlashingButton, value, true, nameof(DefaultFlashingButton));
            }
        }
        /// <summary>
        /// All three commands are created in the constructor, each paired with its CanExecute
        /// check.
        /// </summary>
        public ICommand SelectFirmwareCommand { get; set; }
        public ICommand StartFlashingCommand { get; set; }
        public ICommand RebootCommand { get; set; }
        public ObservableCollection<MasterProgress> MasterProgress
        {
            get
            {
                return masterProgress;
            }
            set
            {
                SetPropertyValue(ref masterProgress, value, true, nameof(MasterProgress));
            }
        }
        public ObservableCollection<PMUProgress> PMUStatusProgress
        {
            get
            {
                return pMUStatusProgress;
            }
            set
            {
                SetPropertyValue(ref pMUStatusProgress, value, true, nameof(PMUStatusProgress));
            }
        }
        public ObservableCollection<ParameterViewModel> ParameterVMs
        {
            get
            {
                return parameterVMs;
            }
            set
            {
                SetPropertyValue(ref parameterVMs, value, true, nameof(ParameterVMs));
            }
        }
        public int ProgressValue
        {
            get
            {
                return progressValue;
            }
            set
            {
                SetPropertyValue(ref progressValue, value, true, nameof(ProgressValue));
            }
        }
        /// <summary>
        /// The constructor gives it the text "Active Status".
        /// </summary>
        public string ActiveStatus { get => activeStatus;
            set
            {
                SetPropertyValue(ref activeStatus, value, true, nameof(ActiveStatus));
            } }
        /// <summary>
        /// Holds the placeholder text until a file is picked, then the dialog's FileName.
        /// Execute_Select compares against the same placeholder literal, so the two must stay
        /// identical.
        /// </summary>
        public string FirmwarePath { get=>firmwarePath; 
            set
            {
                SetPropertyValue(ref firmwarePath, value, true, nameof(FirmwarePath));
            } }
        /// <summary>
        /// Gates StartFlashingCommand. Execute_Select sets it true only for a non-empty,
        /// non-placeholder path, and no code in this class clears it.
        /// </summary>
        public bool FlagForPath { get => flagForPath;
            set
            {
                SetPropertyValue(ref flagForPath, value, true, nameof(FlagForPath));
            } }
        /// <summary>
        /// Read by CanExecute_Reboot.
        /// </summary>
        public bool FlagForReboot { get => flagForReboot;
            set
            {
                SetPropertyValue(ref flagForReboot, value, true, nameof(FlagForReboot));
            } }
        /// <summary>
        /// The child view switches from the checkbox tab view, set at construction, to the progress
        /// grid when flashing starts. The field is assigned before SetPropertyValue, in the same
        /// way as the BMC setters.
        /// </summary>
        public UserControl ChildUC { get => childUC; 
            set 
            {
                childUC = value;
                SetPropertyValue(ref childUC, value, true, nameof(ChildUC));
            } }
        #endregion

        private string activeStatus, firmwarePath;
        private bool flagForPath;
        private UserControl childUC;


        public NewFirmwareUpdateViewModel()
        {
            string FunctionName = nameof(NewFirmwareUpdateViewModel);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, FunctionName), LogLevel.Trace);
            
            // The commands are built first. Their CanExecute delegates read flagForPath and
            // FlagForReboot, which already hold false and true from their declarations.
            SelectFirmwareCommand = new RelayCommand(Execute_Select, CanExecute_Select);
            StartFlashingCommand = new RelayCommand(Execute_StartFlashing, CanExecute_StartFlashing);
            RebootCommand = new RelayCommand(Execute_Reboot, CanExecute_Reboot);
            ActiveStatus = "Active Status";
            // The placeholder doubles as the "nothing chosen" value that Execute_Select tests
            // against.
            FirmwarePath = "No Firmware file Selected.";
            StandardFlashingButton = Visibility.Visible;
            DefaultFlashingButton = Visibility.Collapsed;
            ExpandedRebootVisibility = Visibility.Collapsed;
            WaitingProgressBarVisibility = Visibility.Collapsed;
            // The selection stage opens on the checkbox tabs.
            ChildUC = new CheckBoxTabView();
            // demo is kept in a field as well as in MasterProgress, so Execute_StartFlashing
            // awaits CheckingProgressBars on the same object the list holds.
            demo = new MasterProgress();
            MasterProgress = new ObservableCollection<MasterProgress>
            {
                demo
            };
            // Tags are assigned last; nothing earlier in the constructor reads them.
            AssignBitFlagsToControls();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, FunctionName), LogLevel.Trace);

        }
        /// <summary>
        /// Picking a file is always allowed.
        /// </summary>
        private bool CanExecute_Select(object obj)
        {
            return true;
        }
        private void Execute_Select(object obj)
        {
            string FunctionName = "Execute_Select";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, FunctionName), LogLevel.Trace);

            // The result of ShowDialog is not checked. If the user cancels, FileName keeps the
            // dialog's default empty string, which the IsNullOrEmpty test below catches.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.ShowDialog();
            try
            {
                FirmwarePath = openFileDialog.FileName;
                // Example: picking a file stores its path, enables flashing through FlagForPath
                // and swaps the standard flashing button for the default one. Cancelling writes an
                // empty path and leaves the flag and buttons as they were, so a path picked
                // earlier still counts.
                if (!string.IsNullOrEmpty(FirmwarePath) && FirmwarePath != "No Firmware file Selected.")
                {
                    FlagForPath = true;
                    StandardFlashingButton = Visibility.Collapsed;
                    DefaultFlashingButton = Visibility.Visible;

                }
            }
            catch (Exception ex)
            {
                // Failures while updating the bound properties are logged and echoed to the
                // console instead of reaching the command's caller.
                MsgLogger.Instance.Log(ex, LogLevel.Error);


                Console.WriteLine("Error: " + ex.Message);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, FunctionName), LogLevel.Trace);

        }
        /// <summary>
        /// Allows rebooting only while FlagForReboot is true, which lasts from construction until
        /// flashing starts.
        /// </summary>
        private bool CanExecute_Reboot(object obj)
        {
            if (FlagForReboot == true)
            {
                return true;
            }
            return false;
        }
        private void Execute_Reboot(object obj) { }
        /// <summary>
        /// Reads the backing field directly, so flashing stays disabled until Execute_Select has
        /// seen a path that is neither empty nor the placeholder.
        /// </summary>
        private bool CanExecute_StartFlashing(object obj)
        {
            if (flagForPath == true) { return true; }
            return false;
        }
        /// <summary>
        /// Progress item created in the constructor and shared with MasterProgress.
        /// </summary>
        public MasterProgress demo;
        /// <summary>
        /// Declared async void to fit the command delegate. The visibility, flag and view changes
        /// take effect before the await, and the exit trace is written only after
        /// CheckingProgressBars completes.
        /// </summary>
        private async void Execute_StartFlashing(object obj)
        {

            string FunctionName = "Execute_StartFlashing";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, FunctionName), LogLevel.Trace);
            SelectFirmwareButtonVisibility = Visibility.Collapsed;
            ShrinkRebootVisibility= Visibility.Collapsed;
            ExpandedRebootVisibility = Visibility.Visible;

            // Clearing this makes CanExecute_Reboot return false for the rest of the flashing
            // stage.
            FlagForReboot = false;
            StatusVisibility = Visibility.Visible;
            // The progress grid replaces the checkbox tabs before the await, so the grid is
            // already in place while progress runs.
            ChildUC = new DatagridProgressView();
            await demo.CheckingProgressBars();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, FunctionName), LogLevel.Trace);
        }


        /// <summary>
        /// Copies the state of the three BMC-group boxes into SelectAllBMCChkBox, which becomes
        /// true only when all three are checked. Example: BMC and XMC1404 checked with XMC4400
        /// unchecked gives false.
        /// </summary>
        private void UpdateSelectAllBMC()
        {
            if (BmcCkhBox && Xmc1404ChkBox && Xmc4400ChkBox)
            {
                SelectAllBMCChkBox = true;
            }
            else
            {
                SelectAllBMCChkBox = false;
            }
        }
        /// <summary>
        /// Pairs each checkbox tag with its FwUBitFlgs value, for example BMU10ChkBoxTag with BMU10
        /// and ConfigChkBoxTag with CAL.
        /// </summary>
        private void AssignBitFlagsToControls()
        {

            Xmc4400ChkBoxTag = FwUBitFlgs.XMC4400;
            Xmc1404ChkBoxTag = FwUBitFlgs.XMC1404;
            ForceBlobTransferChkBoxTag = FwUBitFlgs.BLOB;
            PMU1ChkBoxTag = FwUBitFlgs.PMU1;
            PMU2ChkBoxTag = FwUBitFlgs.PMU2;
            PMU3ChkBoxTag = FwUBitFlgs.PMU3;
            PMU4ChkBoxTag = FwUBitFlgs.PMU4;
            PMU5ChkBoxTag = FwUBitFlgs.PMU5;
            PMU6ChkBoxTag = FwUBitFlgs.PMU6;
            PMU7ChkBoxTag = FwUBitFlgs.PMU7;
            BMU1ChkBoxTag = FwUBitFlgs.BMU01;
            BMU2ChkBoxTag = FwUBitFlgs.BMU02;
            BMU3ChkBoxTag = FwUBitFlgs.BMU03;
            BMU4ChkBoxTag = FwUBitFlgs.BMU04;
            BMU5ChkBoxTag = FwUBitFlgs.BMU05;
            BMU6ChkBoxTag = FwUBitFlgs.BMU06;
            BMU7ChkBoxTag = FwUBitFlgs.BMU07;
            BMU8ChkBoxTag = FwUBitFlgs.BMU08;
            BMU9ChkBoxTag = FwUBitFlgs.BMU09;
            BMU10ChkBoxTag = FwUBitFlgs.BMU10;
            BMU11ChkBoxTag = FwUBitFlgs.BMU11;
            BMU12ChkBoxTag = FwUBitFlgs.BMU12;
            BMU13ChkBoxTag = FwUBitFlgs.BMU13;
            BMU14ChkBoxTag = FwUBitFlgs.BMU14;
            BMU15ChkBoxTag = FwUBitFlgs.BMU15;
            PDEChkBoxTag = FwUBitFlgs.PDE;
            ConfigChkBoxTag = FwUBitFlgs.CAL;
        }
    }

}
