/*
 * Model classes describe a feature screen: a feature holds a list of sections, and each section
 * subclass sets its own section type in its constructor. Input and footer sections hold lists of
 * inputs, which may be plain inputs, dropdowns or arrays of nested inputs. Some properties are
 * written through SetPropertyValue from the ObservableObject base, while others assign their field
 * directly. Whatever change handling the base class provides therefore applies only to the
 * properties routed through it.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using BaseServices.Models;

namespace EltaNia.Models.Feature.DTSF
{
    public class DTSFFeature : Applications.Core.ObservableObject
    {
        string id;
        string name;
        public string Id { get => id; set => id = value; }
        /// <summary>
        /// Name goes through SetPropertyValue, but Id assigns its field directly.
        /// </summary>
        public string Name { get => name; set => SetPropertyValue(ref name, value); }

        List<DTSFFeatureSection> sections;
        public List<DTSFFeatureSection> Sections { get => sections; set => sections = value; }

        /// <summary>
        /// Sections starts as an empty list, so callers can add sections without a null check
        /// unless the setter is later given null.
        /// </summary>
        public DTSFFeature()
        {
            sections = new List<DTSFFeatureSection>();
        }
    }

    public class DTSFFeatureSection : Applications.Core.ObservableObject
    {
        int displayOrder;
        string displayName;
        /// <summary>
        /// The base class never sets this field, so a plain DTSFFeatureSection keeps the enum's
        /// default value; each subclass constructor assigns its own type.
        /// </summary>
        DTSFFeatureSectionType type;
        /// <summary>
        /// Typed as object, so any value can be attached here.
        /// </summary>
        object uiContext;
        bool isVisible;


        /// <summary>
        /// DisplayOrder, DisplayName and Type assign fields directly, unlike UIContext and
        /// IsVisible.
        /// </summary>
        public int DisplayOrder { get => displayOrder; set => displayOrder = value; }
        public string DisplayName { get => displayName; set => displayName = value; }
        public DTSFFeatureSectionType Type { get => type; set => type = value; }
        public object UIContext { get => uiContext; set => SetPropertyValue(ref uiContext, value); }
        public bool IsVisible { get => isVisible; set => SetPropertyValue(ref isVisible, value); }
    }

    public class DTSFTitleSection : DTSFFeatureSection
    {
        string title;
        string subTitle;

        public string Title { get => title; set => SetPropertyValue(ref title, value); }
        public string SubTitle { get => subTitle; set => SetPropertyValue(ref subTitle, value); }

        public DTSFTitleSection()
        {
            title = string.Empty;
            subTitle = string.Empty;
            // Fixing Type in the constructor lets consumers tell sections apart by Type rather
            // than by their runtime class.
            Type = DTSFFeatureSectionType.Title;
        }
    }

    public class DTSFInstructionSection : DTSFFeatureSection
    {
        string description;
        string instruction;

        public string Description { get => description; set => SetPropertyValue(ref description, value); }
        public string Instruction { get => instruction; set => SetPropertyValue(ref instruction, value); }

        public DTSFInstructionSection()
        {
            description = string.Empty;
            instruction = string.Empty;
            Type = DTSFFeatureSectionType.Instruction;
        }

    }

    public class DTSFInputSection : DTSFFeatureSection
    {
        List<DTSFInput> inputs;
        public List<DTSFInput> Inputs { get => inputs; set => inputs = value; }

        /// <summary>
        /// Inputs is not created here, so it stays null until assigned, unlike Sections in
        /// DTSFFeature.
        /// </summary>
        public DTSFInputSection()
        {
            Type = DTSFFeatureSectionType.Inputs;
        }

    }

    public class DTSFMonitorSection : DTSFFeatureSection
    {
        
        ObservableCollection<IParameter> monitors;
        bool isReadOnly;
        Applications.Core.DataModel.Message message;

        /// <summary>
        /// Monitors assigns its field directly, whereas StatusItems in DTSFStatusSection replaces
        /// its collection through SetPropertyValue.
        /// </summary>
        public ObservableCollection<IParameter> Monitors { get => monitors; set => monitors = value; }
        public bool IsReadOnly { get => isReadOnly; set => SetPropertyValue(ref isReadOnly, value); }
        public Applications.Core.DataModel.Message Message { get => message; set => SetPropertyValue(ref message, value); }
        
        public DTSFMonitorSection()
        {
            // Monitor sections start read-only; the flag must be cleared explicitly to allow
            // edits.
            isReadOnly = true;
            Type = DTSFFeatureSectionType.Monitors;
        }
    }

    public class DTSFStatusSection : DTSFFeatureSection
    {
        string status;
        ObservableCollection<GridItem> statusItems;
        public string Status { get => status; set => SetPropertyValue(ref status, value); }
        public ObservableCollection<GridItem> StatusItems { get => statusItems; set => SetPropertyValue(ref statusItems, value); }

        bool shouldBringIntoView;


        
        public DTSFStatusSection()
        {
            // StatusItems starts as an empty collection, so items can be added at once.
            statusItems = new ObservableCollection<GridItem>();
            Type = DTSFFeatureSectionType.Status;
        }

        /// <summary>
        /// Declared after the constructor, but it is backed by the shouldBringIntoView field above
        /// and, like the others, written through SetPropertyValue.
        /// </summary>
        public bool ShouldBringIntoView { get => shouldBringIntoView; set => SetPropertyValue(ref shouldBringIntoView, value); }
    }

    public class DTSFFooterSection : DTSFFeatureSection
    {
        List<DTSFInput> items;
        /// <summary>
        /// Items is null until assigned, as with Inputs.
        /// </summary>
        public List<DTSFInput> Items { get => items; set => items = value; }

        public DTSFFooterSection()
        {
            Type = DTSFFeatureSectionType.Footer;
        }
    }

    public class DTSFInput : Applications.Core.ObservableObject
    {
        /// <summary>Actions of the J1939 data link control test (TELMERIO).</summary>
        public const string ACTION_TRIGGER_REFRESH = "REFRESH", ACTION_TRIGGER_BLOCK_ALL = "BLOCK_ALL", ACTION_TRIGGER_UNBLOCK_ALL = "UNBLOCK_ALL", ACTION_TRIGGER_CUSTOM_DEVICES = "CUSTOM_DEVICES";
        /// <summary>
        /// These auto-properties store values directly and do not go through SetPropertyValue.
        /// </summary>
        public bool IsDefault { get; set; }
        public string Id { get; set; }
        public int DisplayOrder { get; set; }
        public DTSFInputType Type { get; set; }
        /// <summary>
        /// With Newtonsoft.Json, this property is serialized and read under the key "argumentName".
        /// </summary>
        [Newtonsoft.Json.JsonProperty("argumentName")]
        public string ArgumentName { get; set; }
        public bool IsHidden { get; set; }
        public string DefaultValue { get; set; }
        public string Action { get; set; }
        public string ValidationRegex { get; set; }
        public Applications.Core.IRelayCommand<object> PerformActionCommand { get; set; }

        bool enabled;
        public bool Enabled { get => enabled; set => SetPropertyValue(ref enabled, value); }


        string text;
        public string Text { get => text; set => SetPropertyValue(ref text, value); }

        object uiContext;
        public object UIContext { get => uiContext; set => SetPropertyValue(ref uiContext, value); }

        bool isReadOnly;
        public bool IsReadOnly { get => isReadOnly; set => SetPropertyValue(ref isReadOnly, value); }

        /// <summary>
        /// A new input starts enabled; every other field keeps its type's default.
        /// </summary>
        public DTSFInput()
        {
            enabled = true;
        }
    }

    public class DTSFDropdownInput : DTSFInput
    {
        List<DTSFDropdownItem> options;
        public List<DTSFDropdownItem> Options { get => options; set => options = value; }

        DTSFDropdownItem selectedOption;
        public DTSFDropdownItem SelectedOption { get => selectedOption; set => SetPropertyValue(ref selectedOption, value); }

        bool isSelectable;
        /// <summary>
        /// isEnabled is separate from the inherited enabled field; the constructor sets both to
        /// true, so each must be changed on its own.
        /// </summary>
        bool isEnabled;
        public bool IsSelectable { get => isSelectable; set => SetPropertyValue(ref isSelectable, value); }
        public bool IsEnabled { get => isEnabled; set => SetPropertyValue(ref isEnabled, value); }

        public DTSFDropdownInput()
        {
            // Options starts empty, and SelectedOption is null until set.
            options = new List<DTSFDropdownItem>();
            isEnabled = true;
            Type = DTSFInputType.DROPDOWN;
        }
    }

    /// <summary>
    /// There is no constructor, so Type keeps the enum's default value and Elements is null until
    /// assigned.
    /// </summary>
    public class DTSFArrayInput : DTSFInput
    {
        public DTSFArrayOrientation Orientation { get; set; }
        public List<DTSFInput> Elements { get; set; }
    }
}
