/*
 * Fills six state panels for the start-up view, one per known section ID, and titles each panel
 * with that section's DisplayName. PopulateRowSection walks GalrotecFeature.Sections once: a
 * matched section sets the panel's header and then loads its rows into that panel's Parameters,
 * and unmatched IDs are skipped. The panels are created along with the view model, so a section
 * that never appears leaves its panel with the header and rows it was created with.
 */
using Applications.Core;
using FendeDex.Models;
using BaseServices.Models;
using Common;
using Common.Models;
using System.ComponentModel;

namespace EvsaNia.ViewModels
{
    public class FCCStartUpViewModel : BaseGalrotecFeatureViewModel
    {
        
        private string _className = "FCCStartUpViewModel";

        #region Getters & Setters
        /// <summary>
        /// Default-constructed panels; HeaderText is only replaced when the matching section is
        /// found.
        /// </summary>
        private DataPanelViewModel standbyStateParameters = new DataPanelViewModel();
        public DataPanelViewModel StandbyStateParameters
        {
            get { return standbyStateParameters; }
            set { SetPropertyValue(ref standbyStateParameters, value); }
        }
        
        private DataPanelViewModel keepWarmStateParameters = new DataPanelViewModel();
        public DataPanelViewModel KeepWarmStateParameters
        {
            get { return keepWarmStateParameters; }
            set { SetPropertyValue(ref keepWarmStateParameters, value); }
        }
        
        private DataPanelViewModel preConditioningStateParameters = new DataPanelViewModel();
        public DataPanelViewModel PreConditioningStateParameters
        {
            get { return preConditioningStateParameters; }
            set { SetPropertyValue(ref preConditioningStateParameters, value); }
        }
        
        private DataPanelViewModel stFCCOKParameters = new DataPanelViewModel();
        public DataPanelViewModel StFCCOKParameters
        {
            get { return stFCCOKParameters; }
            set { SetPropertyValue(ref stFCCOKParameters, value); }
        }
       
        private DataPanelViewModel stFCCReadyToConnectAStrParameters = new DataPanelViewModel();
        public DataPanelViewModel StFCCReadyToConnectAStrParameters
        {
            get { return stFCCReadyToConnectAStrParameters; }
            set { SetPropertyValue(ref stFCCReadyToConnectAStrParameters, value); }
        }
        
        /// <summary>
        /// Receives the STFCCREADYTOCONNECTBSTR section.
        /// </summary>
        private DataPanelViewModel sStFCCReadyToConnectBStrParameters = new DataPanelViewModel();
        public DataPanelViewModel SStFCCReadyToConnectBStrParameters
        {
            get { return sStFCCReadyToConnectBStrParameters; }
            set { SetPropertyValue(ref sStFCCReadyToConnectBStrParameters, value); }
        }
        #endregion

        public FCCStartUpViewModel() : base()
        {
            
        }

        /// <summary>
        /// Each ID targets one fixed panel, so section order in the feature does not matter; if an
        /// ID occurred twice, the later section's DisplayName would overwrite the header and its
        /// rows would be loaded into the same panel.
        /// </summary>
        public override void PopulateRowSection()
        {
            var functionName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName));

            foreach (var section in GalrotecFeature.Sections)
            {
                switch (section.ID)
                {
                    // The A and B ready-to-connect sections go to separate panels; each case
                    // touches only its own panel.
                    case "STFCCREADYTOCONNECTASTR":
                        StFCCReadyToConnectAStrParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, StFCCReadyToConnectAStrParameters.Parameters);
                        break;

                    case "STFCCREADYTOCONNECTBSTR":
                        SStFCCReadyToConnectBStrParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SStFCCReadyToConnectBStrParameters.Parameters);
                        break;

                    case "PRECONDITIONINGSTATE":
                        PreConditioningStateParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, PreConditioningStateParameters.Parameters);
                        break;

                    case "KEEPWARMSTATE":
                        KeepWarmStateParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, KeepWarmStateParameters.Parameters);
                        break;

                    case "STFCCOK":
                        StFCCOKParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, StFCCOKParameters.Parameters);
                        break;

                    case "STANDBYSTATE":
                        StandbyStateParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, StandbyStateParameters.Parameters);
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }
    }
}
