/*
 * Temperature monitor view model that turns the feature's sections into three row panels and a set
 * of graphs. PopulateRowSection walks the sections and routes the SSA, VFDSPEED and SSB sections
 * to their panels through DataModelBuilder.GetDataModelPanelData. It hands the TEMPERATUREGRAPH
 * section's rows to SetGraph. The panels are filled in place, while the graph collection is built
 * anew.
 */
using EvsaNia.ViewModels;
using FendeDex.Models;
using FendeDex.Services;
using Applications.Core;
using Common;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace EvsaNia.ViewModels
{
    public class TemperatureMonitorViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "TemperatureMonitorViewModel";

        /// <summary>
        /// Stays null until a TEMPERATUREGRAPH section is processed.
        /// </summary>
        private ObservableCollection<GraphViewModel> graphModels;
        public ObservableCollection<GraphViewModel> GraphModels
        {
            get { return graphModels; }
            set { SetPropertyValue(ref graphModels, value); }
        }

        /// <summary>
        /// Replaced by an empty collection on each PopulateRowSection call; nothing in this class
        /// adds panels to it.
        /// </summary>
        private ObservableCollection<DataPanelViewModel> dataPanelModels;
        public ObservableCollection<DataPanelViewModel> DataPanelModels
        {
            get { return dataPanelModels; }
            set { SetPropertyValue(ref dataPanelModels, value); }
        }

        /// <summary>
        /// The three panels are created with the view model and never replaced here, so their
        /// Parameters collections accumulate rows across PopulateRowSection calls.
        /// </summary>
        private DataPanelViewModel sSAControlParameters = new DataPanelViewModel();
        public DataPanelViewModel SSAControlParameters
        {
            get { return sSAControlParameters; }
            set { SetPropertyValue(ref sSAControlParameters, value); }
        }

        private DataPanelViewModel sSBControlParameters = new DataPanelViewModel();
        public DataPanelViewModel SSBControlParameters
        {
            get { return sSBControlParameters; }
            set { SetPropertyValue(ref sSBControlParameters, value); }
        }
        
        private DataPanelViewModel vFDControlParameters = new DataPanelViewModel();
        public DataPanelViewModel VFDControlParameters
        {
            get { return vFDControlParameters; }
            set { SetPropertyValue(ref vFDControlParameters, value); }
        }

        public TemperatureMonitorViewModel()
        {
        }

        public override void PopulateRowSection()
        {
            string procName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.L6_LOG, "Entered ", _className, procName), LogLevel.L6_LOG);

            DataPanelModels = new ObservableCollection<DataPanelViewModel>();

            foreach (GalrotecFeatureSection featureSection in GalrotecFeature.Sections)
            {
                // Unknown IDs are skipped. A section repeated under the same ID appends its rows
                // to the same panel, and its DisplayName replaces the header.
                switch (featureSection.ID)
                {
                    case "SSA":
                        SSAControlParameters.HeaderText = featureSection.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(featureSection.Rows, SSAControlParameters.Parameters);
                        break;
                    case "VFDSPEED":
                        VFDControlParameters.HeaderText = featureSection.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(featureSection.Rows, VFDControlParameters.Parameters);
                        break;
                    case "SSB":
                        SSBControlParameters.HeaderText = featureSection.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(featureSection.Rows, SSBControlParameters.Parameters);
                        break;
                    case "TEMPERATUREGRAPH":
                        SetGraph(featureSection.Rows);
                        break;                    
                    default:
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.L6_LOG, "Exiting ", _className, procName), LogLevel.L6_LOG);
        }

        /// <summary>
        /// Builds one graph per row in display order. Every row must be a GalrotecGraphRow,
        /// otherwise the cast throws an InvalidCastException.
        /// </summary>
        private void SetGraph(List<GalrotecFeatureSectionRow> rows)
        {
            // A new collection is assigned before any graph is added, so each call drops the
            // graphs from an earlier call or an earlier graph section.
            GraphModels = new ObservableCollection<GraphViewModel>();

            // OrderBy is stable, so graphs with equal DisplayOrder keep the section's row order.
            foreach (var row in rows.OrderBy(x => x.DisplayOrder))
            {
                GraphViewModel graphRow = new GraphViewModel((GalrotecGraphRow)row);
                GraphModels.Add(graphRow);
            }
        }
    }    
}
