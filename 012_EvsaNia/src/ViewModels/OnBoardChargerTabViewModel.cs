/*
 * Builds the on-board charger's fault flag and status flag panels from the selected feature's
 * sections. PopulateRowSection scans SelectedFeature.Sections and handles the IDs "FAULTFLAG" and
 * "STATUSFLAG". For each, it creates a new DataPanelViewModel filled with the section's display
 * name, ID and parameters converted from its rows. Both panels start as empty instances, so
 * bindings have an object before any population.
 */
namespace EvsaNia.ViewModels
{
    using global::Common;
    using global::Common.Models;
    using Applications.Core;    
    internal class OnBoardChargerTabViewModel : BaseNorledorFeatureViewModel
    {
        string _className = "OnBoardChargerTabViewModel";
        DataPanelViewModel faultFalgParameter = new DataPanelViewModel();
        DataPanelViewModel statusFalgParameters = new DataPanelViewModel();

        public DataPanelViewModel FaultFalgParameter
        {
            get => faultFalgParameter;
            set => SetPropertyValue(ref faultFalgParameter, value);
        }


        public DataPanelViewModel StatusFalgParameters
        {
            get => statusFalgParameters;
            set => SetPropertyValue(ref statusFalgParameters, value);
        }

        public OnBoardChargerTabViewModel()
        {
        }

        public override void PopulateRowSection()
        {
            var MethodName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Entered ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
            // SelectedFeature and its Sections are dereferenced without a null check. A repeated
            // ID replaces the earlier panel, and other IDs are skipped.
            foreach (var section in SelectedFeature.Sections)
            {
                switch (section.ID)
                {
                    case "FAULTFLAG":
                        {
                            // The backing field is filled directly, and the property change is
                            // raised by hand once the panel is complete, so the view only sees the
                            // finished panel.
                            faultFalgParameter = new DataPanelViewModel();
                            faultFalgParameter.HeaderText = section.DisplayName;
                            faultFalgParameter.Id = section.ID;
                            faultFalgParameter.Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows);
                            NotifyPropertyChanged(nameof(FaultFalgParameter));
                            break;
                        }
                    case "STATUSFLAG":
                        {
                            // This uses the same pattern as the fault flag case, applied to the
                            // status flag panel.
                            statusFalgParameters = new DataPanelViewModel();
                            statusFalgParameters.HeaderText = section.DisplayName;
                            statusFalgParameters.Id = section.ID;
                            statusFalgParameters.Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows);
                            NotifyPropertyChanged(nameof(StatusFalgParameters));
                            break;
                        }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Diagnostic, "Exiting ", _className, MethodName, null, null, null), LogLevel.Diagnostic);
        }
    }
}
