/*
 * Builds the EM2 fault panel from the selected feature's sections. PopulateRowSection walks
 * SelectedFeature.Sections and handles a section whose ID is "EM2FAULTS". For it, the method
 * builds a DataPanelViewModel from the section's display name, ID and parameters converted from
 * its rows. The panel is then assigned through the notifying property.
 */
namespace EvsaNia.ViewModels
{ 
    using global::Common;
    using global::Common.Models;
    using Applications.Core;
    using TorveTro.Models;

    public class EM2TabViewModel : BaseNorledorFeatureViewModel
    { 
        string _className = "EM2TabViewModel";
        
        public EM2TabViewModel()
        {
        }

        DataPanelViewModel em2FaultParameter = new DataPanelViewModel();
        public DataPanelViewModel EM2FaultParameter
        {
            get => em2FaultParameter;
            set => SetPropertyValue(ref em2FaultParameter, value);
        }

        public override void PopulateRowSection()
        {
            var MethodName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
            // SelectedFeature and its Sections are dereferenced without a null check, so both must
            // be set before this override runs. If several sections carry "EM2FAULTS", the last
            // one wins; all other IDs are ignored.
            foreach (var section in SelectedFeature.Sections)
            {
                switch (section.ID)
                {
                    case "EM2FAULTS":
                        {
                            // The panel is fully filled before it is assigned, so the single
                            // property change carries the complete panel.
                            var panel = new DataPanelViewModel();
                            panel.HeaderText = section.DisplayName;
                            panel.Id = section.ID;
                            panel.Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows);
                            EM2FaultParameter = panel;
                            break;
                        }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }
    }
}
