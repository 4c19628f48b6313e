/*
 * Fills six data panels from the sections of the inherited GalrotecFeature model, one panel per
 * known section ID. The panels are created when the instance is built, and each is exposed through
 * a property whose setter goes through SetPropertyValue. PopulateRowSection is the only place the
 * panels get content. It copies each matching section's DisplayName into the panel header and
 * hands the section's rows to DataModelBuilder, which fills that panel's Parameters collection.
 * Entry and exit of that method are logged under the class name.
 */
namespace EvsaNia.ViewModels
{
    #region using

    using EvsaNia.Models;
    using Applications.Core;
    using global::Common;
    using System.ComponentModel;
    using FendeDex.Services;
    using System.Windows;
    using FendeDex.Models;
    using BaseServices.Models;
    using global::Common.Models;
    using Applications.Core.ViewModels;

    #endregion using

    internal class OCBViewModel : BaseGalrotecFeatureViewModel
    {
        public DataPanelViewModel SSB
        {
            get { return this.sSB; }
            set { this.SetPropertyValue(ref this.sSB, value); }
        }

        public DataPanelViewModel SSA
        {
            get { return this.sSA; }
            set { this.SetPropertyValue(ref this.sSA, value); }
        }

        public DataPanelViewModel SS_BOCBSTATUS_BATTARYENABLE
        {
            get { return this.sS_BOCBSTATUS_BATTARYENABLE; }
            set { this.SetPropertyValue(ref this.sS_BOCBSTATUS_BATTARYENABLE, value); }
        }

        public DataPanelViewModel SS_AOCBSTATUS_BATTARYENABLE
        {
            get { return this.sS_AOCBSTATUS_BATTARYENABLE; }
            set { this.SetPropertyValue(ref this.sS_AOCBSTATUS_BATTARYENABLE, value); }
        }

        public DataPanelViewModel SS_BOCBSTATUS_STRINGENABLE
        {
            get { return this.sS_BOCBSTATUS_STRINGENABLE; }
            set { this.SetPropertyValue(ref this.sS_BOCBSTATUS_STRINGENABLE, value); }
        }

        public DataPanelViewModel SS_AOCBSTATUS_STRINGENABLE
        {
            get { return this.sS_AOCBSTATUS_STRINGENABLE; }
            set { this.SetPropertyValue(ref this.sS_AOCBSTATUS_STRINGENABLE, value); }
        }

        /// <summary>
        /// Passed to BuildLogMsg so that the entry and exit log lines name this view model.
        /// </summary>
        private string _className = "OCBViewModel";
        /// <summary>
        /// Each panel exists from field initialization, so bindings find a non-null panel before
        /// PopulateRowSection runs. Assigning a property replaces the whole panel object.
        /// </summary>
        private DataPanelViewModel sSB = new DataPanelViewModel();
        private DataPanelViewModel sSA = new DataPanelViewModel();
        private DataPanelViewModel sS_BOCBSTATUS_BATTARYENABLE = new DataPanelViewModel();
        private DataPanelViewModel sS_AOCBSTATUS_BATTARYENABLE = new DataPanelViewModel();
        private DataPanelViewModel sS_BOCBSTATUS_STRINGENABLE = new DataPanelViewModel();
        private DataPanelViewModel sS_AOCBSTATUS_STRINGENABLE = new DataPanelViewModel();
        public OCBViewModel()
        {

        }
        /// <summary>
        /// Walks the sections once, in list order, and routes each one by exact, case-sensitive ID.
        /// A section whose ID matches no case is skipped. A panel with no matching section keeps
        /// whatever it held before.
        /// </summary>
        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(
                    Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Entered ", _className, methodName), LogLevel.MethodEntryExit);
            foreach (GalrotecFeatureSection section in GalrotecFeature.Sections)
            {
                switch (section.ID)
                {
                    // The case IDs drop the underscores of the property names, so this ID fills
                    // SS_AOCBSTATUS_STRINGENABLE.
                    case "SSAOCBSTATUSSTRINGENABLE":
                        SS_AOCBSTATUS_STRINGENABLE.HeaderText = section.DisplayName;
                        // The header is set first. DataModelBuilder then receives the panel's
                        // existing Parameters collection, so the rows land in the collection the
                        // view is already bound to.
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SS_AOCBSTATUS_STRINGENABLE.Parameters);
                        break;

                    case "SSBOCBSTATUSSTRINGENABLE":
                        SS_BOCBSTATUS_STRINGENABLE.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SS_BOCBSTATUS_STRINGENABLE.Parameters);
                        break;

                    case "SSAOCBSTATUSBATTARYENABLE":
                        SS_AOCBSTATUS_BATTARYENABLE.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SS_AOCBSTATUS_BATTARYENABLE.Parameters);
                        break;

                    case "SSBOCBSTATUSBATTARYENABLE":
                        // Same pattern for the B side: SSBOCBSTATUSBATTARYENABLE fills
                        // SS_BOCBSTATUS_BATTARYENABLE.
                        SS_BOCBSTATUS_BATTARYENABLE.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SS_BOCBSTATUS_BATTARYENABLE.Parameters);
                        break;

                    // The two short IDs SSA and SSB map one-to-one onto the SSA and SSB panels.
                    case "SSA":
                        SSA.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSA.Parameters);
                        break;

                    case "SSB":
                        SSB.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, SSB.Parameters);
                        break;
                }
            }

            MsgLogger.Instance.WriteLine(
                Conversions.BuildLogMsg(LogLevel.MethodEntryExit, "Exiting ", _className, methodName), LogLevel.MethodEntryExit);

        }
    }
}
