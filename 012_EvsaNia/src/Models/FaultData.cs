/*
 * Holds the fault data bound to a diagnostics view: active faults, fault history and freeze-frame
 * records, plus a control type and two flags. The three collections are created in the constructor
 * and are filled in place, so bindings to them see added and removed items.
 */
using Applications.Core;
using System.Collections.ObjectModel;

namespace EvsaNia.Models
{
    public class FaultsData : ObservableObject
    {
        private string _ControlType;
        private bool _DM3;
        private bool _DM11;
        public ObservableCollection<DiagnosticsFault> ActiveFaults { get; set; }
        public ObservableCollection<DiagnosticsFault> FaultHistory { get; set; }
        public ObservableCollection<BMCFreezeFrame> DTCInformation { get; set; }
        public string ControlType
        {
            get => _ControlType;
            set
            {
                // The equality check means PropertyChanged is raised only on a real change, unlike
                // DM3 and DM11.
                if (_ControlType != value)
                {
                    _ControlType = value;
                    NotifyPropertyChanged("ControlType");
                }
            }

        }
        public bool DM3
        {
            get { return _DM3; }
            set
            {
                // No equality check here, so every assignment raises PropertyChanged, even with
                // the same value.
                _DM3 = value;
                NotifyPropertyChanged("DM3");
            }
        }
        public bool DM11
        {
            get { return _DM11; }
            set
            {
                _DM11 = value;
                NotifyPropertyChanged("DM11");
            }
        }
        public FaultsData()
        {
            ActiveFaults = new ObservableCollection<DiagnosticsFault>();
            FaultHistory = new ObservableCollection<DiagnosticsFault>();
            DTCInformation = new ObservableCollection<BMCFreezeFrame>();
        }
    }

    /// <summary>
    /// Only strings, with no change notification, so edits made after a fault is bound are not
    /// pushed to the view.
    /// </summary>
    public class DiagnosticsFault : ObservableObject
    {
        public string SPN { get; set; }
        public string FMI { get; set; }
        public string TorlalorFaultCode { get; set; }
        public string Description { get; set; }
        public string LampColor { get; set; }
    }
}
