/*
 * Turns one feature's sections into six data panels and three graphs for a screen that serves
 * either the A or the B side. PopulateRowSection walks the sections and maps each A ID and its B
 * counterpart to the same slot: three parameter panels, three status panels and the graph trio.
 * For panel sections it copies DisplayName into the header and passes the rows to
 * DataModelBuilder. For the graph section it sorts the rows by DisplayOrder and hands them to
 * SetGraph, which wraps the first three in GraphViewModel objects. Entry and exit of both methods
 * are logged under the class name.
 */
namespace EvsaNia.ViewModels
{
    #region using

    using EvsaNia.Models;
    using Applications.Core;
    using global::Common;
    using System;
    using System.ComponentModel;
    using FendeDex.Services;
    using System.Windows;
    using FendeDex.Models;
    using System.Collections.Generic;
    using BaseServices.Models;
    using global::Common.Models;
    using System.Linq;

    #endregion using

    public class SSASSBViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "SSASSBViewModel";
        /// <summary>
        /// The six panels exist from construction. The three graph fields stay null until a graph
        /// section is processed.
        /// </summary>
        private DataPanelViewModel parameters1 = new DataPanelViewModel();
        private DataPanelViewModel parameters2 = new DataPanelViewModel();
        private DataPanelViewModel parameters3 = new DataPanelViewModel();
        private DataPanelViewModel statusParameters1 = new DataPanelViewModel();
        private DataPanelViewModel statusParameters2 = new DataPanelViewModel();
        private DataPanelViewModel statusParameters3 = new DataPanelViewModel();
        private GraphViewModel graph1;
        private GraphViewModel graph2;
        private GraphViewModel graph3;

        public SSASSBViewModel()
        {
        }

        #region Properties

        public DataPanelViewModel Parameters1
        {
            get { return this.parameters1; }
            set { this.SetPropertyValue(ref this.parameters1, value); }
        }

        public DataPanelViewModel Parameters2
        {
            get { return this.parameters2; }
            set { this.SetPropertyValue(ref this.parameters2, value); }
        }

        public DataPanelViewModel Parameters3
        {
            get { return this.parameters3; }
            set { this.SetPropertyValue(ref this.parameters3, value); }
        }

        public DataPanelViewModel StatusParameters1
        {
            get { return this.statusParameters1; }
            set { this.SetPropertyValue(ref this.statusParameters1, value); }
        }

        public DataPanelViewModel StatusParameters2
        {
            get { return this.statusParameters2; }
            set { this.SetPropertyValue(ref this.statusParameters2, value); }
        }

        public DataPanelViewModel StatusParameters3
        {
            get { return this.statusParameters3; }
            set { this.SetPropertyValue(ref this.statusParameters3, value); }
        }

        public GraphViewModel Graph1
        {
            get { return this.graph1; }
            set { this.SetPropertyValue(ref graph1, value); }
        }

        public GraphViewModel Graph2
        {
            get { return this.graph2; }
            set { this.SetPropertyValue(ref graph2, value); }
        }

        public GraphViewModel Graph3
        {
            get { return this.graph3; }
            set { this.SetPropertyValue(ref graph3, value); }
        }

        #endregion Properties

        #region Methods

        /// <summary>
        /// A and B IDs share a slot, so one instance shows whichever side the feature describes.
        /// For example, SSAFCPMA2 and SSBFCPMB2 both fill Parameters2. If a feature carried both
        /// IDs of a pair, the later one in Sections sets the final header. Both sets of rows are
        /// passed to the same Parameters collection.
        /// </summary>
        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";

            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", _className, methodName), LogLevel.MethodEntryExit);
            foreach (GalrotecFeatureSection section in this.GalrotecFeature.Sections)
            {
                switch (section.ID)
                {
                    case "SSAFCPMA1":
                    case "SSBFCPMB1":
                        this.Parameters1.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.Parameters1.Parameters);
                        break;

                    case "SSAFCPMA2":
                    case "SSBFCPMB2":
                        this.Parameters2.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.Parameters2.Parameters);
                        break;

                    case "SSAFCPMA3":
                    case "SSBFCPMB3":
                        this.Parameters3.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.Parameters3.Parameters);
                        break;

                    // Status sections follow the same A/B pairing into StatusParameters1 to 3.
                    case "SSAFCPMA1STATUS":
                    case "SSBFCPMB1STATUS":
                        this.StatusParameters1.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.StatusParameters1.Parameters);
                        break;

                    case "SSAFCPMA2STATUS":
                    case "SSBFCPMB2STATUS":
                        this.StatusParameters2.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.StatusParameters2.Parameters);
                        break;

                    case "SSAFCPMA3STATUS":
                    case "SSBFCPMB3STATUS":
                        this.StatusParameters3.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.StatusParameters3.Parameters);
                        break;

                    // Both graph IDs contain FCPMA as written. The rows are copied into a new list
                    // sorted by DisplayOrder, so section.Rows keeps its own order. For example,
                    // rows with DisplayOrder 2, 0, 1 reach SetGraph as 0, 1, 2, and Graph1 wraps
                    // the row whose order is 0.
                    case "SSAFCPMAGRAPH":
                    case "SSBFCPMAGRAPH":
                        this.SetGraph(section.Rows.OrderBy(x => x.DisplayOrder).ToList());
                        break;
                }
               
                
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", _className, methodName), LogLevel.MethodEntryExit);
        }
        /// <summary>
        /// SourceName wraps the public sourceName field; its setter writes the field directly.
        /// </summary>
        public string sourceName;
        public string SourceName
        {
            get { return this.sourceName; }
            set
            {
                sourceName = value;
            }
        }

        /// <summary>
        /// Receives rows already sorted by the caller. It sets each graph through its property
        /// setter, so a later graph section replaces the graphs built from an earlier one.
        /// </summary>
        private void SetGraph(List<GalrotecFeatureSectionRow> rows)
        {
            string methodName = "SetGraph";

            // The argument list is built only when MethodEntryExit logging is enabled. The exit
            // line further down is passed to WriteLine without that check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExit))
            {
                List<Argument> args = new List<Argument> { new Argument { Name = "rows", Value = rows, Type = "List<GalrotecFeatureSectionRow>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", this._className, methodName, argList: args), LogLevel.MethodEntryExit);
            }

            // At least three rows are needed and each must be a GalrotecGraphRow, otherwise
            // indexing or the cast throws. Any rows beyond the third are ignored.
            this.Graph1 = new GraphViewModel((GalrotecGraphRow)rows[0]);
            this.Graph2 = new GraphViewModel((GalrotecGraphRow)rows[1]);
            this.Graph3 = new GraphViewModel((GalrotecGraphRow)rows[2]);


            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", this._className, methodName), LogLevel.MethodEntryExit);
        }

        #endregion Methods
    }
}
