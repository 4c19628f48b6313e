/*
 * Drives a service screen: a seven-row grid of service values, a system data panel and three reset
 * or mode commands. The constructor wires each command to a handler that casts the inherited
 * feature service to ServiceTabService and calls one of its operations. It also creates the grid
 * rows with headers read from application resources. PopulateRowSection then fills ServiceTabData
 * from the SERVICESYSTEMDATA section. From the first row of the SERVICEFCPM table section, it
 * copies cell values into the grid rows whose header text equals a table key.
 */
namespace EvsaNia.ViewModels
{
    #region using

    using EvsaNia.Models;
    using Applications.Core;
    using BaseServices.Models;
    using global::Common;
    using global::Common.Models;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Windows;

    using System.Windows.Input;
    using System.Collections.ObjectModel;
    using FendeDex.Services;
    using FendeDex.Models;

    #endregion using

    public class ServiceTabViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "ServiceTabViewModel";

        public ServiceTabViewModel()
        {
            string methodName = "ServiceTabViewModel";

            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", _className, methodName), LogLevel.MethodEntryExit);

            // Each CanExecute handler returns true, so the commands are enabled without condition.
            this.ResettableCommand = new RelayCommand(this.ExecuteResettableCommand, this.CanExecute_ResettableCommand);
            this.LatchedCommand = new RelayCommand(this.ExecuteLatchedCommand, this.CanExecute_LatchedCommand);
            this.SkipFreezModeCommand = new RelayCommand(this.ExecuteSkipFreezModeCommand, this.CanExecute_SkipFreezModeCommand);

            // The rows come in a fixed order, and each header is the resolved text of a resource
            // key, not the key itself. PopulateRowSection compares table keys against this
            // resolved text. Every key must exist in the resources, because a missing entry gives
            // null and ToString then throws.
            this.ServiceGridData = new ObservableCollection<ServiceDatagrid>
            {
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_BLOWER"].ToString() },
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_AIR"].ToString() },
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_CATHODE"].ToString() },
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_H2"].ToString() },
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_H2SUPPLY"].ToString() },
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_PURGE"].ToString() },
                new ServiceDatagrid { FCVMHeader = Application.Current.Resources["GALROTEC_SERVICEROW_RUN"].ToString() },
            };

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", _className, methodName), LogLevel.MethodEntryExit);
        }

        #region BindingProperty
        /// <summary>
        /// Stays null until a SERVICESYSTEMDATA section is processed.
        /// </summary>
        private DataPanelViewModel serviceTabData;

        public ObservableCollection<ServiceDatagrid> ServiceGridData
        {
            get { return this.serviceGridData; }
            set { this.SetPropertyValue(ref this.serviceGridData, value); }
        }

        public DataPanelViewModel ServiceTabData
        {
            get { return this.serviceTabData; }
            set { this.SetPropertyValue(ref this.serviceTabData, value); }
        }

        #endregion

        #region Properties

        public ICommand ResettableCommand { get; private set; }
        public ICommand LatchedCommand { get; private set; }
        public ICommand SkipFreezModeCommand { get; private set; }

        public string ServiceA1RestartValue
        {
            get { return this.serviceA1RestartValue; }
            set { this.SetPropertyValue(ref this.serviceA1RestartValue, value); }
        }

        public string ServiceA2RestartValue
        {
            get { return this.serviceA2RestartValue; }
            set { this.SetPropertyValue(ref this.serviceA2RestartValue, value); }
        }

        public string ServiceA3RestartValue
        {
            get { return this.serviceA3RestartValue; }
            set { this.SetPropertyValue(ref this.serviceA3RestartValue, value); }
        }

        public string ServiceA4RestartValue
        {
            get { return this.serviceA4RestartValue; }
            set { this.SetPropertyValue(ref this.serviceA4RestartValue, value); }
        }

        public string ServiceA5RestartValue
        {
            get { return this.serviceA5RestartValue; }
            set { this.SetPropertyValue(ref this.serviceA5RestartValue, value); }
        }

        public string ServiceA6RestartValue
        {
            get { return this.serviceA6RestartValue; }
            set { this.SetPropertyValue(ref this.serviceA6RestartValue, value); }
        }
        #endregion Properties

        #region Fields

        /// <summary>
        /// The constructor replaces this empty collection with the seven-row one.
        /// </summary>
        private ObservableCollection<ServiceDatagrid> serviceGridData = new ObservableCollection<ServiceDatagrid>();

        /// <summary>
        /// Each restart value starts as the string 0 and changes only through its setter.
        /// </summary>
        private string serviceA1RestartValue = "0";
        private string serviceA2RestartValue = "0";
        private string serviceA3RestartValue = "0";
        private string serviceA4RestartValue = "0";
        private string serviceA5RestartValue = "0";
        private string serviceA6RestartValue = "0";

        #endregion Fields
        /// <summary>
        /// A field initializer, so the resource lookup runs when the instance is created, before
        /// the constructor body. The key must exist for the same reason as the grid headers.
        /// </summary>
        private string serviceTabLbl = Application.Current.Resources["GALROTEC_SERVICE_SERVICEFREEZE"].ToString();
        public string ServiceTabLbl
        {
            get { return this.serviceTabLbl; }
            set { this.SetPropertyValue(ref this.serviceTabLbl, value); }
        }
        #region Methods

        /// <summary>
        /// Walks the sections once. Only the two IDs below are handled; any other section is
        /// skipped.
        /// </summary>
        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", _className, methodName), LogLevel.MethodEntryExit);

            foreach (GalrotecFeatureSection section in GalrotecFeature.Sections)
            {
                GalrotecTableDataRow tRows;

                switch (section.ID)
                {
                    case "SERVICESYSTEMDATA":

                        // A new panel is built on every call, so repeating the population replaces
                        // the previous panel rather than adding rows to it.
                        this.ServiceTabData = new DataPanelViewModel();
                        this.ServiceTabData.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.ServiceTabData.Parameters);
                        break;

                    case "SERVICEFCPM":
                        // Only the first row of the section is read, and it must be a
                        // GalrotecTableDataRow or the cast throws.
                        tRows = (GalrotecTableDataRow)section.Rows[0];
                        // For each grid row, every table entry is scanned for a key equal to that
                        // row's header. Dictionary keys are unique, so at most one entry matches a
                        // row. Example: an entry keyed by the AIR header text whose content holds
                        // A1 and B3 sets those two cells of the second grid row. Its other four
                        // cells keep their earlier values.
                        foreach (ServiceDatagrid serData in this.ServiceGridData)
                        {
                            foreach (KeyValuePair<string, Dictionary<string, IParameter>> subject in tRows.TableRowData)
                            {
                                string key = subject.Key;
                                Dictionary<string, IParameter> content = subject.Value;

                                if (serData.FCVMHeader == key)
                                {
                                    foreach (KeyValuePair<string, IParameter> data in content)
                                    {
                                        // Content keys other than A1, A2, A3, B1, B2 and B3 are
                                        // ignored. The grid shows each parameter's DisplayValue.
                                        switch (data.Key)
                                        {
                                            case "A1":
                                                serData.A1 = data.Value.DisplayValue;
                                                break;
                                            case "A2":
                                                serData.A2 = data.Value.DisplayValue;
                                                break;
                                            case "A3":
                                                serData.A3 = data.Value.DisplayValue;
                                                break;
                                            case "B1":
                                                serData.B1 = data.Value.DisplayValue;
                                                break;
                                            case "B2":
                                                serData.B2 = data.Value.DisplayValue;
                                                break;
                                            case "B3":
                                                serData.B3 = data.Value.DisplayValue;
                                                break;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                }
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", _className, methodName), LogLevel.MethodEntryExit);
        }

        private bool CanExecute_LatchedCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// Asks the service to reset latched alarms and faults. The command parameter is not used.
        /// </summary>
        private void ExecuteLatchedCommand(object obj)
        {
            (galrotecService.galrotecFeatureService as ServiceTabService).ResetLatchedAlarmsAndFault();
        }

        /// <summary>
        /// Asks the service to reset resettable alarms and faults. The command parameter is not
        /// used.
        /// </summary>
        private void ExecuteResettableCommand(object obj)
        {
            (galrotecService.galrotecFeatureService as ServiceTabService).ResetResettableAlarmsAndFaults();
        }

        private bool CanExecute_ResettableCommand(object obj)
        {
            return true;
        }

        private bool CanExecute_SkipFreezModeCommand(object obj)
        {
            return true;
        }

        /// <summary>
        /// The command parameter must be a boxed bool or the cast throws; its value is passed to
        /// SkipFreezModeAfterShutdown.
        /// </summary>
        private void ExecuteSkipFreezModeCommand(object state)
        {
            (galrotecService.galrotecFeatureService as ServiceTabService).SkipFreezModeAfterShutdown((bool)state);
        }

        #endregion Methods
    }
}
