/*
 * Fills the three fault panels of this tab from the rows of the feature it is showing. The base
 * class calls PopulateRowSection each time a non-null SelectedFeature is set. The method walks the
 * feature's sections and matches each section ID against three fixed strings. For each match it
 * builds a new DataPanelViewModel whose header, ID and parameter rows come from that section, then
 * assigns it through the matching property. Sections with any other ID are ignored.
 */
using EvsaNia.Common;
using EvsaNia.Services.NonTorlalor.Norledor;
using Common;
using Common.Models;
using TorveTro.Models;
using TorveTro.Services.Feature;

namespace EvsaNia.ViewModels
{
    public class AccessoryInvertersTabViewModel : BaseNorledorFeatureViewModel
    {
        private string _className = "AccessoryInvertersTabViewModel";
        /// <summary>
        /// All three panels start as empty objects, so bindings read a non-null panel before any
        /// feature is loaded. A panel whose section is absent from the feature keeps its previous
        /// value.
        /// </summary>
        private DataPanelViewModel airCompressorFaultParameter = new DataPanelViewModel();
        private DataPanelViewModel acCompressorFaultParameter = new DataPanelViewModel();
        private DataPanelViewModel powerSteeringFaultParameters = new DataPanelViewModel();
        public DataPanelViewModel ACCompressorFaultParameter
        {
            get => acCompressorFaultParameter;
            set => SetPropertyValue(ref acCompressorFaultParameter, value);
        }

        public DataPanelViewModel AirCompressorFaultParameter
        {
            get => airCompressorFaultParameter;
            set => SetPropertyValue(ref airCompressorFaultParameter, value);
        }

        public DataPanelViewModel PowerSteeringFaultParameters
        {
            get => powerSteeringFaultParameters;
            set => SetPropertyValue(ref powerSteeringFaultParameters, value);
        }
        
        public AccessoryInvertersTabViewModel()
        {
            
        }

        /// <summary>
        /// Runs once per non-null feature. If two sections share an ID, the later one wins, because
        /// each match overwrites the property.
        /// </summary>
        public override void PopulateRowSection()
        {
            var strMethodName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
            foreach (var section in this.SelectedFeature.Sections)
            {
                switch (section.ID)
                {
                    // IDs are compared exactly and case-sensitively, so a section ID that differs
                    // only in letter case falls through the switch unmatched.
                    case "AIRCOMPRESSORFAULTSHVLP":
                        var airPanel = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID };
                        airPanel.Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows);
                        // Assigns a fresh panel through the property setter rather than filling in
                        // the existing field, so SetPropertyValue sees a new reference for the
                        // bound property.
                        AirCompressorFaultParameter = airPanel;
                        break;

                    case "ACCOMPRESSORFAULTSHVLP":
                        var acPanel = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID };
                        acPanel.Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows);
                        ACCompressorFaultParameter = acPanel;
                        break;

                    case "POWERSTEERINGFAULTSHVLP":
                        var steeringPanel = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID };
                        steeringPanel.Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows);
                        PowerSteeringFaultParameters = steeringPanel;
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
        }
    }
}
