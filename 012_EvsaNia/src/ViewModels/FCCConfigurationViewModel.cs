/*
 * Fills two configuration panels from the feature sections whose IDs are FCCDATA1 and FCCDATA2,
 * and builds an actions view model from the same service and feature. Both panels exist from
 * construction, while the actions view model only appears once PopulateRowSection runs.
 */
using Applications.Core;
using FendeDex.Models;
using BaseServices.Models;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class FCCConfigurationViewModel : BaseGalrotecFeatureViewModel
    {
        
        private string _className = "FCCConfigurationViewModel";

        #region Getters & Setters
        private DataPanelViewModel fCCConfigurationSection1Parameters = new DataPanelViewModel();
        public DataPanelViewModel FCCConfigurationSection1Parameters
        {
            get { return fCCConfigurationSection1Parameters; }
            set { SetPropertyValue(ref fCCConfigurationSection1Parameters, value); }
        }
       
        private DataPanelViewModel fCCConfigurationSection2Parameters = new DataPanelViewModel();
        public DataPanelViewModel FCCConfigurationSection2Parameters
        {
            get { return fCCConfigurationSection2Parameters; }
            set { SetPropertyValue(ref fCCConfigurationSection2Parameters, value); }
        }

        private FCCUActionsViewModel fCCUActionsViewModel;
        public FCCUActionsViewModel FCCUActionsViewModel
        {
            get { return fCCUActionsViewModel; }
            set { SetPropertyValue(ref fCCUActionsViewModel, value); }
        }
      
        #endregion

        public FCCConfigurationViewModel() : base()
        {
            
        }

        public override void PopulateRowSection()
        {
            var functionName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entered ", _className, functionName));

            // Created anew on every call from the base class's galrotecService and
            // GalrotecFeature. It is assigned to the backing field, so SetPropertyValue is not run
            // for this change.
            fCCUActionsViewModel = new FCCUActionsViewModel(galrotecService, GalrotecFeature);

            // Any section ID other than the two cases is skipped, and the order of sections in the
            // feature does not matter.
            foreach (var section in GalrotecFeature.Sections)
            {
                switch (section.ID)
                {
                    case "FCCDATA1":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, FCCConfigurationSection1Parameters.Parameters);
                        break;

                    case "FCCDATA2":
                        DataModelBuilder.GetDataModelPanelData(section.Rows, FCCConfigurationSection2Parameters.Parameters);
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting ", _className, functionName));
        }
    }
}
