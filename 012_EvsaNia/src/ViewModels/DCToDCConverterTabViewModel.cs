/*
 * Shows four DC-to-DC converter data panels, two command groups and two feedback groups, built
 * from the selected feature's sections. Apart from the panels and the logging name the class keeps
 * no state. Each panel is an empty DataPanelViewModel until PopulateRowSection replaces it with
 * one built from the section whose ID matches.
 */
using TorveTro.Models;
using Common;

namespace EvsaNia.ViewModels
{
    class DCToDCConverterTabViewModel : BaseNorledorFeatureViewModel
    {
        #region Private Members
        /// <summary>
        /// Class name passed to BuildLogMsg in the trace lines.
        /// </summary>
        private string _className = "DCToDCConverterTabViewModel";
        /// <summary>
        /// Backs the DCDCFaultParameter property, which PopulateRowSection fills from the
        /// "SHINRYDCDCCOMMAND" section.
        /// </summary>
        private DataPanelViewModel dcdcCommandParameter = new DataPanelViewModel();
        private DataPanelViewModel dcdcCommand2Parameters = new DataPanelViewModel();
        private DataPanelViewModel dcdcFeedbackParameters = new DataPanelViewModel();
        private DataPanelViewModel dcdcFeedback2Parameters = new DataPanelViewModel();
        #endregion

        #region Constructor
        public DCToDCConverterTabViewModel()
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// Exposes dcdcCommandParameter under this name. It is the panel for the first command
        /// section, not a separate fault panel.
        /// </summary>
        public DataPanelViewModel DCDCFaultParameter
        {
            get { return dcdcCommandParameter; }
            set
            {
                SetPropertyValue(ref dcdcCommandParameter, value, true);
            }
        }
        /// <summary>
        /// Filled from the "SHINRYDCDC2COMMAND" section.
        /// </summary>
        public DataPanelViewModel DCDCCommand2Parameters
        {
            get { return dcdcCommand2Parameters; }
            set
            {
                SetPropertyValue(ref dcdcCommand2Parameters, value, true);
            }
        }
        /// <summary>
        /// Filled from the "SHINRYDCDCFEEDBACK" section; DCDCFeedback2Parameters takes
        /// "SHINRYDCDC2FEEDBACK".
        /// </summary>
        public DataPanelViewModel DCDCFeedbackParameters
        {
            get { return dcdcFeedbackParameters; }
            set
            {
                SetPropertyValue(ref dcdcFeedbackParameters, value, true);
            }
        }

        public DataPanelViewModel DCDCFeedback2Parameters
        {
            get { return dcdcFeedback2Parameters; }
            set
            {
                SetPropertyValue(ref dcdcFeedback2Parameters, value, true);
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Reads SelectedFeature.Sections in order, so SelectedFeature must be set. Matching is
        /// exact and case-sensitive, so "SHINRYDCDCCOMMAND" never catches "SHINRYDCDC2COMMAND".
        /// Unmatched sections are skipped, a repeated ID keeps the last section, and an absent ID
        /// leaves its panel unchanged.
        /// </summary>
        public override void PopulateRowSection()
        {
            #region Method member
            string methodName = "PopulateRowSection";
            #endregion
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName), Applications.Core.LogLevel.TRACE);
            foreach (NorledorFeatureSection section in SelectedFeature.Sections)
            {
                // Every case builds a fresh panel from the section's DisplayName, ID and Rows. The
                // Rows are converted by DataModelBuilder.
                switch (section.ID)
                {                  
                    case "SHINRYDCDCCOMMAND":
                        // Assigned through the property, so bindings get a change notification for
                        // this replacement.
                        DCDCFaultParameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "SHINRYDCDC2COMMAND":
                        DCDCCommand2Parameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "SHINRYDCDCFEEDBACK":
                        DCDCFeedbackParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "SHINRYDCDC2FEEDBACK":
                        DCDCFeedback2Parameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }
        #endregion
    }
}
