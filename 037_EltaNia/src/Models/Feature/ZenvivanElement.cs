using System.ComponentModel;

namespace EltaNia.Models.Feature
{
    /// <summary>
    /// Base of the expandable rows the dashboards show. Derived rows raise PropertyChanged through
    /// the handler field.
    /// </summary>
    public class ZenvivanElement : INotifyPropertyChanged
    {
        protected PropertyChangedEventHandler PropertyChanged;

        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add { PropertyChanged += value; }
            remove { PropertyChanged -= value; }
        }

        public bool IsExpanded { get; set; }
    }
}
