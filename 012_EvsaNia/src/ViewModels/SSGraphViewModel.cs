/*
 * Builds four graphs from the first section of the inherited GalrotecFeature model.
 * PopulateRowSection takes that section's rows and passes them to SetGraph. SetGraph reorders the
 * list in place by DisplayOrder and wraps the first four rows in GraphViewModel objects stored in
 * graph1 to graph4. Graph1 to Graph4 expose those fields for binding.
 */
namespace EvsaNia.ViewModels
{
    #region using

    using EvsaNia.Models;
    using Applications.Core;
    using global::Common;
    using System;
    using FendeDex.Services;
    using System.Windows;
    using FendeDex.Models;
    using System.Collections.Generic;
    using BaseServices.Models;
    using global::Common.Models;
    using System.Linq;

    #endregion using

    public class SSGraphViewModel : BaseGalrotecFeatureViewModel
    {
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
        private string _className = "SSGraphViewModel";

        public SSGraphViewModel()
        {
        }
        public GraphViewModel Graph3
        {
            get { return this.graph3; }
            set { this.SetPropertyValue(ref graph3, value); }
        }
        public GraphViewModel Graph4
        {
            get { return this.graph4; }
            set { this.SetPropertyValue(ref graph4, value); }
        }
        #region Methods

        /// <summary>
        /// Reads only Sections[0]. An empty Sections list makes the index throw, and any later
        /// sections are ignored.
        /// </summary>
        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";

            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", _className, methodName), LogLevel.MethodEntryExit);

            List<GalrotecFeatureSection> test = this.GalrotecFeature.Sections;

            // The section's own Rows list is passed, not a copy, so the reordering in SetGraph
            // changes that section for every other reader.
            this.SetGraph(test[0].Rows);

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", _className, methodName), LogLevel.MethodEntryExit);
            
        }
        
        private void SetGraph(List<GalrotecFeatureSectionRow> rows)
        {
            string methodName = "SetGraph";
            

            if (MsgLogger.Instance.CanLogMsg(LogLevel.MethodEntryExit))
            {
                List<Argument> args = new List<Argument> { new Argument { Name = "rows", Value = rows, Type = "List<GalrotecFeatureSectionRow>" } };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", this._className, methodName, argList: args), LogLevel.MethodEntryExit);
            }

            // ToList materializes the sorted copy before Clear runs; a lazy OrderBy over rows
            // would yield nothing once the list is emptied. The rows are then written back in
            // DisplayOrder. For example, orders 3, 1, 4, 2 become 1, 2, 3, 4, and rows with equal
            // orders keep their relative order because OrderBy is stable.
            List<GalrotecFeatureSectionRow> sortRows = rows.OrderBy(x => x.DisplayOrder).ToList();
            rows.Clear();
            foreach (GalrotecFeatureSectionRow row in sortRows)
            {
                rows.Add(row);
            }

            // The fields are assigned directly. At least four GalrotecGraphRow entries are needed,
            // taken in DisplayOrder, and any extra rows are ignored.
            graph1 = new GraphViewModel((GalrotecGraphRow)rows[0]);
            graph2 = new GraphViewModel((GalrotecGraphRow)rows[1]);
            graph3 = new GraphViewModel((GalrotecGraphRow)rows[2]);
            graph4 = new GraphViewModel((GalrotecGraphRow)rows[3]);
           
            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", this._className, methodName), LogLevel.MethodEntryExit);
        }
        #endregion Methods

        #region Fields

        private GraphViewModel graph1;
        private GraphViewModel graph2;
        private GraphViewModel graph3;
        private GraphViewModel graph4;

        #endregion Fields
    }
}
