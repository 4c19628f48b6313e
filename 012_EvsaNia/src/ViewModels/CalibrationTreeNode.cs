/*
 * Represents one node of a calibration selection tree for data binding, holding a display header,
 * an optional data item and child nodes. The expansion, loading and loaded flags go through the
 * base class's SetPropertyValue. Opening a node that carries Data raises OnExpanded with that
 * node, so a subscriber knows which node opened. Children and Ancestors start as empty collections
 * and are not filled here.
 */
using EltaNia.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class CalibrationTreeNode : SystemFeatureViewModel
    {
        public string Header { get; set; }

        public ICalSelectionDataOM Data { get; set; }

        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller assigns null.
        /// </summary>
        public List<ICalSelectionDataOM> Tag { get; set; } = new List<ICalSelectionDataOM>();

        private bool _isExpanded;

        public bool IsExpanded
        {
            get    //getters
            {
                return _isExpanded;
            }
            set     //setters
            {
                // Returns early when the value is unchanged, so setting true again does not raise
                // OnExpanded a second time.
                if (_isExpanded == value) return;
                _isExpanded = value;
                SetPropertyValue(ref _isExpanded, value, true, "IsExpanded");

                // Only opening a node that has Data raises the event. Collapsing raises nothing,
                // and neither does a header-only node built by the parameterless constructor.
                if (_isExpanded == true && Data != null)
                {
                    OnExpanded?.Invoke(this);
                }
            }
        }

        public event System.Action<CalibrationTreeNode> OnExpanded;

        /// <summary>
        /// IsLoading and IsLoaded are independent flags that nothing here sets, so callers must
        /// keep them consistent.
        /// </summary>
        private bool _isLoading;

        public bool IsLoading
        {
            get    //getters
            {
                return _isLoading;
            }
            set     //setters
            {
                SetPropertyValue(ref _isLoading, value, true, "IsLoading");
            }
        }

        private bool _isLoaded;
        public bool IsLoaded
        {
            //getters
            get
            {
                return _isLoaded;
            }

            //setters
            set
            {
                SetPropertyValue(ref _isLoaded, value, true, "IsLoaded");
            }
        }

        public ObservableCollection<CalibrationTreeNode> Children { get; set; } = new ObservableCollection<CalibrationTreeNode>();

        public ObservableCollection<CalibrationTreeNode> Ancestors { get; set; } = new ObservableCollection<CalibrationTreeNode>();
        public CalibrationTreeNode()
        {

        }

        public CalibrationTreeNode(string name, ICalSelectionDataOM data)
        {
            this.Header = name;
            this.Data = data;
            this.Children = new ObservableCollection<CalibrationTreeNode>();
        }
    }
}
