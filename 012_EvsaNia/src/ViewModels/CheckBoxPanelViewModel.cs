/*
 * Collects the checked state of each finger checkbox and writes the whole batch to the device
 * service on request. ExecuteReadStatusCheckedUncheckedCommand stores "1" or "0" per finger ID in
 * fingerStatusValues. ExecuteFingerStatusCommand passes that dictionary to the FCVMService behind
 * baseAlstomeService and then empties it. The IsChecked master toggle switches
 * CheckBoxGridIsEnabled and FingerBtnIsEnabled together. Both commands report CanExecute from
 * FingerBtnIsEnabled, so nothing is recorded or written while the toggle is off.
 */
using EvsaNia.ViewModels;
using EvsaNia.Services.NonTorlalor.Galrotec;
using Applications.Core;
using Common;
using Common.Models;
using FendeDex.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System;

namespace EvsaNia.ViewModels
{
    public class CheckBoxPanelViewModel : ViewModel
    {
        #region Private Fields
        private string _className = "CheckBoxPanelViewModel";
        /// <summary>
        /// Pending writes keyed by finger ID, with string values "1" or "0". It is filled by the
        /// checkbox command and cleared after each write.
        /// </summary>
        public Dictionary<string, object> fingerStatusValues;
        private ObservableCollection<ReadFingerStatus> fingerStatusResponseList;
        private bool fingerBtnIsEnabled;
        /// <summary>
        /// Read from application resources when the instance is created, so Application.Current and
        /// the CHANGE_FINGER_STATUS resource must exist at that point.
        /// </summary>
        private string btnText = Application.Current.Resources["CHANGE_FINGER_STATUS"].ToString(); //"Change Finger Status"
        private bool checkBoxGridIsEnabled;
        /// <summary>
        /// The service shared with the owning view. Its galrotecFeatureService is cast to
        /// FCVMService when the write runs.
        /// </summary>
        public GalrotecService baseAlstomeService;
        #endregion
        #region constructor

        public CheckBoxPanelViewModel(GalrotecService AlstomeService)
        {
            string methodName = "CheckBoxPanelViewModel";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, null, null), LogLevel.Trace);

            baseAlstomeService = AlstomeService;
            fingerStatusValues = new Dictionary<string, object>();
            // The button's availability is tied to FingerBtnIsEnabled through
            // CanExecute_FingerStatusCommand.
            FingerStatusCommand = new RelayCommand(ExecuteFingerStatusCommand, CanExecute_FingerStatusCommand);
            fingerStatusResponseList = new ObservableCollection<ReadFingerStatus>();
            // Checkbox changes are recorded only while FingerBtnIsEnabled is true.
            ReadStatusCheckedUncheckedCommand = new RelayCommand(ExecuteReadStatusCheckedUncheckedCommand, CanExecute_ReadStatusCheckedUncheckedCommand);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }

        #endregion constructor
        #region Public Commands

        public ICommand FingerStatusCommand { get; set; }

        public ICommand ReadStatusCheckedUncheckedCommand { get; set; }
        #endregion Public Commands

        #region Public Properties

        public ObservableCollection<ReadFingerStatus> FingerStatusResponseList
        {
            get
            {
                return fingerStatusResponseList;
            }
            set
            {
                SetPropertyValue(ref fingerStatusResponseList, value);
            }
        }
        public string BtnText
        {
            get
            {
                return btnText;
            }
            set
            {
                SetPropertyValue(ref btnText, value);
            }
        }

        public bool FingerBtnIsEnabled
        {
            get
            {
                return fingerBtnIsEnabled;
            }
            set
            {
                SetPropertyValue(ref fingerBtnIsEnabled, value);
            }
        }

        public bool CheckBoxGridIsEnabled
        {
            get
            {
                return checkBoxGridIsEnabled;
            }
            set
            {
                SetPropertyValue(ref checkBoxGridIsEnabled, value);
            }
        }

        private bool isChecked;
        /// <summary>
        /// This boolean indicate whether the finger Check box is checked of not
        /// </summary>
        public bool IsChecked { get => isChecked; set {
                // The field changes only on a different value, but the code after this block runs
                // on every assignment.
                if (isChecked != value)
                {
                    isChecked = value;
                }

                // One flag drives both the grid and the button. Checking enables both, and
                // unchecking disables both.
                if (IsChecked)
                {
                    CheckBoxGridIsEnabled = true;
                    FingerBtnIsEnabled = true;
                }
                else
                {
                    CheckBoxGridIsEnabled = false;
                    FingerBtnIsEnabled = false;
                }
                // These notifications are raised even when nothing changed, so bindings refresh on
                // every assignment.
                NotifyPropertyChanged("CheckBoxGridIsEnabled");
                NotifyPropertyChanged("FingerBtnIsEnabled");
                NotifyPropertyChanged("IsChecked");
            } }

        #endregion Public Properties

        #region Private Methods

        /// <summary>
        /// This method will writes the finger status values.
        /// </summary>
        /// <param name="obj">This parameter has the Key and Value</param>
        private void ExecuteFingerStatusCommand(object obj)
        {
            string methodName = "ExecuteFingerStatusCommand";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument
                    {
                        Name = "obj",
                        Value = obj,
                        Type = "object",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, argumentList, null), LogLevel.Trace);
            }



            (baseAlstomeService.galrotecFeatureService as FendeDex.Services.FCVMService).WriteFingerStatus(fingerStatusValues);
            
            // Clearing after the write means the next write sends only the fingers toggled since
            // this one.
            fingerStatusValues.Clear();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }

        /// <summary>
        ///This method is used to enable or disable the Change Finger Status button
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecute_FingerStatusCommand(object obj)
        {
            // Equivalent to returning FingerBtnIsEnabled.
            if (FingerBtnIsEnabled)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion Private Methods

        #region Private Method

        /// <summary>
        /// This method will called when any checkbox checked or unchecked.This method add the finger key with value 1 if any checkbox checked else it add the finger key with value 0.
        /// </summary>
        /// <param name="obj"> The obj value refers to the changed checkbox</param>
        private void ExecuteReadStatusCheckedUncheckedCommand(object obj)
        {
            string methodName = "ExecuteReadStatusCheckedUncheckedCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Trace))
            {
                List<Argument> argumentList = new List<Argument>
                {
                    new Argument
                    {
                        Name = "obj",
                        Value = obj,
                        Type = "object",
                    },
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, methodName, argumentList, null), LogLevel.Trace);
            }
            ReadFingerStatus checkBoxObject = (ReadFingerStatus)obj;

            ReadFingerStatus readFingerStatus = obj as ReadFingerStatus;

            // A null argument passes the cast above as null and is skipped here.
            if (readFingerStatus != null)
            {

                // A repeated ID overwrites its earlier entry, so the last state wins. For example,
                // checking and then unchecking "F1" leaves "0".
                if (fingerStatusValues.ContainsKey(readFingerStatus.ID))
                {
                    // Update the stored checked state.
                    fingerStatusValues[readFingerStatus.ID] = readFingerStatus.IsChecked ? "1" : "0";
                }
                else
                {
                    // Add the checked state.
                    fingerStatusValues.Add(readFingerStatus.ID, readFingerStatus.IsChecked ? "1" : "0");
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, methodName, null, null), LogLevel.Trace);
        }
        /// <summary>
        /// This method is used to enable or disable the Read status checked or Unchecked Commond.
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecute_ReadStatusCheckedUncheckedCommand(object obj)
        {
            // The same gate as the write command, so the dictionary cannot change while the button
            // is disabled.
            if (FingerBtnIsEnabled)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion Private Method
    }
}
