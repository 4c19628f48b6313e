/*
 * Loads and shows the cell voltages and finger statuses for one of six selectable labels, and
 * draws the voltages as a column chart with colored bars. PopulateRowSection picks the first
 * label. The SelectedLabel setter then looks up the matching sections in GalrotecFeature and
 * builds the response collections. It also refills the static CollectionOfCellVoltages and the
 * checkbox panel's finger status list, then calls SetGraph and notifies the FCVMService. IsChecked
 * shows or hides the chart. The step buttons change the node number text that the read command and
 * the selection change pass to the service.
 */
#region

using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using EltaNia.Models;
using FendeDex.Models;
using FendeDex.Services;
using Applications.Core;
using Common;
using Common.Models;
using SkiaSharp;
using LiveChartsCore;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.ConditionalDraw;

#endregion

namespace EvsaNia.ViewModels
{
    /// <summary>
    /// View model class for FCVM Feature.
    /// </summary>
    public class FCVMViewModel : BaseGalrotecFeatureViewModel
    {

        /// <summary>
        /// Used as the class part of every trace log entry written here.
        /// </summary>
        private string _className = $"{nameof(FCVMViewModel)}";
        private CheckBoxPanelViewModel checkBoxPanelViewModel;
        private Visibility listBoxVisibility;
        private ObservableCollection<DataModelPanel> items;
        private ObservableCollection<DataModelPanel> readCellVoltageItems;
        private ObservableCollection<DataModelPanel> eFCVMCellVotageValues;
        private ObservableCollection<CellVoltage> eFCVMCellVoltagesResponse;
        private ObservableCollection<DataPanelViewModel> eFCVMFingerStatusResponse;
        private ObservableCollection<DataPanelViewModel> eFCVMFingerStatusWrite;
        private bool fingerStatusWriteEnable;
        private ObservableCollection<DataModelPanel> fingerStatusList;
        private ObservableCollection<DataModelPanel> cellVoltages;
        private string selectedLabel;
        private int selectedLabelColumn;

        private string _title;
        private Axis[] xAxes;
        private Axis[] yAxes;
        private bool isChecked;

        /// <summary>
        /// Sends a read request to the FCVMService using the current hydrogenId and node number
        /// text.
        /// </summary>
        public ICommand ReadCellVoltagesCommand { get; set; }

        /// <summary>
        /// Holds the toggle value from the last read command. A later label change passes it back
        /// to the service.
        /// </summary>
        public bool readCellVoltageToggle { get; set; }

        /// <summary>
        /// Set by the label switch to a value from 0 to 5. It stays 0 until a label from A1 to B3
        /// is chosen, and it is sent with every read request.
        /// </summary>
        public int hydrogenId{ get; set; }
        /// <summary>
        /// Initializes a new instance of the <see cref="FCVMViewModel"/> class.
        /// </summary>
        public FCVMViewModel()
        {
            string functionName = $"{nameof(FCVMViewModel)}";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, functionName), LogLevel.Trace);
            // galrotecService is read during construction, so its value at that point is the one
            // this panel keeps.
            checkBoxPanelViewModel = new CheckBoxPanelViewModel(galrotecService);
            // The chart area starts hidden and only becomes visible once SetGraph runs with
            // IsChecked true.
            listBoxVisibility = Visibility.Collapsed;
            EFCVMCellVotageValues = new ObservableCollection<DataModelPanel>();
            // Both step commands and the read command report they can always run, so they are
            // never disabled; any range handling happens inside the execute methods.
            NumericDecreaseButtonCommand = new RelayCommand(Execute_NumericDecreaseButtonCommand, CanExecute_NumericDecreaseButtonCommand);
            NumericIncreaseButtonCommand = new RelayCommand(Execute_NumericIncreaseButtonCommand, CanExecute_NumericIncreaseButtonCommand);
            ReadCellVoltagesCommand = new RelayCommand(ExecuteReadCellVoltagesCommand, CanExecuteReadCellVoltagesCommand);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, functionName), LogLevel.Trace);
        }

        /// <summary>
        /// The pattern accepts whole numbers with an optional leading '-'.
        /// </summary>
        private string textValidationValue = "^-?[0-9]+$";
        /// <summary>
        /// The pattern is only exposed here and is not applied by this class; the step buttons rely
        /// on short.TryParse instead.
        /// </summary>
        public string TextValidationValue
        {
            get => textValidationValue;
            set => SetPropertyValue(ref textValidationValue, value);
        }

        public ICommand NumericDecreaseButtonCommand { get; set; }

        public ICommand NumericIncreaseButtonCommand { get; set; }

        /// <summary>
        /// Starts at "1". This text is the node number read with Convert.ToInt32 by the read
        /// command and the label change, so it must hold a number whenever either runs.
        /// </summary>
        private string numericDisplayValueText = "1";
        public string NumericDisplayValueText
        {
            get => numericDisplayValueText;
            set => SetPropertyValue(ref numericDisplayValueText, value);
        }
        /// <summary>
        /// Decrement the Node value
        /// </summary>
        /// <param name="obj"></param>
        private void Execute_NumericDecreaseButtonCommand(object obj)
        {
            // Text that is not a number or falls outside -32768..32767 is left as it is.
            // Nothing holds the node number at a lower bound of 0 or 1.
            if (!short.TryParse(NumericDisplayValueText, out short nodeValue))
                return;
            // The subtraction is done as int, so stepping down from -32768 gives "-32769". The
            // next TryParse rejects that, so further presses do nothing.
            NumericDisplayValueText = (nodeValue - 1).ToString();
        }
        /// <summary>
        /// Check decrement button is enable or not
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecute_NumericDecreaseButtonCommand(object obj)
        {
            return true;
        }
        /// <summary>
        /// Check Increament button is enable or not
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private bool CanExecute_NumericIncreaseButtonCommand(object obj)
        {
            return true;
        }
        /// <summary>
        /// Increment the Node value
        /// </summary>
        /// <param name="obj"></param>
        private void Execute_NumericIncreaseButtonCommand(object obj)
        {
            // The value is parsed as a 16-bit number, so stepping up from 32767 goes outside the
            // Int16 range, and the next press after that does nothing.
            if (!short.TryParse(NumericDisplayValueText, out short nodeValue))
                return;
            NumericDisplayValueText = (nodeValue + 1).ToString();
        }
        /// <summary>
        /// Getter and Setter for checkBoxPanelViewModel 
        /// </summary>
        public CheckBoxPanelViewModel CheckBoxPanelViewModel
        {
            get => checkBoxPanelViewModel;
            set => SetPropertyValue(ref checkBoxPanelViewModel, value);
        }

        private bool CanExecuteReadCellVoltagesCommand(object readCellToggle)
        {
            return true;
        }

        private void ExecuteReadCellVoltagesCommand(object readCellToggle)
        {
            // The command parameter must be a boxed bool, because a null or other type fails at
            // this cast. Text in NumericDisplayValueText that is not a number makes
            // Convert.ToInt32 throw. The feature service must be an FCVMService for the call to
            // reach ReadCellVoltages.
            readCellVoltageToggle = (bool)readCellToggle;
            (galrotecService.galrotecFeatureService as FCVMService).ReadCellVoltages(hydrogenId, Convert.ToInt32(NumericDisplayValueText),readCellVoltageToggle);
        }
        /// <summary>
        /// The visibility of Graph `drawn when clicked on read cell voltage `
        /// </summary>
        public Visibility ListBoxVisibility
        {
            // Set only by the constructor and SetGraph: Visible while the chart is on and
            // Collapsed when it is off.
            get => listBoxVisibility;
            set => SetPropertyValue(ref listBoxVisibility, value);
        }
        /// <summary>
        /// This will trigger only after write the values to controller
        /// </summary>
        public ObservableCollection<DataModelPanel> Items
        {
            get => items;
            set => SetPropertyValue(ref items, value);
        }
        /// <summary>
        /// This collection used to display the only the Write values(no response collection included) 
        /// </summary>
        public ObservableCollection<DataModelPanel> ReadCellVoltageItems
        {
            get => readCellVoltageItems;
            set => SetPropertyValue(ref readCellVoltageItems, value);
        }
        /// <summary>
        /// Collection of Data panel view mode to display the cell voltage and its values in `CellVotageListBox`
        /// </summary>
        public ObservableCollection<DataModelPanel> EFCVMCellVotageValues
        {
            get => eFCVMCellVotageValues;
            set => SetPropertyValue(ref eFCVMCellVotageValues, value);
        }
        /// <summary>
        /// A collection of Read cell voltages response. This Collection will displayed on cell voltages tab
        /// </summary>
        public ObservableCollection<CellVoltage> EFCVMCellVoltagesResponse
        {
            get => eFCVMCellVoltagesResponse;
            set => SetPropertyValue(ref eFCVMCellVoltagesResponse, value);
        }
        /// <summary>
        /// Collection of Data panel view model to represent the Toggle button of Read finger status response
        /// </summary>
        public ObservableCollection<DataPanelViewModel> EFCVMFingerStatusResponse
        {
            get => eFCVMFingerStatusResponse;
            set => SetPropertyValue(ref eFCVMFingerStatusResponse, value);
        }
        /// <summary> 
        /// Collection of Data panel view model to represent the Toggle button of write finger status response
        /// </summary>
        public ObservableCollection<DataPanelViewModel> EFCVMFingerStatusWrite
        {
            get => eFCVMFingerStatusWrite;
            set => SetPropertyValue(ref eFCVMFingerStatusWrite, value);
        }
        /// <summary>
        /// collection of Item used to display the Reaming values on finger status tab.
        /// </summary>
        public ObservableCollection<DataModelPanel> FingerStatusList
        {
            get => fingerStatusList;
            set => SetPropertyValue(ref fingerStatusList, value);
        }
        /// <summary>
        /// Collection of Cell Voltages
        /// </summary>
        public ObservableCollection<DataModelPanel> CellVoltages
        {
            get => cellVoltages;
            set => SetPropertyValue(ref cellVoltages, value);
        }

        //A1,A2,A3-B1,B2,B3
        public ObservableCollection<string> Labels { get; } = new ObservableCollection<string>() { Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_A1"]), Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_A2"]), Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_A3"]),
                                                                                          Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_B1"]), Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_B2"]), Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_B3"]) };
        /// <summary>
        /// A property used to display the value what are clicked in Combobox
        /// </summary>
        public string SelectedLabel
        {
            get => selectedLabel;
            set
            {
                // The reload runs after every assignment, even one with the same label. So each
                // set rebuilds all collections, redraws the chart and calls the service again.
                SetPropertyValue(ref selectedLabel, value);
                SystemHydrognID_SelectionChanged();
            }
        }
        /// <summary>
        /// Select the Selected Item Element value based on the colmn using selecteditem.row.column
        /// </summary>
        public int SelectedLabelColumn
        {
            // Stored and notified only; nothing in this class reads it.
            get => selectedLabelColumn;
            set => SetPropertyValue(ref selectedLabelColumn, value);
        }

        /// <summary>
        /// list of cell voltages
        /// </summary>
        public static ObservableCollection<double> ListOfCellVoltages { get; set; }

        /// <summary>
        /// Series drawn on the cell voltage graph
        /// </summary>
        public ObservableCollection<ISeries> Series { get; set; }

        public string Title { get => _title; set => SetPropertyValue(ref _title, value); }

        public Axis[] XAxes
        {
            get => xAxes;
            set
            {
                SetPropertyValue(ref xAxes, value);
            }
        }

        public Axis[] YAxes
        {
            get => yAxes;
            set
            {
                yAxes = value;
                SetPropertyValue(ref yAxes, value);
            }
        }

        public bool IsChecked
        {
            get => isChecked;
            set
            {
                // The value is stored before SetGraph runs because SetGraph branches on IsChecked.
                SetPropertyValue(ref isChecked, value,true);
                SetGraph();
            }
        }

        private void SetGraph()
        {
            var functionName = $"{nameof(SetGraph)}";

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, functionName), LogLevel.Trace);


            // When the chart is off, no bars are built and Series is cleared instead.
            if (IsChecked)
            {
                ListBoxVisibility = Visibility.Visible;
                // A new collection replaces the old one each time, so the view only picks it up
                // through the notification at the end of the method.
                Series = new ObservableCollection<ISeries>();

                

                var clist = new ObservableCollection<double>();
                var fillColors = new ObservableCollection<SKColor>();
                int count = 0;
                // count walks the finger status list in step with the voltages, so entry n of
                // FingerStatusResponseList decides the color of bar n. That list needs at least as
                // many entries as there are voltages.
                foreach(var voltage in CollectionOfCellVoltages)
                {
                    SKColor color = SKColors.Gray;
                    // A checked finger status leaves its bar gray. Max and Min are still taken
                    // over all voltages, gray ones included. For example, with voltages 3.1, 2.8
                    // and 3.5 and only the second entry checked, the bars are blue, gray and
                    // green, and no bar is red.
                    if (!this.CheckBoxPanelViewModel.FingerStatusResponseList[count++].IsChecked)
                    {
                        // Max is tested first, so when every voltage is equal, each unchecked bar
                        // is green. With 3.1, 2.8 and 3.5 all unchecked, the bars are blue, red
                        // and green.
                        if (voltage == CollectionOfCellVoltages.Max())
                            color = SKColors.Green;
                        else if (voltage == CollectionOfCellVoltages.Min())
                            color = SKColors.Red;
                            else
                            color = SKColors.Blue;
                    }
                   
                    clist.Add(voltage);
                    fillColors.Add(color);
                }

                // iter is captured by the callback below and never reset. So colors are given out
                // in order to the first points measured, and later measure passes leave those
                // fills unchanged.
                int iter = 0;
                Series.Add(new ColumnSeries<double>
                {
                    Values = clist,
                    Stroke = new SolidColorPaint(SKColors.Green) { StrokeThickness = 1 },
                    IgnoresBarPosition = true,
                }.OnPointMeasured(point =>
                {
                    // The bound keeps iter within fillColors as long as the collection has not
                    // changed since the colors were built.
                    if (iter <= CollectionOfCellVoltages.Count() - 1)
                        point.Visual.Fill = new SolidColorPaint(fillColors[iter++]);
                }));

                //Axis Names

                XAxes = new Axis[]
     {
                    new Axis
                    {
                        
                        // The channel axis is fixed at 0 to 80, so any channel beyond 80 is drawn
                        // outside the visible range.
                        Name = Application.Current.Resources["GALROTEC_FCVM_CHANNELNUMBER"].ToString(),
                        NameTextSize = 15,
                        NamePaint = new SolidColorPaint(SKColors.White),
                        LabelsPaint = new SolidColorPaint(SKColors.White),
                        TextSize = 10,
                        MaxLimit = 80,
                        MinLimit=0
                    }
     };

                // The voltage axis is fixed at 0 to 10, so a voltage above 10 is cut off at the
                // top of the chart.
                YAxes = new Axis[]
                {
                    new Axis
                    {
                        Name = Application.Current.Resources["CELL_VOLTAGES"].ToString(),
                        NameTextSize = 15,
                        NamePaint = new SolidColorPaint(SKColors.White),
                        LabelsPaint = new SolidColorPaint(SKColors.White),
                        TextSize = 10,
                        MaxLimit = 10,
                        MinLimit=0
                    }
                };
            }
            else
            {
                // Clearing Series removes all bars. Turning the chart on again rebuilds them from
                // the current voltages.
                ListBoxVisibility = Visibility.Collapsed;
                Series = null;
            }
            // Series is a plain auto-property, so the view is only told it changed here, in both
            // branches.
            NotifyPropertyChanged("Series");
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, functionName), LogLevel.Trace);
        }
        /// <summary>
        /// property collection of cell voltages 
        /// </summary>
        public static ObservableCollection<double> CollectionOfCellVoltages { get; set; } = new ObservableCollection<double>();
        /// <summary>
        /// This function will call when the change the ComboBox Value
        /// </summary>
        private void SystemHydrognID_SelectionChanged()
        {
            string functionName = $"{nameof(SystemHydrognID_SelectionChanged)}";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, functionName), LogLevel.Trace);
            // These placeholders stay in use when the label matches neither group or the switch
            // below, so their Rows are what the builder receives.
            GalrotecFeatureSection row = new GalrotecFeatureSection();
            GalrotecFeatureSection row2 = new GalrotecFeatureSection();
            GalrotecFeatureSection row3 = new GalrotecFeatureSection();
            // The group is chosen by comparing against the resource texts. A1 to A3 share one cell
            // voltage section and one finger status section, and B1 to B3 share the other pair.
            if (SelectedLabel == Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_A1"]) || SelectedLabel == Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_A2"]) || SelectedLabel == Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_A3"]))
            {
                row = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOLTAGESRESPONSEA1A2A3").ToList().FirstOrDefault();
                row3 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMFINGERSTATUSRESPONSEA1A2A3").ToList().FirstOrDefault();
            }
            else if (SelectedLabel == Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_B1"]) || SelectedLabel == Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_B2"]) || SelectedLabel == Convert.ToString(Application.Current.Resources["GALROTEC_FCVM_READ_VOLTAGE_B3"]))
            {
                row = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOLTAGESRESPONSEB1B2B3").ToList().FirstOrDefault();
                row3 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMFINGERSTATUSRESPONSEB1B2B3").ToList().FirstOrDefault();
            }
            ObservableCollection<DataModelPanel> dataModelpanel = DataModelBuilder.GetDataModelPanelDataForHeader(row.Rows);
            EFCVMCellVoltagesResponse = new ObservableCollection<CellVoltage>();
            // GetCellVotage also replaces the static CollectionOfCellVoltages. It must run before
            // SetGraph, which reads that collection.
            EFCVMCellVoltagesResponse = GetCellVotage(dataModelpanel);
            // The finger statuses must be in place before SetGraph, which indexes this list in
            // step with the voltages.
            this.CheckBoxPanelViewModel.FingerStatusResponseList = (GetReadFingureStatus(DataModelBuilder.GetDataModelPanelDataForHeader(row3.Rows)));
            // The cases compare against the literal texts "A1" to "B3", not the resource values
            // used above. For any other text, row2 stays a placeholder and hydrogenId keeps its
            // previous value.
            switch (SelectedLabel)
            {
                case "A1":
                    row2 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOTAGEVALUESA1").ToList().FirstOrDefault();
                    // The labels map in order to ids: A1 to 0, A2 to 1, A3 to 2, B1 to 3, B2 to 4
                    // and B3 to 5.
                    hydrogenId = 0;
                    break;
                case "A2":
                    row2 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOTAGEVALUESA2").ToList().FirstOrDefault();
                    hydrogenId = 1;
                    break;
                case "A3":
                    row2 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOTAGEVALUESA3").ToList().FirstOrDefault();
                    hydrogenId = 2;
                    break;
                case "B1":
                    row2 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOTAGEVALUESB1").ToList().FirstOrDefault();
                    hydrogenId = 3;
                    break;
                case "B2":
                    row2 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOTAGEVALUESB2").ToList().FirstOrDefault();
                    hydrogenId = 4;
                    break;
                case "B3":
                    row2 = GalrotecFeature.Sections.Where(x => x.ID == "EFCVMCELLVOTAGEVALUESB3").ToList().FirstOrDefault();
                    hydrogenId = 5;
                    break;
            }
            // The per-label values come from the section picked by the switch, while the voltages
            // and finger statuses above come from the group section.
            EFCVMCellVotageValues = DataModelBuilder.GetDataModelPanelDataForHeader(row2.Rows);
            // The chart is redrawn with the new data only if IsChecked is true. After that, the
            // service gets the new label, the node number and the last read toggle.
            SetGraph();
            ((galrotecService.galrotecFeatureService) as FCVMService).SystemHydrognIDChange(SelectedLabel,Convert.ToInt32(NumericDisplayValueText),readCellVoltageToggle);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, functionName), LogLevel.Trace);
        }

        /// <summary>
        /// Get the Cell voltages based on the System Hydrogen Key Switch 
        /// </summary>
        /// <param name="dataModelPanel"></param>
        /// <returns></returns>
        private ObservableCollection<CellVoltage> GetCellVotage(ObservableCollection<DataModelPanel> dataModelPanel)
        {
            // The static collection is replaced with a new instance, not cleared. Code holding the
            // earlier instance keeps the old values, and every view model shares the new one.
            ObservableCollection<CellVoltage> cellVoltagesResponse = new ObservableCollection<CellVoltage>();
            CollectionOfCellVoltages = new ObservableCollection<double>();
            int count = 0;
            foreach (var rowData in dataModelPanel)
            {
                CellVoltage cellVoltage = new CellVoltage();
                // Channel names are numbered from 1; for example, the third row becomes the
                // channel resource text followed by " 3".
                cellVoltage.DisplayName = Application.Current.Resources["GALROTEC_FCVM_CHANNEL"].ToString() + " " + (count+1).ToString();
                cellVoltage.DisplayValue = ((GalrotecFeatureSectionRow)rowData.DataRow).Parameter.DisplayValue;
                cellVoltage.FCVMDataRow =(GalrotecFeatureSectionRow) rowData.DataRow;
                count++;
                CollectionOfCellVoltages.Add(Convert.ToDouble(cellVoltage.DisplayValue));
                cellVoltagesResponse.Add(cellVoltage);
            }
            return cellVoltagesResponse;
        }
        /// <summary>
        /// Convert Data panel view models into Read finger status(response) 
        /// </summary>
        /// <param name="dataModelPanel"></param>
        /// <returns></returns>
        private ObservableCollection<ReadFingerStatus> GetReadFingureStatus(ObservableCollection<DataModelPanel> dataModelPanel)
        {
            ObservableCollection<ReadFingerStatus> fingerStatusRequest = new ObservableCollection<ReadFingerStatus>();
            foreach (var rowData in dataModelPanel)
            {
                ReadFingerStatus fingerStatus = new ReadFingerStatus();
                fingerStatus.ID = ((GalrotecFeatureSectionRow)rowData.DataRow).Parameter.ID;
                // Only the exact text "0" counts as unchecked. "1", "2" or any other text marks
                // the finger status as checked.
                fingerStatus.IsChecked = (((GalrotecFeatureSectionRow)rowData.DataRow).Parameter.DisplayValue == "0" ? false : true);
                fingerStatusRequest.Add(fingerStatus);
            }
            return fingerStatusRequest;
        }
        /// <summary>
        /// Populates the DataRow on the view models
        /// </summary>
        public override void PopulateRowSection()
        {
            string functionName = $"{nameof(PopulateRowSection)}";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Entered ", _className, functionName), LogLevel.Trace);
            if (Labels != null && Labels.Count > 0)
            {
                // Labels always has six entries here, so this assignment always runs. It goes
                // through the SelectedLabel setter, which performs the full load for the first
                // label.
                SelectedLabel = Labels[0];
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exiting ", _className, functionName), LogLevel.Trace);
        }
    }
}
