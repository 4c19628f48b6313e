/*
 * Holds one node of a parameter tree for data binding. Each property raises a change notification
 * through SetPropertyValue from the base node type. Children, Ancestors and DropdownOptions start
 * as empty collections rather than null. SCMValue is the only property with logic: it remembers a
 * baseline value and publishes it through Original while the current value differs from it, so a
 * view can show what an edited value used to be.
 */
using Applications.Core;
using System.Collections.ObjectModel;

namespace EvsaNia.ViewModels
{
    public class FNPParameter : TreeViewItemNode
    {
        /// <summary>
        /// Empty while SCMValue matches its baseline; otherwise holds the baseline for display.
        /// </summary>
        private string original = string.Empty;
        private string name;
        private string scmValue;
        /// <summary>
        /// Baseline for SCMValue. It is filled from the prior value the first time a change arrives
        /// while it is null or empty, and is then kept.
        /// </summary>
        private string scmOriginalValue = string.Empty;
        private string featuresAndParamters;
        private string units;
        private global::Common.ValueDataType sCMValueType;
        private bool adjustable;
        private bool isFeature;
        private string featureIcon;
        /// <summary>
        /// Initialised here so bindings and callers can add items before any setter runs; a setter
        /// can still replace the collection or set it to null.
        /// </summary>
        private ObservableCollection<FNPParameter> children = new ObservableCollection<FNPParameter>();
        private ObservableCollection<FNPParameter> ancestors = new ObservableCollection<FNPParameter>();
        private ObservableCollection<string> dropdownOptions = new ObservableCollection<string>();

        public string Name
        {
            get { return name; }
            set { SetPropertyValue(ref name, value, true, nameof(Name)); }
        }

        public string FeaturesAndParamters
        {
            get { return featuresAndParamters; }
            set { SetPropertyValue(ref featuresAndParamters, value, true, nameof(FeaturesAndParamters)); }
        }

        public string SCMValue
        {
            get { return scmValue; }
            set
            {
                // Assigning the same value does nothing, so Original is neither recalculated nor
                // re-notified.
                if (scmValue != value)
                {
                    // Example: going from null to "5" copies null in, so the baseline stays empty.
                    // Editing "5" to "7" then copies "5" in as the baseline, so Original becomes
                    // "5". Editing back to "5" makes the two equal and clears Original to empty.
                    scmOriginalValue = string.IsNullOrEmpty(scmOriginalValue) ? scmValue : scmOriginalValue;
                    scmValue = value;
                    SetPropertyValue(ref scmValue, value, true, nameof(SCMValue));
                    if (scmValue == scmOriginalValue)
                    {
                        Original = string.Empty;
                        NotifyPropertyChanged(nameof(Original));
                    }
                    else
                    {
                        Original = scmOriginalValue;
                        NotifyPropertyChanged(nameof(Original));
                    }
                }
            }
        }

        public string Units
        {
            get { return units; }
            set { SetPropertyValue(ref units, value, true, nameof(Units)); }
        }

        public string Original
        {
            get { return original; }
            set { SetPropertyValue(ref original, value, true, nameof(Original)); }
        }

        public global::Common.ValueDataType SCMValueType
        {
            get { return sCMValueType; }
            set { SetPropertyValue(ref sCMValueType, value, true, nameof(SCMValueType)); }
        }

        public bool Adjustable
        {
            get { return adjustable; }
            set { SetPropertyValue(ref adjustable, value, true, nameof(Adjustable)); }
        }
        public bool IsFeature
        {
            get { return isFeature; }
            set { SetPropertyValue(ref isFeature, value, true, nameof(IsFeature)); }
        }
        public string FeatureIcon
        {
            get { return featureIcon; }
            set { SetPropertyValue(ref featureIcon, value, true, nameof(FeatureIcon)); }
        }
        public ObservableCollection<FNPParameter> Children 
        {
            get { return children; }
            set { SetPropertyValue(ref children, value, true, nameof(Children)); }
        }
        public ObservableCollection<FNPParameter> Ancestors 
        {
            get { return ancestors; }
            set { SetPropertyValue(ref ancestors, value, true, nameof(Ancestors)); }
        }
        public ObservableCollection<string> DropdownOptions 
        {
            get { return dropdownOptions; }
            set { SetPropertyValue(ref dropdownOptions, value, true, nameof(DropdownOptions)); }
        }
    }
}
