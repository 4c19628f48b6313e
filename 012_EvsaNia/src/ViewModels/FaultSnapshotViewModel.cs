/*
 * Builds a fault snapshot table for one DTC element: the constructor sets a message from the
 * element's id and description and turns the items of its first data record into rows with first-
 * and last-occurrence values, and the close command shuts the window given as the command
 * parameter. Entry and exit messages are written at debug level through the shared logger.
 */
using EltaNia.Models.Feature;
using Applications.Core;
using Common;
using Common.Models;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace EvsaNia.ViewModels
{
    public class FaultSnapshotViewModel : ViewModel
    {
        private ObservableCollection<SnapshotData> faultData;
        private string message;
        public ObservableCollection<SnapshotData> FaultData { get => faultData; set => SetPropertyValue(ref faultData, value); }
        public string Message { get => message; set => SetPropertyValue(ref message, value); }
        public ICommand CloseCommand { get; private set; }

        private string _className = "FaultSnapshotViewModel";

        public FaultSnapshotViewModel(DTCElement element)
        {
            string methodName = "FaultSnapshotViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> arguments = new List<Argument>()
                {
                    new Argument(){Name = "element", Value = element, Type = "DTCElement"}
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, methodName, arguments), LogLevel.DEBUG);
            }

            CloseCommand = new RelayCommand(Execute_CloseFaults, CanExecute_CloseFaults);
            Message = element.Id + " " + element.Description;
            FaultData = new ObservableCollection<SnapshotData>();

            // Rows are built from the first record's items only; the second record is read at the
            // same index, so it must hold at least as many items. An element with no records, or
            // whose records could not be read, yields no rows.
            for (int i = 0; element.DataRecords?.Count > 0 && i < element.DataRecords[0].DataItems.Count; ++i) {
                SnapshotData data = new SnapshotData();
                data.Description = element.DataRecords[0].DataItems[i].DisplayName;
                // A first record with RecordId 1 holds the first occurrence; any other id gives
                // the localized NOT_AVAILABLE resource text.
                data.First_Occurence = element.DataRecords[0].RecordId == 1 ? element.DataRecords[0].DataItems[i].DisplayValue : Application.Current.Resources["NOT_AVAILABLE"].ToString();
                data.Units = element.DataRecords[0].DataItems[i].DisplayUnit;
                // Last occurrence comes from the first record when its RecordId is 2, else from
                // the second record if one exists. Example: records with ids 1 and 2 fill both
                // columns; a single record with id 2 gives first N/A and last from it; a single id
                // 1 record gives last N/A.
                data.Last_Occurence = element.DataRecords[0].RecordId == 2 ? element.DataRecords[0].DataItems[i].DisplayValue : element.DataRecords.Count > 1 ? element.DataRecords[1].DataItems[i].DisplayValue : Application.Current.Resources["NOT_AVAILABLE"].ToString();
                FaultData.Add(data);
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, methodName), LogLevel.DEBUG);
        }

        /// <summary>
        /// The command parameter is expected to be the window to close.
        /// </summary>
        private void Execute_CloseFaults(object obj)
        {
            Window window = obj as Window;
            window.Close();
        }

        private bool CanExecute_CloseFaults(object obj)
        {
            return true;
        }
    }

    /// <summary>
    /// One table row; all values are kept as the display strings taken from the data items.
    /// </summary>
    public class SnapshotData
    {
        public string Description { get; set; }
        public string First_Occurence { get; set; }
        public string Last_Occurence { get; set; }
        public string Units { get; set; }
    }
}
