/*
 * Runs a dashboard where the user picks a target from BMCList and a channel from ChannelList, then
 * connects to reveal a set of tabs. Connecting hides Connect, shows Disconnect, locks the target
 * combo box and fills TabHeaders with pairs of target label and tab title chosen by the selected
 * label. Disconnecting clears the tabs, hides the tab grid, re-enables the target combo box and
 * swaps the buttons back. Choosing "Pack/s (DL 5)" hides the channel combo box. The labels in
 * BMCList must match the literals compared in the SelectedBMC setter and in Execute_Connect.
 */
using System;
using System.Collections.Generic;
using Applications.Core;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Common;
using Common.Models;
using VCCUServices;
using System.Windows.Controls.Primitives;
using System.Windows.Controls;
using DiagnosticFrameworkStateMachine.CustomMessaging;
using System.Windows.Ink;
using System.Reflection;
using System.Windows.Threading;
using BaseServices.Models;

namespace EvsaNia.ViewModels
{
    internal class SyleZaDashBoardViewModel : ViewModel
    {
        private string _className = "SyleZaDashBoardViewModel";

        private bool bmccomboBoxEnable;
        private bool channelcomboBoxEnable;
        private string selectedChannel;
        private string selectedBMC;
        private Style connectBtnStyle;
        private Visibility connectBtnVisibility;
        private Visibility detectBtnVisibility;
        private Visibility tabGridVisibility;
        private Visibility channelComboBoxVisibility;
        private Visibility disconnectBtnVisibility;
        /// <summary>
        /// Same instance exposed by TabHeaders; the connect and disconnect commands change it
        /// through this field, so the collection is reused rather than replaced.
        /// </summary>
        private ObservableCollection<KeyValuePair<string, string>> tabHeaders;
        public ICommand DetectCommand { get; set; }
        public ICommand ConnectCommand { get; set; }
        public ICommand DisconnectCommand { get; set; }
        public bool BMCComboBoxEnable
        {
            set
            {
                SetPropertyValue(ref bmccomboBoxEnable, value, "BMCComboBoxEnable");
            }

            get
            {
                return bmccomboBoxEnable;
            }
        }
        public bool ChannelComboBoxEnable
        {
            set
            {
                SetPropertyValue(ref channelcomboBoxEnable, value, "ChannelComboBoxEnable");
            }

            get
            {
                return channelcomboBoxEnable;
            }
        }
        public string SelectedChannel
        {
            set
            {
                SetPropertyValue(ref selectedChannel, value, "selectedChannel");
            }

            get
            {
                return selectedChannel;
            }
        }
        public string SelectedBMC
        {
            set
            {
                SetPropertyValue(ref selectedBMC, value, "SelectedBMC");

                // Runs after the value is stored: only the exact string "Pack/s (DL 5)" collapses
                // the channel combo box, and any other value, null included, makes it visible.
                if (SelectedBMC == "Pack/s (DL 5)")
                {
                    ChannelComboBoxVisibility = Visibility.Collapsed;
                }
                else
                {
                    ChannelComboBoxVisibility = Visibility.Visible;
                }
            }

            get
            {
                return selectedBMC;
            }
        }
        public Style ConnectBtnStyle
        {
            set
            {
                SetPropertyValue(ref connectBtnStyle, value, "ConnectBtnStyle");
            }

            get
            {
                return connectBtnStyle;
            }
        }
        public Visibility ConnectBtnVisibility
        {
            set
            {
                SetPropertyValue(ref connectBtnVisibility, value, "ConnectBtnVisibility");
            }

            get
            {
                return connectBtnVisibility;
            }
        }
        public Visibility DetectBtnVisibility
        {
            set
            {
                SetPropertyValue(ref detectBtnVisibility, value, "DetectBtnVisibility");
            }

            get
            {
                return detectBtnVisibility;
            }
        }
        public Visibility TabGridVisibility
        {
            set
            {
                SetPropertyValue(ref tabGridVisibility, value, "TabGridVisibility");
            }

            get
            {
                return tabGridVisibility;
            }
        }

        public Visibility ChannelComboBoxVisibility
        {
            set
            {
                SetPropertyValue(ref channelComboBoxVisibility, value, "ChannelComboBoxVisibility");
            }

            get
            {
                return channelComboBoxVisibility;
            }
        }

        public Visibility DisconnectBtnVisibility
        {
            set
            {
                SetPropertyValue(ref disconnectBtnVisibility, value, "DisconnectBtnVisibility");
            }

            get
            {
                return disconnectBtnVisibility;
            }
        }
        /// <summary>
        /// Plain auto-properties: they raise no notification if reassigned, so the view sees
        /// changes only through the collections' own events.
        /// </summary>
        public ObservableCollection<string> ChannelList { get; set; }
        public ObservableCollection<string> BMCList { get; set; }
        
        public ObservableCollection<KeyValuePair<string, string>> TabHeaders
        {
            set
            {
                SetPropertyValue(ref tabHeaders, value, "TabHeaders");
            }

            get
            {
                return tabHeaders;
            }
        }

        public SyleZaDashBoardViewModel()
        {
            string mName = "SyleZaDashBoardViewModel";
            //Start the logger
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            DetectCommand = new RelayCommand(Execute_Detect, CanExecute_Detect);
            ConnectCommand = new RelayCommand(Execute_Connect, CanExecute_Connect);
            DisconnectCommand = new RelayCommand(Execute_Disconnect, CanExecute_Disconnect);



            // Starts in the disconnected state: Connect visible, Disconnect collapsed, both combo
            // boxes enabled and the tab grid collapsed until Execute_Connect runs.
            DisconnectBtnVisibility = Visibility.Collapsed;
            ConnectBtnVisibility = Visibility.Visible;
            // These labels are the keys that Execute_Connect and the SelectedBMC setter compare
            // against; changing one here without the matching literal there leaves that target
            // with no tabs.
            BMCList = new ObservableCollection<string>()
            {
                "BMC (DL 3)",
                "Pack/s (DL 5)",
                "BMU (DL 6)",
                 };
            ChannelList = new ObservableCollection<string>()
            {
                "VCI Channel 1",
                "VCI Channel 2",
                "VCI Channel 3",
            };

            // Created empty; tabs appear only after Execute_Connect adds them.
            TabHeaders = new ObservableCollection<KeyValuePair<string, string>>();

            BMCComboBoxEnable = true;
            ChannelComboBoxEnable = true;
            TabGridVisibility = Visibility.Collapsed;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);

        }

        private bool CanExecute_Disconnect(object obj)
        {
            return true;
        }

        private void Execute_Disconnect(object obj)
        {
            string mName = "Execute_Disconnect";
            //Start the logger
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);
            // The collection is cleared in place rather than replaced, and TabHeaders is raised
            // explicitly afterwards so bindings on the property re-read it.
            TabGridVisibility = Visibility.Collapsed;
            tabHeaders.Clear();

            // Only the target combo box is re-enabled here; ChannelComboBoxEnable is left as it
            // is.
            BMCComboBoxEnable = true;
            NotifyPropertyChanged("TabHeaders");
            DisconnectBtnVisibility = Visibility.Collapsed;
            ConnectBtnVisibility = Visibility.Visible;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }

        private bool CanExecute_Connect(object obj)
        {
            return true;
        }

        private void Execute_Connect(object obj)
        {
            string mName = "Execute_Connect";
            //Start the logger
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);
            // Shows the grid and locks the target choice before building tabs, so the selection
            // stays fixed while connected.
            TabGridVisibility = Visibility.Visible;
            BMCComboBoxEnable = false;
            // Clearing first makes a repeated Connect rebuild the list instead of appending to it;
            // each branch clears again before adding.
            tabHeaders.Clear();

            //Populating Tab creation
            if (SelectedBMC == "BMC (DL 3)")
            {
                tabHeaders.Clear();
                // Each pair is (selected label, tab title); "BMC (DL 3)" yields four tabs ending
                // with "Log Graph", while the other two targets yield six each.
                tabHeaders.Add(new KeyValuePair<string, string>("BMC (DL 3)", "BMS Tab"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMC (DL 3)", "Diagnostics"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMC (DL 3)", "Firmware Update"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMC (DL 3)", "Log Graph"));
            }
            else if (SelectedBMC == "Pack/s (DL 5)")
            {
                tabHeaders.Clear();
                // Six tabs for the pack target, including "Lib Info Tab" and "Pack Data".
                tabHeaders.Add(new KeyValuePair<string, string>("Pack/s (DL 5)", "Lib Info Tab"));
                tabHeaders.Add(new KeyValuePair<string, string>("Pack/s (DL 5)", "Firmware Version"));
                tabHeaders.Add(new KeyValuePair<string, string>("Pack/s (DL 5)", "Firmware Update"));
                tabHeaders.Add(new KeyValuePair<string, string>("Pack/s (DL 5)", "Bootloader Update"));
                tabHeaders.Add(new KeyValuePair<string, string>("Pack/s (DL 5)", "Pack Data"));
                tabHeaders.Add(new KeyValuePair<string, string>("Pack/s (DL 5)", "Log Graph"));
            }
            else if (SelectedBMC == "BMU (DL 6)")
            {
                tabHeaders.Clear();
                // Six tabs for the BMU target, from the two module data tabs through "Log Graph".
                tabHeaders.Add(new KeyValuePair<string, string>("BMU (DL 6)", "Module Data - PMU"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMU (DL 6)", "Module Data - BMU"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMU (DL 6)", "Errors"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMU (DL 6)", "Temps - BMU"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMU (DL 6)", "Firmware Update"));
                tabHeaders.Add(new KeyValuePair<string, string>("BMU (DL 6)", "Log Graph"));
            }

            // If SelectedBMC matches none of the three labels, null before any selection included,
            // no branch runs and the grid shows an empty tab list while the buttons still switch
            // to the connected state.
            NotifyPropertyChanged("TabHeaders");
            ConnectBtnVisibility = Visibility.Collapsed;
            DisconnectBtnVisibility = Visibility.Visible;
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);

        }

        private bool CanExecute_Detect(object obj)
        {
            return true;
        }

        private void Execute_Detect(object obj)
        {
        }

    }
}
