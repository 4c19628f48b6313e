/*
 * Builds the software version, warning and error panels of this tab from the sections of the
 * selected feature. The base class calls PopulateRowSection whenever a non-null SelectedFeature is
 * set. Each section whose ID matches one of three fixed strings becomes a new DataPanelViewModel,
 * assigned through its property. Sections with other IDs are skipped.
 */
using EvsaNia.Common;
using EvsaNia.Services.NonTorlalor.Norledor;
using Common;
using Common.Models;
using TorveTro.Models;
using TorveTro.Services.Feature;

namespace EvsaNia.ViewModels
{
    public class BMSPackTabViewModel : BaseNorledorFeatureViewModel
    {
        private string _className = "BMSPackTabViewModel";
        /// <summary>
        /// Each panel starts empty and only changes when a matching section appears, so a feature
        /// without a "WARNINGS" section leaves WarningParameters as it was.
        /// </summary>
        private DataPanelViewModel softwareVersionParameter = new DataPanelViewModel();
        private DataPanelViewModel warningParameters = new DataPanelViewModel();
        private DataPanelViewModel errorParameters = new DataPanelViewModel();
        public DataPanelViewModel SoftwareVersionParameter
        {
            get => softwareVersionParameter;
            set => SetPropertyValue(ref softwareVersionParameter, value);
        }

        public DataPanelViewModel WarningParameters
        {
            get => warningParameters;
            set => SetPropertyValue(ref warningParameters, value);
        }

        public DataPanelViewModel ErrorParameters
        {
            get => errorParameters;
            set => SetPropertyValue(ref errorParameters, value);
        }

        
        public BMSPackTabViewModel()
        {
            
        }     

        public override void PopulateRowSection()
        {
            var strMethodName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
            // SelectedFeature is non-null here because the base setter only calls this method in
            // that case.
            foreach (var section in this.SelectedFeature.Sections)
            {
                switch (section.ID)
                {
                    case "SOFTWAREVERSION":
                        // Header text comes from the section's DisplayName, and the rows are
                        // converted by DataModelBuilder.GetDataModelPanelDataForNorledor. A
                        // repeated "SOFTWAREVERSION" section replaces the panel built from the
                        // earlier one.
                        SoftwareVersionParameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;

                    case "WARNINGS":
                        WarningParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;

                    case "ERRORS":
                        ErrorParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, strMethodName), Applications.Core.LogLevel.TRACE);
        }
    }
}
