/*
 * Fills two data panels, one for fault flags and one for status flags, from the sections of the
 * selected feature. PopulateRowSection scans SelectedFeature.Sections, matches two section IDs and
 * replaces the matching panel through its property setter, so SetPropertyValue runs for each
 * replacement. The constructor gives both panels empty starting values.
 */
using EvsaNia.ViewModels;
using TorveTro.Models;

namespace FaultStatusPanels
{
    internal class FaultStatusFeatureViewModel : BaseNorledorFeatureViewModel
    {
        private DataPanelViewModel faultFlagParameter;
        public DataPanelViewModel FaultFalgParameter
        {
            get
            {
                return faultFlagParameter;
            }
            set
            {
                SetPropertyValue(ref faultFlagParameter, value, true, nameof(FaultFalgParameter), false);
            }
        }

		private DataPanelViewModel statusFlagParameters;
        public DataPanelViewModel StatusFalgParameters
        {
            get
            {
                return statusFlagParameters;
            }
            set
            {
                SetPropertyValue(ref statusFlagParameters, value, true, nameof(StatusFalgParameters), false);
            }
        }


        /// <summary>
        /// Both panels start non-null, so readers get a panel even before PopulateRowSection has
        /// run.
        /// </summary>
        public FaultStatusFeatureViewModel()
        {
            faultFlagParameter = new DataPanelViewModel();
            statusFlagParameters = new DataPanelViewModel();
        }

        public override void PopulateRowSection()
        {          
            // Sections whose ID matches neither case are skipped. If two sections share a matched
            // ID, the later one wins, because each match replaces the whole panel.
            foreach (NorledorFeatureSection section in SelectedFeature.Sections)
            {
                switch (section.ID)
                {

                    case "FaultClearFed3":
                        // This assigns the property, so SetPropertyValue is called for
                        // this replacement.
                        // Rows are converted after the header and ID in the initializer, so the
                        // panel's header and ID are already set when Parameters is filled.
                        FaultFalgParameter = new DataPanelViewModel()
                        {
                            HeaderText = section.DisplayName,
                            Id = section.ID,
                            Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows)
                        };
                        break;


				   // If no section has this ID, StatusFalgParameters keeps its previous panel,
				   // which on a first run is the constructor's empty one.
				   case "FaultClearActiveStatus":
						StatusFalgParameters = new DataPanelViewModel()
						{
							HeaderText = section.DisplayName,
							Id = section.ID,
							Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows)
						};
						break;


                }  
            }
        }
    }
}
