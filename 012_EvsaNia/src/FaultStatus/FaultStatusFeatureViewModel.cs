/*
 * Builds the two data panels of a feature view model from the sections of the selected feature.
 * PopulateRowSection, an override of the base class, walks SelectedFeature.Sections. For each of
 * the two recognized section IDs, it replaces FaultFalgParameter or StatusFalgParameters with a
 * new DataPanelViewModel. The panel's header, ID and parameter rows come from that section.
 * Sections with other IDs are ignored. The constructor starts both properties as empty panels, so
 * they are non-null before population.
 */
using EvsaNia.ViewModels;
using Applications.Core;
using Common;
using Common.Models;
using TorveTro;
using TorveTro.Models;

namespace FaultStatus
{
    internal class FaultStatusFeatureViewModel : BaseNorledorFeatureViewModel
    {
        /// <summary>
        /// Label written into the entry and exit log messages. It is set once in the constructor.
        /// </summary>
        private string viewModelName;
        private DataPanelViewModel faultFlagParameter;
        private DataPanelViewModel statusFlagParameters;
        /// <summary>
        /// The setter raises change notification through SetPropertyValue, and PopulateRowSection
        /// assigns through it.
        /// </summary>
        public DataPanelViewModel FaultFalgParameter

        {
            get
            {
                return faultFlagParameter;
            }
            set
            {
                SetPropertyValue(ref faultFlagParameter, value);
            }
        }
        public DataPanelViewModel StatusFalgParameters

        {
            get
            {
                return statusFlagParameters;
            }
            set
            {
                SetPropertyValue(ref statusFlagParameters, value);
            }
        }
        public FaultStatusFeatureViewModel()
        {
            viewModelName = "CCVSFeatureViewModel";
            faultFlagParameter = new DataPanelViewModel();
            statusFlagParameters = new DataPanelViewModel();
        }

        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";
            // Entry and exit are both logged at the MethodEntry level. An exception thrown inside
            // the loop would skip the exit line.
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.MethodEntry, "Enter", viewModelName, methodName), Applications.Core.LogLevel.MethodEntry);
            // If two sections share a recognized ID, the later one wins, because each match
            // assigns a fresh panel over the previous one.
            foreach (var tempSectionItem in SelectedFeature.Sections)
            {
                switch (tempSectionItem.ID)
                {
                    case "CCVSFaultIndicator":
                        {
                            // Parameters are built from the section's Rows by DataModelBuilder.
                            // HeaderText and Id are copied straight from the section.
                            FaultFalgParameter = new DataPanelViewModel() { HeaderText = tempSectionItem.DisplayName, Id = tempSectionItem.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(tempSectionItem.Rows) };
                            break;
                        }

                    case "CCVSStatusParameters":
                        {
                            StatusFalgParameters = new DataPanelViewModel() { HeaderText = tempSectionItem.DisplayName, Id = tempSectionItem.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(tempSectionItem.Rows) };
                            break;
                        }
                }
            }
            Common.MsgLogger.Instance.WriteLine(Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.MethodEntry, "Exit", viewModelName, methodName), Applications.Core.LogLevel.MethodEntry);
        }
    }
}
