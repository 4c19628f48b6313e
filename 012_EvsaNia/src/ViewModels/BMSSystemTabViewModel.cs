/*
 * Builds the BMS system tab's three data panels from the sections of the selected feature. Each
 * panel starts as an empty DataPanelViewModel. PopulateRowSection replaces a panel only when it
 * finds a section with the matching ID, so each panel shows whatever was last built for its ID.
 */
using TorveTro.Models;
using Common;

namespace EvsaNia.ViewModels
{
    public class BMSSystemTabViewModel : BaseNorledorFeatureViewModel
    {
        #region Private Members
        /// <summary>
        /// Class name passed to BuildLogMsg for the entry and exit trace lines of each method.
        /// </summary>
        private string _className = "BMSSystemTabViewModel";
        /// <summary>
        /// The field initializers keep all three properties non-null before PopulateRowSection
        /// runs. A panel whose section never arrives stays empty.
        /// </summary>
        private DataPanelViewModel softwareVersionParameter = new DataPanelViewModel();
        private DataPanelViewModel sohParameters = new DataPanelViewModel();
        private DataPanelViewModel errorParameters = new DataPanelViewModel();
        #endregion

        #region Constructor
        public BMSSystemTabViewModel()
        {

        }
        #endregion

        #region Properties
        public DataPanelViewModel SoftwareVersionParameter
        {
            get { return softwareVersionParameter; }
            set
            {
                SetPropertyValue(ref softwareVersionParameter, value, true);
            }
        }

        public DataPanelViewModel SOHParameters
        {
            get { return sohParameters; }
            set
            {
                SetPropertyValue(ref sohParameters, value, true);
            }
        }

        public DataPanelViewModel ErrorParameters
        {
            get { return errorParameters; }
            set
            {
                SetPropertyValue(ref errorParameters, value, true);
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Walks SelectedFeature.Sections in order, and SelectedFeature must be set before the
        /// call. IDs must match exactly, including case, and a section with any other ID is
        /// skipped. If two sections share an ID the later one wins: two SOHPARAMETERS sections
        /// leave SOHParameters built from the second.
        /// </summary>
        public override void PopulateRowSection()
        {
            #region Method member
            string methodName = "PopulateRowSection";
            #endregion
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName), Applications.Core.LogLevel.TRACE);
            foreach (NorledorFeatureSection section in SelectedFeature.Sections)
            {
                // Each matched case copies the section's DisplayName and ID into the panel.
                // DataModelBuilder turns the section's Rows into the panel's Parameters.
                switch (section.ID)
                {
                    case "SOFTWAREVERSION":
                        // Assigning the property goes through SetPropertyValue, so a change
                        // notification is raised here for the new panel.
                        SoftwareVersionParameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "SOHPARAMETERS":
                        SOHParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "ERRORS":
                        ErrorParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }
        #endregion
    }
}
