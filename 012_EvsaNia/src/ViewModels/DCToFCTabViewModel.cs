/*
 * Shows the DCFC feature as eleven data panels, one per known section ID. They cover inlet status,
 * requests, charge flow in both directions, control pilot status, several V2G groups and output
 * status. Every panel starts as an empty DataPanelViewModel, and PopulateRowSection replaces a
 * panel only when SelectedFeature holds a section with the matching ID. Apart from these panels
 * and the logging name the class holds no state.
 */
using TorveTro.Models;
using Common;

namespace EvsaNia.ViewModels
{
    class DCToFCTabViewModel : BaseNorledorFeatureViewModel
    {
        #region Private Members
        /// <summary>
        /// Class name passed to BuildLogMsg in the trace lines.
        /// </summary>
        private string _className = "DCToFCTabViewModel";
        /// <summary>
        /// Exposed as IntelStatusParameter and filled from the "INLETSTATUS" section.
        /// </summary>
        private DataPanelViewModel intelStatusParameter = new DataPanelViewModel();
        private DataPanelViewModel requestsParameters = new DataPanelViewModel();
        /// <summary>
        /// Filled from "CHARGEFROMVEHICLE"; chargeToVehicleParameters is the opposite direction,
        /// filled from "CHARGETOVEHICLE".
        /// </summary>
        private DataPanelViewModel chargeFromVehicleParameters = new DataPanelViewModel();
        private DataPanelViewModel controlPilotStatusParameters = new DataPanelViewModel();
        /// <summary>
        /// The V2G panels come from "V2GCORE", "V2GEVMAXIMUMCURRENTLIMIT", "V2GEVTARGETCURRENT" and
        /// "V2GSTATEM", one section each.
        /// </summary>
        private DataPanelViewModel v2gCoreParameter = new DataPanelViewModel();
        private DataPanelViewModel v2gEVmaximumCurrentLimitParameters = new DataPanelViewModel();
        private DataPanelViewModel v2gEVTargetCurrentParameters = new DataPanelViewModel();
        private DataPanelViewModel chargeToVehicleParameters = new DataPanelViewModel();
        /// <summary>
        /// Kept apart from intelStatusParameter and filled only from the "INLETSTATUS2" section.
        /// </summary>
        private DataPanelViewModel intelStatus2Parameter = new DataPanelViewModel();
        /// <summary>
        /// Exposed as V2GSteamParameters and filled from the "V2GSTATEM" section; the names are
        /// used as they stand.
        /// </summary>
        private DataPanelViewModel v2gSteamParameters = new DataPanelViewModel();
        private DataPanelViewModel outputStatusParameters = new DataPanelViewModel();
        #endregion

        #region Constructor
        public DCToFCTabViewModel()
        {

        }
        #endregion

        #region Properties
        /// <summary>
        /// The property names differ from their section IDs in places, so match them by the cases
        /// in PopulateRowSection rather than by spelling.
        /// </summary>
        public DataPanelViewModel IntelStatusParameter
        {
            get { return intelStatusParameter; }
            set
            {
                SetPropertyValue(ref intelStatusParameter, value, true);
            }
        }
        public DataPanelViewModel RequestsParameters
        {
            get { return requestsParameters; }
            set
            {
                SetPropertyValue(ref requestsParameters, value, true);
            }
        }
        public DataPanelViewModel ChargeFromVehicleParameters
        {
            get { return chargeFromVehicleParameters; }
            set
            {
                SetPropertyValue(ref chargeFromVehicleParameters, value, true);
            }
        }

        public DataPanelViewModel ControlPilotStatusParameters
        {
            get { return controlPilotStatusParameters; }
            set
            {
                SetPropertyValue(ref controlPilotStatusParameters, value, true);
            }
        }

        public DataPanelViewModel V2GCoreParameter
        {
            get { return v2gCoreParameter; }
            set
            {
                SetPropertyValue(ref v2gCoreParameter, value, true);
            }
        }

        public DataPanelViewModel V2GEVmaximumCurrentLimitParameters
        {
            get { return v2gEVmaximumCurrentLimitParameters; }
            set
            {
                SetPropertyValue(ref v2gEVmaximumCurrentLimitParameters, value, true);
            }
        }

        public DataPanelViewModel V2GEVTargetCurrentParameters
        {
            get { return v2gEVTargetCurrentParameters; }
            set
            {
                SetPropertyValue(ref v2gEVTargetCurrentParameters, value, true);
            }
        }

        public DataPanelViewModel ChargeToVehicleParameters
        {
            get { return chargeToVehicleParameters; }
            set
            {
                SetPropertyValue(ref chargeToVehicleParameters, value, true);
            }
        }

        public DataPanelViewModel IntelStatus2Parameter
        {
            get { return intelStatus2Parameter; }
            set
            {
                SetPropertyValue(ref intelStatus2Parameter, value, true);
            }
        }
        public DataPanelViewModel V2GSteamParameters
        {
            get { return v2gSteamParameters; }
            set
            {
                SetPropertyValue(ref v2gSteamParameters, value, true);
            }
        }

        public DataPanelViewModel OutputStatusParameters
        {
            get { return outputStatusParameters; }
            set
            {
                SetPropertyValue(ref outputStatusParameters, value, true);
            }
        }
        #endregion

        #region Override Methods
        /// <summary>
        /// Walks SelectedFeature.Sections in order and switches on each section's ID;
        /// SelectedFeature must not be null. Every case builds a new DataPanelViewModel. Its
        /// HeaderText and Id come from the section, and its Parameters come from DataModelBuilder
        /// converting section.Rows. The panel is then assigned through the matching property.
        /// </summary>
        public override void PopulateRowSection()
        {
            #region Method member
            string methodName = "PopulateRowSection";
            #endregion
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName), Applications.Core.LogLevel.TRACE);

            foreach (NorledorFeatureSection section in SelectedFeature.Sections)
            {
                // Matching is exact and case-sensitive. "INLETSTATUS" and "INLETSTATUS2" are
                // distinct labels, lower-case "inletstatus" matches nothing, and a null ID falls
                // past every case. Unmatched sections are skipped. If two "REQUESTS" sections
                // arrive, the second panel replaces the first. When an ID is absent, the panel
                // built earlier stays.
                switch (section.ID)
                {
                    case "INLETSTATUS":
                        // Written to the property rather than the field, so a change notification
                        // is raised when the panel is replaced.
                        IntelStatusParameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "REQUESTS":
                        RequestsParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "CHARGEFROMVEHICLE":
                        ChargeFromVehicleParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "CONTROLPILOTSTATUS":
                        ControlPilotStatusParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "V2GCORE":
                        V2GCoreParameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "V2GEVMAXIMUMCURRENTLIMIT":
                        V2GEVmaximumCurrentLimitParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "V2GEVTARGETCURRENT":
                        V2GEVTargetCurrentParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "CHARGETOVEHICLE":
                        ChargeToVehicleParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "INLETSTATUS2":
                        IntelStatus2Parameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "V2GSTATEM":
                        V2GSteamParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "OUTPUTSTATUS":
                        OutputStatusParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }
        #endregion
    }
}
