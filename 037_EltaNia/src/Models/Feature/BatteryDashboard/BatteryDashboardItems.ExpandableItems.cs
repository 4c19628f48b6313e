/*
 * Models battery dashboard rows: a container holding a list of items, and item and subsystem types
 * that each keep their own expanded flag. Each of those types raises a property-change
 * notification named IsExpanded whenever the flag is set.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace EltaNia.Models.Feature.BatteryDashboard
{
    public partial class BatteryDashboardItems : ZenvivanElement
    {
        /// <summary>
        /// There is no initializer, so the list stays null until a caller assigns it.
        /// </summary>
        public List<BatteryDashboardItem> batteryDashboardItems { get; set; }
    }

    public class BatteryDashboardItem : ZenvivanElement
    {
        /// <summary>
        /// Items start expandable, and CanExpand raises no notification, so a later change to it is
        /// not announced.
        /// </summary>
        private bool canExpand = true;
        public event PropertyChangedEventHandler PropertyChanged;
        private bool isExpanded = false;
        /// <summary>
        /// The new keyword hides the base member, so code that holds a ZenvivanElement reference
        /// reads the base value instead.
        /// </summary>
        public new bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                // Notifies on every set, even when the value is unchanged, and the event raised is
                // the one declared in this class.
                isExpanded = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }
        public bool CanExpand { get => canExpand; set => canExpand = value; }
    }


    public class SubsystemData : ZenvivanElement
    {
        private bool isExpanded = false;
        public new bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                isExpanded = value;
                this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsExpanded"));
            }
        }
    }
}
