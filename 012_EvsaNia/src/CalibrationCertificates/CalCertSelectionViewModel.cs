/*
 * Backs a modal dialog where the user picks calibration certification codes for one part number
 * and saves the picks as a "Cert" preference. The three-argument constructor chains to the
 * parameterless one for the label strings, resolves a preference store and a local calibration
 * database from the supplied service, keeps the part details and the codes chosen earlier, and
 * wires the commands. ExecuteCalCertSelectionDialogLoadCommand builds the three-column grid table,
 * and the checkbox, confirm and enablement logic all read that table afterwards. Confirm and
 * Cancel record a dialog result and close the window passed in as the command parameter.
 */
using EvsaNia;
using EltaNia.Services;
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace CalibrationCertificates
{
    class CalCertSelectionViewModel : SystemFeatureViewModel
    {
        #region - Fields -


        private String sClassName;
        /// <summary>
        /// Select-all command; its only caller here is the SelectAllCheckBoxIsChecked setter, since
        /// it is exposed through a get method rather than a bindable property.
        /// </summary>
        private ICommand _Checkbox_CertSelectionCheckedChanged;
        private ICommand _ConfirmCommand;
        private ICommand _CancelCommand;
        private ICommand _Checkbox_CertSelectionChangedCommand;
        private CalibrationPartNumberDetails _CalibrationPartNumberDetails;
        /// <summary>
        /// Codes chosen before the dialog opened; used to pre-check rows on load and as the
        /// baseline that decides whether Confirm is enabled.
        /// </summary>
        private List<string> _SelectedCalCertificationCodes;
        private bool _confirmBtnIsEnable;
        /// <summary>
        /// Preference store that receives the comma-joined selection on Confirm.
        /// </summary>
        private IZenvivanCalPreferenceDBService pcsCDBS;
        /// <summary>
        /// Local database that supplies the code-to-description dictionary shown in the grid.
        /// </summary>
        private ISpeedECUCalibrationLocalDBService eCalDBS;
        private string _LableDialogTitle;
        private string _LableDialogMessage1;
        private string _LableDialogMessage2;
        /// <summary>
        /// Table holding the selection flag, code and description per row; the load, select-all,
        /// confirm and enablement logic read it directly.
        /// </summary>
        private DataTable _GridViewCertifications;
        /// <summary>
        /// View of the same table; the per-row checkbox handler reads the view, so both must refer
        /// to the same data.
        /// </summary>
        private DataView _GridViewCertifications1;
        private bool _selectAllCheckBoxIsChecked;
        /// <summary>
        /// Result read by callers after the dialog closes; null until Confirm or Cancel runs.
        /// </summary>
        private bool? _dialogResult;
        private readonly ZenvivanSpeedEcuCalibrationService _zenvivansEcuCalibrationService;

        #endregion

        #region - Commands -

        public ICommand GetCertSelectionCheckedCommand()
        {
            return _Checkbox_CertSelectionCheckedChanged;
        }
        private void SetCertSelectionCheckedCommand(ICommand command)
        {
            _Checkbox_CertSelectionCheckedChanged = command;
        }
        public ICommand ConfirmCommand
        {
            get { return _ConfirmCommand; }
            private set { _ConfirmCommand = value; }
        }
        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
            private set { _CancelCommand = value; }
        }
        public ICommand Checkbox_CertSelectionChangedCommand
        {
            get { return _Checkbox_CertSelectionChangedCommand; }
            private set { _Checkbox_CertSelectionChangedCommand = value; }
        }
        #endregion

        #region - Properties -

        public bool ConfirmBtnIsEnable
        {
            get { return _confirmBtnIsEnable; }
            set
            {
                SetPropertyValue(ref _confirmBtnIsEnable, value, true, nameof(ConfirmBtnIsEnable), false);
            }
        }
        public String LableDialogTitle
        {
            get { return _LableDialogTitle; }
            set
            {
                SetPropertyValue(ref _LableDialogTitle, value, true, nameof(LableDialogTitle), false);
            }
        }
        public String LableDialogMessage1
        {
            get { return _LableDialogMessage1; }
            set
            {
                SetPropertyValue(ref _LableDialogMessage1, value, true, nameof(LableDialogMessage1), false);
            }
        }
        public string LableDialogMessage2
        {
            get { return _LableDialogMessage2; }
            set
            {
                SetPropertyValue(ref _LableDialogMessage2, value, true, nameof(LableDialogMessage2), false);
            }
        }
        public DataTable GridViewCertifications
        {
            get { return _GridViewCertifications; }
            set
            {
                SetPropertyValue(ref _GridViewCertifications, value, true, nameof(GridViewCertifications), false);
            }
        }
        public DataView GridViewCertifications1
        {
            get { return _GridViewCertifications1; }
            set
            {
                SetPropertyValue(ref _GridViewCertifications1, value, true, nameof(GridViewCertifications1), false);
            }
        }
        public bool SelectAllCheckBoxIsChecked
        {
            get { return _selectAllCheckBoxIsChecked; }
            set
            {
                // The equality guard keeps a repeated set of the same value from re-running
                // select-all; any real change writes the new value into every row's first column.
                if (_selectAllCheckBoxIsChecked != value)
                {
                    SetPropertyValue(ref _selectAllCheckBoxIsChecked, value, true, nameof(SelectAllCheckBoxIsChecked), false);

                    // The value is passed as the parameter, but the handler reads the property
                    // itself.
                    GetCertSelectionCheckedCommand().Execute(this.SelectAllCheckBoxIsChecked);
                }
            }
        }

        #endregion

        #region - Methods -
        /// <summary>
        /// Closes without writing preferences; a parameter that is not a Window only records the
        /// false result.
        /// </summary>
        private void ExecuteCancelCommand(object obj)
        {

            string sMethodName = "ExecuteCancelCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "obj", Value = obj, Type = "Window" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, arguments, null, null), LogLevel.Verbose);
            }

            // The result is stored before closing so a caller that queries GetDialogResult once
            // the window returns sees false.
            SetDialogResult(false);
            Window window = obj as Window;
            if (window != null)
            {
                window.Close();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }

        private void ExecuteConfirmCommand(object obj)
        {
            string sMethodName = "ExecuteConfirmCommand";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "obj", Value = obj, Type = "Window" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, arguments, null, null), LogLevel.Verbose);
            }

            SetDialogResult(true);
            // Codes are joined in row order, so checked rows "A1" and "B2" give "A1,B2"; with
            // nothing checked the empty string is still stored.
            String calCertList = String.Join(",", GetSelectedCertsFromGrid());

            // Update-or-insert on the single "Cert" preference key, so repeated confirms overwrite
            // rather than add records.
            if (pcsCDBS.HasCalPreferences("Cert"))
            {
                pcsCDBS.UpdateCalPreference("Cert", calCertList);
            }
            else
            {
                pcsCDBS.AddCalPreferenceRecord(new Tuple<string, string>("Cert", calCertList));
            }

            //Confirm Btn was clicked close the modal now
            Window window = obj as Window;
            if (window != null)
            {
                // In WPF, setting DialogResult is only allowed on a window opened with ShowDialog
                // and closes that window.
                window.DialogResult = true;
                window.Close();
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }
        private void ExecuteCheckbox_CertSelectionChanged(object row)
        {
           
            string sMethodName = "ExecuteCheckbox_CertSelectionChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "row", Value = row, Type = "Window" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, arguments, null, null), LogLevel.Verbose);
            }
             
            // The view column is looked up by the literal name "SelectToDownload", so the first
            // column's resource name must match it; either branch recomputes the Confirm state the
            // same way.
            var selectedRequests = GridViewCertifications1.Cast<DataRowView>().Any(d => (bool)d["SelectToDownload"]);
            if (selectedRequests)
            {
                changeConfirmButtonStateBasedOnSelection();
            }
            else
            {
                changeConfirmButtonStateBasedOnSelection();
            }


            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }
        private void ExecuteCheckbox_CertSelectionCheckedChanged(object obj)
        {
            string sMethodName = "ExecuteCheckbox_CertSelectionCheckedChanged";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>
                {
                    new Argument { Name = "obj", Value = obj, Type = "Window" }
                };

                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, arguments, null, null), LogLevel.Verbose);
            }
            // Select/Unselect all rows on global checkbox field
            var SelectedValue = this.SelectAllCheckBoxIsChecked;
            // Column 0 is the bool selection column created on load.
            var SelectValueId = GridViewCertifications.Columns[0].ColumnName;

            for (int i = 0; i < GridViewCertifications.Rows.Count; i++)
            {
                GridViewCertifications.Rows[i][SelectValueId] = SelectedValue;
            }
            // The view is reassigned from the table so bindings on it reflect the rewritten flags.
            GridViewCertifications1 = GridViewCertifications.DefaultView;
            // Select-all can make the checked set equal or unequal to the prior selection, so
            // enablement is recomputed afterwards.
            changeConfirmButtonStateBasedOnSelection();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }

        /// <summary>
        /// Must run after the three-argument constructor, since it uses the local database service
        /// and the part details stored there.
        /// </summary>
        public void ExecuteCalCertSelectionDialogLoadCommand()
        {               
            string sMethodName = "ExecuteCalCertSelectionDialogLoadCommand";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, null, null, null), LogLevel.Verbose);

            DataTable dt = new DataTable();
            // Column names come from application resources, and later code reaches columns by
            // position: 0 is the flag, 1 the code, 2 the description.
            dt.Columns.Add((Application.Current.Resources["AssignCalCertification_Column1"]) as string, typeof(bool));
            dt.Columns.Add((Application.Current.Resources["AssignCalCertification_Column2"]) as string, typeof(string));
            dt.Columns.Add((Application.Current.Resources["AssignCalCertification_Column3"]) as string, typeof(string));

            // Confirm starts disabled because the freshly built grid mirrors the prior selection.
            ConfirmBtnIsEnable = false;

            Dictionary<string, string> calCertificationCodes = eCalDBS.GetCalibrationCertificationCodes(_CalibrationPartNumberDetails);

            // With a null dictionary the grid properties stay unassigned and the select-all flag
            // is left as it was.
            if (calCertificationCodes != null)
            {
                foreach (var item in calCertificationCodes)
                {
                    bool containsItem = false;

                    if (_SelectedCalCertificationCodes != null)
                    {
                        // Rows whose key was selected earlier start checked; prior ["A1"] with
                        // dictionary {A1, B2} gives rows (true, A1) and (false, B2).
                        if (_SelectedCalCertificationCodes.Contains(item.Key))
                        {
                            containsItem = true;
                        }
                    }

                    dt.Rows.Add(containsItem, item.Key, item.Value);
                }

                GridViewCertifications = dt;

                GridViewCertifications1 = dt.DefaultView;

                // Raised explicitly in addition to the setters, so bindings refresh even when
                // SetPropertyValue saw no change.
                NotifyPropertyChanged(nameof(GridViewCertifications));
                NotifyPropertyChanged(nameof(GridViewCertifications1));


                // The header checkbox is set only when every row is checked; in the example 1 of 2
                // gives false, and an empty dictionary gives 0 == 0, so true.
                if (this.GetSelectedCertsFromGrid().Count == calCertificationCodes.Count)
                {
                    // Setting true here runs select-all, which rewrites every row with true; those
                    // rows are already checked.
                    this.SelectAllCheckBoxIsChecked = true;
                }
                else
                {
                    this.SelectAllCheckBoxIsChecked = false;
                }

                // The setter skips notification when the value is unchanged, so the header
                // checkbox is refreshed here regardless.
                NotifyPropertyChanged(nameof(SelectAllCheckBoxIsChecked));
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }

        /// <summary>
        /// Cancel, Confirm and select-all are always executable; the per-row command is built with
        /// a null predicate instead.
        /// </summary>
        private bool CanExecuteCancelCommand(object d)
        {
            return true;
        }

        private bool CanExecuteConfirmCommand(object d)
        {
            return true;
        }

        private bool CanExecuteCheckbox_CertSelectionCheckedChanged(object d)
        {
            return true;
        }
        /// <summary>
        /// Returns codes from column 1 for rows whose column 0 parses as true, in table order; the
        /// flag is read through its string form via bool.Parse.
        /// </summary>
        private List<string> GetSelectedCertsFromGrid()
        {
            string sMethodName = "GetSelectedCertsFromGrid";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, null, null, null), LogLevel.Verbose);

            List<string> selectedCerts = new List<string>();

            var iColIndex1 = GridViewCertifications.Columns[0].ColumnName;
            var iColIndex2 = GridViewCertifications.Columns[1].ColumnName;

            for (int i = 0; i < GridViewCertifications.Rows.Count; i++)
            {                
                if ((bool.Parse(GridViewCertifications.Rows[i][iColIndex1].ToString())))
                {
                    selectedCerts.Add(GridViewCertifications.Rows[i][iColIndex2].ToString());
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, new ReturnValue() { Type = "List<string>", Value = selectedCerts }, null), LogLevel.Verbose);

            return selectedCerts;
        }

        /// <summary>
        /// Enables Confirm only when the checked set differs from the prior selection: with prior
        /// [A1, B2], checked [A1, C3] enables (C3 is new), [A1] enables (count differs), and [B2,
        /// A1] stays disabled because order is ignored.
        /// </summary>
        private void changeConfirmButtonStateBasedOnSelection()
        {

            string sMethodName = "changeConfirmButtonStateBasedOnSelection";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, null, null, null), LogLevel.Verbose);

            // Reset first so every path that does not explicitly enable leaves Confirm disabled.
            ConfirmBtnIsEnable = false;
            List<string> selectedCerts = GetSelectedCertsFromGrid();

            // With no prior selection, any checked row is enough to enable Confirm.
            if (_SelectedCalCertificationCodes != null && _SelectedCalCertificationCodes.Count > 0)
            {
                if (this._SelectedCalCertificationCodes.Count == selectedCerts.Count)
                {
                    foreach (var item in selectedCerts)
                    {
                        if (!_SelectedCalCertificationCodes.Contains(item))
                        {
                            ConfirmBtnIsEnable = true;
                            break;
                        }
                    }
                }
                else
                {
                    ConfirmBtnIsEnable = true;
                }
            }
            else if (selectedCerts.Count > 0)
            {
                ConfirmBtnIsEnable = true;
            }
            // Notified explicitly so the button refreshes even when the final value equals the
            // starting one.
            NotifyPropertyChanged(nameof(ConfirmBtnIsEnable));

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }

        public bool? GetDialogResult()
        {
            return _dialogResult;
        }

        /// <summary>
        /// Called by Confirm and Cancel; public so the opener can also preset or clear the result.
        /// </summary>
        public void SetDialogResult(bool? dialogResult)
        {
            _dialogResult = dialogResult;
        }

        #endregion

        #region - Constructors -

        /// <summary>
        /// Sets only the label strings and class name used in logs; services, part details and
        /// commands stay unset unless the three-argument constructor chains here.
        /// </summary>
        public CalCertSelectionViewModel(): base()
        {

            // Initialize strings displayed
            sClassName = "CalCertSelectionViewModel";
            _LableDialogTitle = (Application.Current.Resources["SelectCalibrationCertification_CertTypes"]) as string;
            _LableDialogMessage1 = (Application.Current.Resources["SelectCalibrationCertification_CertNumber"]) as string;
            _LableDialogMessage2 = (Application.Current.Resources["SelectCalibrationCertification_Msg"]) as string;
        }

        public CalCertSelectionViewModel(CalibrationPartNumberDetails vehicleCalibrationPartNumberDetails, List<string> selectedCalCertificationCodes, ZenvivanSpeedEcuCalibrationService zenvivansEcuCalibrationService ):this()
        {
            String sMethodName = "CalCertSelectionViewModel";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
            {
                List<Argument> arguments = new List<Argument>
                            {
                                new Argument{ Name = "vehicleCalibrationPartNumberDetails", Value = vehicleCalibrationPartNumberDetails, Type = "CalibrationPartNumberDetails"},
                                new Argument{ Name = "selectedCalCertificationCodes", Value = selectedCalCertificationCodes, Type = "List<string>" }
                            };
 
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "START", sClassName, sMethodName, arguments, null, null), LogLevel.Verbose);
            }

            // Both services are looked up by GUID accessor constants and cast with as, so a
            // service not implementing the expected interface leaves the field null.
            this._zenvivansEcuCalibrationService = zenvivansEcuCalibrationService;
            // Calibration Preferences service            
            pcsCDBS = zenvivansEcuCalibrationService.GetEcuCustomCalibrationService(new Guid(ZenvivanSpeedEcuCalibrationService.kZenvivansPreferenceEcuCalibrationServiceAccessor)) as IZenvivanCalPreferenceDBService;                
            // Speed_ECU Local DB Service
            eCalDBS = zenvivansEcuCalibrationService.GetEcuCustomCalibrationService(new Guid(ZenvivanSpeedEcuCalibrationService.kZenvivansSpeedEcuLocalDBCalibrationServiceAccessor)) as ISpeedECUCalibrationLocalDBService;

            // The list reference is kept, not copied, and serves as the baseline for every later
            // enablement check.
            this._CalibrationPartNumberDetails = vehicleCalibrationPartNumberDetails;
            this._SelectedCalCertificationCodes = selectedCalCertificationCodes;
            // Buttons            
            this.ConfirmCommand = new RelayCommand(o => ExecuteConfirmCommand(o), d => CanExecuteConfirmCommand(d));
            this.CancelCommand = new RelayCommand(o => ExecuteCancelCommand(o), d => CanExecuteCancelCommand(d));
            // Stored through the private setter so only the select-all flag's setter reaches it.
            SetCertSelectionCheckedCommand(new RelayCommand(o => ExecuteCheckbox_CertSelectionCheckedChanged(o), d => CanExecuteCheckbox_CertSelectionCheckedChanged(d)));
            // No can-execute predicate is given, so the per-row checkbox command is always
            // enabled.
            this.Checkbox_CertSelectionChangedCommand = new RelayCommand(o => ExecuteCheckbox_CertSelectionChanged(o), null);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "END", sClassName, sMethodName, null, null, null), LogLevel.Verbose);
        }
        #endregion

    }  
}
