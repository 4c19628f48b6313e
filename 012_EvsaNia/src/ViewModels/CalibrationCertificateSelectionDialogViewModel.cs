/*
 * Backs a dialog in which the user ticks calibration certificates for one part number and confirms
 * the choice. The constructor only stores its inputs, resolves two database services and builds
 * the commands; the grid is filled only when the load method runs after it. That method builds a
 * three-column table (tick, certificate code, agency) from the local database's codes, pre-ticking
 * codes already in the starting list. Each tick change re-reads the ticks from the table and
 * enables Confirm only when the ticked set differs from that starting list. Confirming stores the
 * ticked codes as the "SelectedCertification" preference.
 */
using Applications.Core;
using Common;
using Common.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;
using EltaNia.Services;

namespace EvsaNia.ViewModels
{
    internal class CalibrationCertificateSelectionDialogViewModel : SystemFeatureViewModel
    {

        private CalibrationPartNumberDetails calibrationPartNumberDetails;
        /// <summary>
        /// Codes selected before the dialog opened, used both to pre-tick rows on load and as the
        /// baseline Confirm is compared against; null is treated as no prior selection in both
        /// places.
        /// </summary>
        private List<string> currentSelectedCertificatesList;
        private bool _confirmBtnIsEnable;
        /// <summary>
        /// Both services are looked up by GUID in the constructor; the `as` cast leaves a field
        /// null when the returned object does not implement that interface.
        /// </summary>
        private IZenvivanCalPreferenceDBService _zenvivanCalPreferenceDBService;
        private ISpeedECUCalibrationLocalDBService _speedECUCalibrationLocalDBService;
        /// <summary>
        /// Column 0 is the bool tick and column 1 the certificate code; select-all and the
        /// read-back method address columns by position, so the order set in the load method must
        /// be kept.
        /// </summary>
        private DataTable _gridViewCertifications;
        private DataView _gridViewCertificationsList;
        private bool _selectAllCheckBoxIsChecked;

        public ICommand Checkbox_CertificateSelectionCheckedChanged { get; private set; }
        public ICommand ConfirmCommand { get; private set; }
        public ICommand Checkbox_CertificateSelectionChangedCommand { get; private set; }
        public bool? DialogResult { get; set; }

        private string _className = "CalibrationCertificateSelectionDialogViewModel";

        private readonly ZenvivanSpeedEcuCalibrationService _zenvivanSpeedEcuCalibrationService;
        /// <summary>
        /// Leaves services, lists and commands null; with the commands null, the select-all
        /// setter's `?.Execute` does nothing.
        /// </summary>
        public CalibrationCertificateSelectionDialogViewModel() { }
        public CalibrationCertificateSelectionDialogViewModel(CalibrationPartNumberDetails calibrationPartNumberDetails, List<string> currentSelectedCertificatesList, ZenvivanSpeedEcuCalibrationService zenvivanSpeedEcuCalibrationService)
        {

                const string currentMethod = "CalibrationCertificateSelectionDialogViewModel";
                if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUGGING)) MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod, new List<Argument>() { new Argument() { Name = "calibrationPartNumberDetails", Value = calibrationPartNumberDetails, Type = "CalibrationPartNumberDetails" }, new Argument() { Name = "currentSelectedCertificatesList", Value = currentSelectedCertificatesList, Type = "List<string>" } }));

                if (zenvivanSpeedEcuCalibrationService != null)
                {
                    _zenvivanSpeedEcuCalibrationService = zenvivanSpeedEcuCalibrationService;
                    _zenvivanCalPreferenceDBService = _zenvivanSpeedEcuCalibrationService.GetEcuCustomCalibrationService(new Guid("{05DCB1D5-505A-4D23-A189-C1EB3A30B924}")) as IZenvivanCalPreferenceDBService;
                    _speedECUCalibrationLocalDBService = _zenvivanSpeedEcuCalibrationService.GetEcuCustomCalibrationService(new Guid("{485D7859-D283-4FA8-A11A-220B68B19CC9}")) as ISpeedECUCalibrationLocalDBService;
                }

                this.calibrationPartNumberDetails = calibrationPartNumberDetails;
                this.currentSelectedCertificatesList = currentSelectedCertificatesList;

                // Confirm's CanExecute always returns true, so the button's enabled state is
                // driven by ConfirmBtnIsEnable instead.
                ConfirmCommand = new RelayCommand(ExecuteConfirmCommand, CanExecute_ConfirmCommand);
                Checkbox_CertificateSelectionCheckedChanged = new RelayCommand(ExecuteCheckbox_CertificateSelectionCheckedChanged, CanExecute_Checkbox_CertificateSelectionCheckedChanged);
                // Created without a CanExecute predicate.
                Checkbox_CertificateSelectionChangedCommand = new RelayCommand(ExecuteCheckbox_CertificateSelectionChanged);

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod));
        }

        public bool ConfirmBtnIsEnable
        {
            get { return _confirmBtnIsEnable; }
            set { SetPropertyValue<bool>(ref _confirmBtnIsEnable, value, true, "ConfirmBtnIsEnable"); }
        }

        public DataTable GridViewCertifications
        {
            get
            {
                return _gridViewCertifications;
            }
            set
            {
                SetPropertyValue(ref _gridViewCertifications, value, true, "GridViewCertifications");
            }
        }

        public DataView GridViewCertificationsList
        {
            get
            {
                return _gridViewCertificationsList;
            }
            set
            {
                SetPropertyValue(ref _gridViewCertificationsList, value, true, "GridViewCertificationsList");
            }
        }

        public bool SelectAllCheckBoxIsChecked
        {
            get
            {
                return _selectAllCheckBoxIsChecked;
            }
            set
            {
                if (_selectAllCheckBoxIsChecked != value)
                {
                    SetPropertyValue(ref _selectAllCheckBoxIsChecked, value, true, "SelectAllCheckBoxIsChecked");
                    // Changing select-all runs the command with the new value, which writes that
                    // value into every row's tick and recomputes Confirm; the inequality check
                    // above stops a repeated value from rewriting the rows.
                    Checkbox_CertificateSelectionCheckedChanged?.Execute(SelectAllCheckBoxIsChecked);
                }
            }
        }

        private void ExecuteConfirmCommand(object obj)
        {

                const string currentMethod = "ExecuteConfirmCommand";
                if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUGGING)) MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod, new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } }));

                // DialogResult is set even when the preference service is null and nothing gets
                // stored.
                DialogResult = true;
                // Codes are joined in row order, e.g. A and C ticked gives "A,C"; with nothing
                // ticked an empty string is stored.
                string selectionCertsStr = string.Join(",",GetSelectedCertsFromGrid());
                if (_zenvivanCalPreferenceDBService != null)
                {
                    // Update if the key exists, otherwise add, so each confirm leaves one record
                    // for the key.
                    if (_zenvivanCalPreferenceDBService.HasCalPreferences("SelectedCertification"))
                    {
                        _zenvivanCalPreferenceDBService.UpdateCalPreference("SelectedCertification", selectionCertsStr);
                    }
                    else
                    {
                        _zenvivanCalPreferenceDBService.AddCalPreferenceRecord(new Tuple<string, string>("SelectedCertification", selectionCertsStr));
                    }
                }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod));
        }

        private void ExecuteCheckbox_CertificateSelectionChanged(object row)
        {

                const string currentMethod = "ExecuteCheckbox_CertificateSelectionChanged";
                if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUGGING)) MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod, new List<Argument>() { new Argument() { Name = "row", Value = row, Type = "object" } }));

            if (GridViewCertificationsList != null)
            {
                // Recalculated on every tick change, also when the last tick is cleared, as the
                // select-all command does for an empty selection.
                ChangeConfirmButtonStateBasedOnSelection();
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod));
        }

        private void ExecuteCheckbox_CertificateSelectionCheckedChanged(object obj)
        {
                const string currentMethod = "ExecuteCheckbox_CertificateSelectionCheckedChanged";
                if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUGGING)) MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod, new List<Argument>() { new Argument() { Name = "obj", Value = obj, Type = "object" } }));

            // Any argument that is not a bool, including null, counts as false and unticks every
            // row.
            bool isSeclectAll = obj is bool && (bool)obj;
            if (GridViewCertifications != null)
            {
                string colIsSelectedName = GridViewCertifications.Columns[0].ColumnName;
                for (int i = 0; i < GridViewCertifications.Rows.Count; i++)
                {
                    GridViewCertifications.Rows[i][colIsSelectedName] = isSeclectAll;

                }
                // The table's default view is assigned again to the bound view property after the
                // bulk write.
                GridViewCertificationsList = GridViewCertifications.DefaultView;
            }
            // Recomputed after the bulk write, because ticking or unticking all rows can make the
            // set equal to or different from the starting list.
            ChangeConfirmButtonStateBasedOnSelection();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod));
        }

        public void ExecuteCalibrationCertificateSelectionDialogLoadCommand()
        {
                const string currentMethod = "ExecuteCalibrationCertificateSelectionDialogLoadCommand";
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod));

                //Add empty columns
                DataTable dataTable = new DataTable();
                // Added in this order so the tick lands at index 0 and the code at index 1,
                // matching the positional reads elsewhere.
                string isSelectedColName = "IsSelected";
                string certificationColName = "Certification";
                string agencyColName = "Agency";

                dataTable.Columns.Add(isSelectedColName, typeof(bool));
                dataTable.Columns.Add(certificationColName, typeof(string));
                dataTable.Columns.Add(agencyColName, typeof(string));
                // Confirm starts disabled; it becomes enabled only after a tick change makes the
                // selection differ.
                ConfirmBtnIsEnable = false;
                //Add Data
                Dictionary<string, string> currentCertificateCodes = _speedECUCalibrationLocalDBService.GetCalibrationCertificationCodes(calibrationPartNumberDetails);
                // When the service returns null, the grid properties and select-all keep their
                // earlier values, which are null and false on a first load.
                if (currentCertificateCodes != null)
                {
                    foreach (KeyValuePair<string, string> cert in currentCertificateCodes)
                    {
                        bool isSelected = false;
                        // List<string>.Contains uses ordinary string equality, so a code is
                        // pre-ticked only on an exact, case-sensitive match.
                        if (currentSelectedCertificatesList != null && currentSelectedCertificatesList.Contains(cert.Key))
                        {
                            isSelected = true;
                        }
                        dataTable.Rows.Add(isSelected, cert.Key, cert.Value);
                    }

                    GridViewCertifications = dataTable;
                    GridViewCertificationsList = dataTable.DefaultView;
                    NotifyPropertyChanged("GridViewCertifications");
                    NotifyPropertyChanged("GridViewCertificationsList");
                    // Ticked when every row is pre-ticked, e.g. 3 codes all in the starting list
                    // gives 3 == 3; an empty dictionary also gives 0 == 0, true. Becoming true
                    // runs the select-all command, which rewrites true into rows already ticked
                    // and leaves Confirm disabled.
                    SelectAllCheckBoxIsChecked = GetSelectedCertsFromGrid().Count == currentCertificateCodes.Count;
                    NotifyPropertyChanged("SelectAllCheckBoxIsChecked");
                }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod));
        }

        #region Can Execute Method

        /// <summary>
        /// Always executable.
        /// </summary>
        private bool CanExecute_ConfirmCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Always executable.
        /// </summary>
        private bool CanExecute_Checkbox_CertificateSelectionCheckedChanged(object obj)
        {
            return true;
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Reads ticks from the table, not the view, so a sort or filter on the view does not
        /// change the result; returns an empty list when no table is loaded.
        /// </summary>
        private List<string> GetSelectedCertsFromGrid()
        {
                const string currentMethod = "GetSelectedCertsFromGrid";
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod));

                List<string> selectedCerts = new List<string>();
                if (GridViewCertifications != null)
                {
                    string colIsSelectedName = GridViewCertifications.Columns[0]?.ColumnName;
                    string colCertificate = GridViewCertifications.Columns[1]?.ColumnName;
                    for (int i = 0; i < GridViewCertifications.Rows?.Count; i++)
                    {
                        // The tick cell is turned into text and parsed back, so a bool cell's
                        // "True"/"False" text parses to its value.
                        if (bool.Parse(GridViewCertifications.Rows[i][colIsSelectedName]?.ToString()))
                        {
                            selectedCerts.Add(GridViewCertifications.Rows[i][colCertificate]?.ToString());
                        }
                }
                }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod, null, new ReturnValue{ Type = "List<string>", Value = selectedCerts }));
            return selectedCerts;
        }

        /// <summary>
        /// Enables Confirm only when the ticked set differs from the starting list. Example with
        /// baseline {A,B}: ticking {A,C} gives equal counts but C is new, so enabled; {B,A}
        /// matches, so disabled; {A} has a different count, so enabled. With a null or empty
        /// baseline, any single tick enables it.
        /// </summary>
        private void ChangeConfirmButtonStateBasedOnSelection()
        {
                const string currentMethod = "ChangeConfirmButtonStateBasedOnSelection";
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Entered ", _className, currentMethod));

                // Resetting first means each branch below only needs to switch the button on.
                ConfirmBtnIsEnable = false;
                List<string> allSelectedCertifications = GetSelectedCertsFromGrid();
                if (currentSelectedCertificatesList != null && currentSelectedCertificatesList.Count > 0)
                {
                    // With equal counts, finding one ticked code missing from the baseline is
                    // enough to prove the sets differ.
                    if (currentSelectedCertificatesList.Count == allSelectedCertifications?.Count && allSelectedCertifications != null)
                    {
                        foreach (string newSelectedCertification in allSelectedCertifications)
                        {
                            if (!currentSelectedCertificatesList.Contains(newSelectedCertification))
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
                else if (allSelectedCertifications?.Count > 0)
                {
                    ConfirmBtnIsEnable = true;
                }
                // Raised explicitly after the branches have settled the final state.
                NotifyPropertyChanged("ConfirmBtnIsEnable");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUGGING, "Exiting ", _className, currentMethod));
        }
        #endregion
    }
}
