/*
 * View models for a diagnostic test screen built from display elements. DiagnosticTestViewModel
 * ties its service's lifetime to selection: it starts the service when selected and shuts it down
 * when deselected. DisplayElementViewModel exposes Load and Reset as public entry points to
 * overridable hooks that do nothing by default. The generic element records its content type's
 * name and mirrors its typed Content into RawContent, so code without the type argument can still
 * read it. DisplaySectionViewModel adds expander visibility, on by default, and an expanded state.
 */
using VelriVex;
using EltaNia.Models.Feature.DTSF;
using EltaNia.Services.DTSF;
using Applications.Core;

namespace EvsaNia.ViewModels {
    public class DiagnosticTestViewModel : DisplayElementsContainerViewModel<DisplayElementViewModel>
    {
        #region properties
        public string DisplayName { get; set; }

        public DisplayElementViewModel<DTSFFeatureSection> Title { get; set; }

        public DisplayElementViewModel<DTSFFeatureSection> Footer { get; set; }

        public IDTSFService Service { get; set; }

        #endregion

        /// <summary>
        /// Called when the <see cref="DiagnosticTestViewModel.IsSelected"/> state has changed.
        /// </summary>
        protected override void OnIsSelectedChanged(bool currentIsSelectedValue)
        {
            // With Service unset, both branches do nothing, so a test without a service can still
            // be selected and deselected.
            if (currentIsSelectedValue)
            {
                Service?.Startup();
            }
            else
            {
                Service?.Shutdown();
            }
        }

    }

    /// <summary>
    /// Adds a layout orientation to a container whose items must be display elements.
    /// </summary>
    public class DisplayElementsContainerViewModel<T> : ContainerViewModel<T>
        where T : DisplayElementViewModel
    {
        private DisplayElementOrientation _orientation;

        #region properties

        public DisplayElementOrientation Orientation
        {
            get { return _orientation; }
            set { SetPropertyValue(ref _orientation, value); }
        }

        #endregion
    }

    public class DisplayElementViewModel : CollectionItemViewModel
    {
        #region properties

        public string ElementType { get; protected set; }
        public string DisplayControlType { get; set; }
        public object RawContent { get; protected set; }

        #endregion

        protected virtual void OnLoadRequested()
        {

        }

        public void Load() => OnLoadRequested();

        protected virtual void OnResetRequested()
        {

        }

        public void Reset() => OnResetRequested();
    }

    public class DisplayElementViewModel<T> : DisplayElementViewModel
    {
        private T _content;

        #region properties

        /// <summary>
        /// The new modifier hides an inherited Content member, so code holding the base type
        /// reaches that member instead of this one. RawContent is the value both views share.
        /// </summary>
        public new T Content
        {
            get { return _content; }
            set
            {
                SetPropertyValue(ref _content, value);

                // RawContent is reassigned after every set, whether or not SetPropertyValue saw a
                // change.
                RawContent = value;
            }
        }

        #endregion

        #region Constructors

        public DisplayElementViewModel()
        {
            var tType = typeof(T);
            // For T = string, ElementType becomes "System.String".
            ElementType = tType.FullName;
            // _content still holds default(T) here, so RawContent starts as null for reference
            // types and as 0 for int.
            RawContent = _content;
        }
        #endregion
    }

    public class DisplaySectionViewModel : DisplayElementViewModel
    {
        #region Fields 
        private bool _isExpanderVisible = true;
        #endregion
        public bool IsExpanderVisible
        {
            get { return _isExpanderVisible; }
            set { SetPropertyValue(ref _isExpanderVisible, value); }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set { SetPropertyValue(ref _isExpanded, value); }
        }
    }
}
