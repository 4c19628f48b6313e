/*
 * Provides five commands that read, write, load, save and clear configuration data through the
 * FCCConfigurationService held by the injected GalrotecService, and tracks their progress. The
 * constructor wires the commands and creates a Progress<int> that copies each reported value into
 * ProgressBarValue. It also subscribes to the Mediator's FccConfigurationModifiedValue event,
 * which feeds FCCConfigModifiedValue, a string-keyed map of pending edits. The write command sends
 * that map to the service and then clears it. ProgressBarMax holds the total row count across all
 * sections, except during a write, when it holds the pending-edit count.
 */
namespace EvsaNia.ViewModels
{
    using EvsaNia.Services.NonTorlalor.Galrotec;
    using Applications.Core;
    using FendeDex.Models;
    using FendeDex.Services;
    using global::Common;
    using global::Common.Models;
    using Microsoft.Win32;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows.Input;

    public class FCCUActionsViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "FCCUActionsViewModel";
        /// <summary>
        /// A single reporter is passed to every service call. Progress&lt;int&gt; runs its callback
        /// on the synchronization context captured at construction, so progress raised by the
        /// service updates ProgressBarValue on that context.
        /// </summary>
        private Progress<int> progress;
        private int progressbarValue;
        private int progressBarMax;
        public GalrotecService baseAlstomeService;
        #region public properties

        public ICommand ReadFCCUConfigurationCommand { get; set; }
        public ICommand WriteFCCUConfigurationCommand { get; set; }
        public ICommand LoadFCCUConfigurationCommand { get; set; }
        public ICommand SaveFCCUConfigurationCommand { get; set; }
        public ICommand ClearDataCommand { get; set; }

        public int ProgressBarValue
        {
            get { return progressbarValue; }
            set { SetPropertyValue(ref progressbarValue, value); }
        }
        public int ProgressBarMax
        {
            get { return progressBarMax; }
            set { SetPropertyValue(ref progressBarMax, value); }
        }
        /// <summary>
        /// Pending edits are added by the Mediator event handler, then sent and emptied by the
        /// write command. The dictionary is changed in place, so the setter runs only when a new
        /// dictionary is assigned.
        /// </summary>
        private Dictionary<string, object> fccConfigModifiedValue;
        public Dictionary<string, object> FCCConfigModifiedValue
        {
            get
            {
                return fccConfigModifiedValue;
            }
            set
            {
                SetPropertyValue(ref fccConfigModifiedValue, value);
            }
        }

        #endregion public properties

        /// <summary>
        /// GalrotecFeature is assigned before ProgressBarMax is computed, because the sum reads its
        /// Sections. For sections with 10, 5 and 0 rows, the maximum starts at 15.
        /// </summary>
        public FCCUActionsViewModel(GalrotecService AlstomeService, GalrotecFeature galrotecFeature)
        {
            string methodName = "FCCUActionsViewModel";

            // The argument list is built only when trace logging is enabled, which skips the
            // allocation otherwise. The exit message is passed to WriteLine with its level in
            // every case.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> argList = new List<Argument>() { new Argument() { Name = "AlstomeService", Value = AlstomeService, Type = "GalrotecService" }, new Argument() { Name = "galrotecFeature", Value = galrotecFeature, Type = "GalrotecFeature" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, argList, null, null), LogLevel.TRC);
            }
            this.GalrotecFeature = galrotecFeature;
            baseAlstomeService = AlstomeService;
            ReadFCCUConfigurationCommand = new RelayCommand(new Action<Object>(ExecuteReadFCCUConfigurationCommand), new Predicate<Object>(CanExecute_ReadFCCUConfigurationCommand));
            WriteFCCUConfigurationCommand = new RelayCommand(new Action<Object>(ExecuteWriteFCCUConfigurationCommand), new Predicate<Object>(CanExecute_WriteFCCUConfigurationCommand));
            LoadFCCUConfigurationCommand = new RelayCommand(new Action<Object>(ExecuteLoadFCCUConfigurationCommand), new Predicate<Object>(CanExecute_LoadFCCUConfigurationCommand));
            SaveFCCUConfigurationCommand = new RelayCommand(new Action<Object>(ExecuteSaveFCCUConfigurationCommand), new Predicate<Object>(CanExecute_SaveFCCUConfigurationCommand));
            ClearDataCommand = new RelayCommand(new Action<Object>(ExecuteClearFCCUConfigurationCommand), new Predicate<Object>(CanExecute_ClearFCCUConfigurationCommand));
            // The reported value is stored as is, so the service's reports must use the same units
            // as ProgressBarMax: rows, or pending edits during a write.
            this.progress = new Progress<int>((int value) =>
            {
                this.ProgressBarValue = value;
            });
            this.ProgressBarValue = 0;
            this.FCCConfigModifiedValue = new Dictionary<string, object>();
            // Edits raised through the Mediator before this subscription are not captured in
            // FCCConfigModifiedValue.
            Mediator.Instance.FccConfigurationModifiedValue += Instance_FccConfigurationModifiedValue;
            this.ProgressBarMax = GalrotecFeature.Sections.Sum(section => section.Rows.Count);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }

        /// <summary>
        /// Merges incoming edits into the pending map, and the last value wins for each key. With
        /// pending {A:1} and incoming {A:2, B:3}, the map becomes {A:2, B:3}. An empty incoming map
        /// changes nothing.
        /// </summary>
        private void Instance_FccConfigurationModifiedValue(object sender, Dictionary<string, object> modifiedValueParam)
        {
            string methodName = "Instance_FccConfigurationModifiedValue";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> argList = new List<Argument>() { new Argument() { Name = "sender", Value = sender, Type = "object" }, new Argument() { Name = "modifiedValueParam", Value = modifiedValueParam, Type = "Dictionary<string, object>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, argList, null, null), LogLevel.TRC);
            }
            if (modifiedValueParam.Count > 0)
            {
                foreach (var item in modifiedValueParam)
                {
                    // Add throws ArgumentException for a key that is already present, so existing
                    // keys are overwritten through the indexer instead.
                    if (this.FCCConfigModifiedValue.ContainsKey(item.Key))
                    {
                        this.FCCConfigModifiedValue[item.Key] = item.Value;
                    }
                    else
                    {
                        this.FCCConfigModifiedValue.Add(item.Key, item.Value);
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }

        /// <summary>
        /// Clears through the service with the shared reporter. ProgressBarMax and ProgressBarValue
        /// are left as they are.
        /// </summary>
        private void ExecuteClearFCCUConfigurationCommand(object obj)
        {
            (this.baseAlstomeService.galrotecFeatureService as FCCConfigurationService).ClearData(this.progress);
        }

        private bool CanExecute_ClearFCCUConfigurationCommand(object obj)
        {
            return true;
        }

        private void ExecuteClearDataCommand(object parameter)
        {
        }

        private bool CanExecute_SaveFCCUConfigurationCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Saves only if the dialog returns true; a cancelled or closed dialog (false or null)
        /// skips the save. ProgressBarValue is reset to 0 in both cases.
        /// </summary>
        private void ExecuteSaveFCCUConfigurationCommand(object parameter)
        {
            string methodName = "ExecuteSaveFCCUConfigurationCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> argList = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, argList, null, null), LogLevel.TRC);
            }

            SaveFileDialog saveFileDialog = new SaveFileDialog()
            {
                Filter = "Text File | *.txt",
            };
            saveFileDialog.FileName = "FCC OSC Master Config .txt";
            saveFileDialog.DefaultExt = ".txt";
            saveFileDialog.AddExtension = false;
            if (saveFileDialog.FileName != "")
            {
                if (saveFileDialog.ShowDialog() == true)
                {
                    // The row total is recomputed just before saving, so the bar's range matches
                    // the sections as they are now.
                    this.ProgressBarMax = GalrotecFeature.Sections.Sum(section => section.Rows.Count);
                    (this.baseAlstomeService.galrotecFeatureService as FCCConfigurationService).SaveFCCConfigurationData(saveFileDialog.FileName, this.progress);

                }

            }
            this.ProgressBarValue = 0;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }
        private bool CanExecute_ReadFCCUConfigurationCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Reads through the service with the shared reporter. ProgressBarMax keeps its current
        /// value, which outside a write is the row total.
        /// </summary>
        private void ExecuteReadFCCUConfigurationCommand(object parameter)
        {
            (this.baseAlstomeService.galrotecFeatureService as FCCConfigurationService).ReadFCCConfiguration(this.progress);
        }

        private bool CanExecute_WriteFCCUConfigurationCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// The order of steps matters. The maximum is set to the pending count, the edits are sent,
        /// the map is cleared so the next write carries only later edits, and the row total is
        /// restored for the other commands. With three pending edits, the bar runs to 3 during the
        /// write and then returns to the row sum.
        /// </summary>
        private void ExecuteWriteFCCUConfigurationCommand(object parameter)
        {
            string methodName = "ExecuteWriteFCCUConfigurationCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> argList = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, argList, null, null), LogLevel.TRC);
            }

            this.ProgressBarMax = FCCConfigModifiedValue.Count;
            (this.baseAlstomeService.galrotecFeatureService as FCCConfigurationService).WriteFCCConfiguration(this.FCCConfigModifiedValue, this.progress);
            // This runs only after the service call returns. If that call throws, the pending
            // edits remain for another attempt.
            this.FCCConfigModifiedValue.Clear();
            this.ProgressBarMax = GalrotecFeature.Sections.Sum(section => section.Rows.Count);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }
        private bool CanExecute_LoadFCCUConfigurationCommand(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Opens a .txt file chooser starting on the user's Desktop and loads the chosen file
        /// through the service. Cancelling loads nothing.
        /// </summary>
        private void ExecuteLoadFCCUConfigurationCommand(object parameter)
        {
            string methodName = "ExecuteLoadFCCUConfigurationCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.TRC))
            {
                List<Argument> argList = new List<Argument>() { new Argument() { Name = "parameter", Value = parameter, Type = "object" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, argList, null, null), LogLevel.TRC);
            }

            string path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop);
            OpenFileDialog openFileDialog = new OpenFileDialog()
            {
                Filter = "Text File | *.txt",
            };
            openFileDialog.InitialDirectory = path;
            // RestoreDirectory puts the process's current directory back after the dialog closes,
            // so picking a file does not change it.
            openFileDialog.RestoreDirectory = true;
            openFileDialog.DefaultExt = "";
            openFileDialog.AddExtension = false;
            if (openFileDialog.ShowDialog() == true)
            {

                (this.baseAlstomeService.galrotecFeatureService as FCCConfigurationService).LoadFCCConfigurationData(openFileDialog.FileName,this.progress);
                
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }
    }
}
