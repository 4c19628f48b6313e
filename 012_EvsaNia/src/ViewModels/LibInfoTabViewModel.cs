/*
 * Backs a tab that holds a package file path and a collection of parameter view models, and
 * exposes nine commands for a view to bind. The constructor pairs each command with its Execute
 * and CanExecute methods, then starts with an empty parameter collection and an empty path. The
 * select and extract commands each open a file dialog and write the chosen file name into the
 * shared PackPath property. Constructor and command bodies log their entry and exit at FullDebug
 * under this class's name.
 */
using Applications.Core;
using Common;
using Common.Models;

using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class LibInfoTabViewModel : Applications.Core.ObservableObject
    {
        /// <summary>
        /// Class label passed to every log message, so each entry and exit line names this view
        /// model.
        /// </summary>
        private string _className = "LibInfoTabViewModel";

        public ICommand ChgSrlNumCommand { get; set; }
        public ICommand ExPackDataCommand { get; set; }
        public ICommand AppPackDataCommand { get; set; }
        public ICommand ApplyCommand { get; set; }
        public ICommand ExitCommand { get; set; }
        public ICommand ExtractCommand { get; set; }
        public ICommand ExitExtractCommand { get; set; }
        public ICommand SelectCommand { get; set; }
        public ICommand ExitApplyCommand { get; set; }
        private ObservableCollection<ParameterViewModel> parameterVMs;
        /// <summary>
        /// Backing field for PackPath; SelectCommand and ExtractCommand both write to it through
        /// the property.
        /// </summary>
        private string packPath;
        /// <summary>
        /// The name passed to SetPropertyValue must match the property name exactly, or bindings
        /// listening for "PackPath" never see the change.
        /// </summary>
        public string PackPath
        {
            set
            {
                SetPropertyValue(ref packPath, value, "PackPath");
            }

            get
            {
                return packPath;
            }
        }
      
        /// <summary>
        /// Assigning a new collection goes through SetPropertyValue; items added to or removed from
        /// the existing collection are reported by ObservableCollection's own change events
        /// instead.
        /// </summary>
        public ObservableCollection<ParameterViewModel> ParameterVMs
        {
            set
            {
                SetPropertyValue(ref parameterVMs, value, "ParameterVMs");
            }

            get
            {
                return parameterVMs;
            }
        }

        public LibInfoTabViewModel()
        {
            string mName = "LibInfoTabViewModel";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            // Each RelayCommand pairs an action with its CanExecute test; the names here must
            // match the private methods below.
            ChgSrlNumCommand = new RelayCommand(Execute_ChgSrlNum, CanExecute_ChgSrlNum);
            ExPackDataCommand = new RelayCommand(Execute_ExPackData, CanExecute_ExPackData);
            AppPackDataCommand = new RelayCommand(Execute_AppPackData, CanExecute_AppPackData);
            ApplyCommand = new RelayCommand(Execute_ApplyCommand, CanExecute_ApplyCommand);
            ExitCommand = new RelayCommand(Execute_ExitCommand, CanExecute_ExitCommand);
            ExtractCommand = new RelayCommand(Execute_ExtractCommand, CanExecute_ExtractCommand);
            ExitExtractCommand = new RelayCommand(Execute_ExitExtractCommand, CanExecute_ExitExtractCommand);
            SelectCommand = new RelayCommand(Execute_SelectCommand, CanExecute_SelectCommand);
            ExitApplyCommand = new RelayCommand(Execute_ExitApplyCommand, CanExecute_ExitApplyCommand);
            // Both start non-null, an empty collection and an empty string, so a bound view never
            // reads null before a file is chosen.
            ParameterVMs = new ObservableCollection<ParameterViewModel>();
            PackPath = "";

            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }

        /// <summary>
        /// Every CanExecute in this class returns true whatever the argument, so each bound control
        /// stays enabled at all times.
        /// </summary>
        private bool CanExecute_ExitApplyCommand(object obj)
        {
            return true;
        }

        private void Execute_ExitApplyCommand(object obj)
        {
        }

        private bool CanExecute_SelectCommand(object obj)
        {
            return true;
        }

        private void Execute_SelectCommand(object obj)
        {
            //Start the logger
            string mName = "Execute_SelectCommand";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            // PackPath takes FileName whatever the dialog returns; on cancel FileName is an empty
            // string, so an earlier path is cleared.
            openFileDialog1.ShowDialog();

            try
            {
                PackPath = openFileDialog1.FileName;
            }
            catch (Exception Ex)
            {
                // Any exception from the assignment is written to the console and not rethrown, so
                // the exit log line below still runs.
                Console.WriteLine("Error: " + Ex.Message);
            }

            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }

        private bool CanExecute_ExitExtractCommand(object obj)
        {
            return true;
        }

        private void Execute_ExitExtractCommand(object obj)
        {
        }

        private bool CanExecute_ExtractCommand(object obj)
        {
            return true;
        }

        private void Execute_ExtractCommand(object obj)
        {
            string mName = "Execute_ExtractCommand";
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Entered ", _className, mName), Applications.Core.LogLevel.FullDebug);

            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            // Same steps as Execute_SelectCommand: a file dialog whose FileName, empty on cancel,
            // replaces PackPath, so both commands overwrite the same value.
            openFileDialog1.ShowDialog();

            try
            {
                PackPath = openFileDialog1.FileName;
            }
            catch (Exception Ex)
            {
                Console.WriteLine("Error: " + Ex.Message);
            }
            global::Common.MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.FullDebug, "Exiting ", _className, mName), Applications.Core.LogLevel.FullDebug);
        }

        private bool CanExecute_ApplyCommand(object obj)
        {
            return true;
        }

        private void Execute_ExitCommand(object obj)
        {
        }

        private bool CanExecute_ExitCommand(object obj)
        {
            return true;
        }

        private void Execute_ApplyCommand(object obj)
        {
        }

        private bool CanExecute_AppPackData(object obj)
        {
            return true;
        }

        private void Execute_AppPackData(object obj)
        {
        }

        private bool CanExecute_ExPackData(object obj)
        {
            return true;
        }

        private void Execute_ExPackData(object obj)
        {
        }

        private bool CanExecute_ChgSrlNum(object obj)
        {
            return true;
        }

        private void Execute_ChgSrlNum(object obj)
        {
        }
    }
}
