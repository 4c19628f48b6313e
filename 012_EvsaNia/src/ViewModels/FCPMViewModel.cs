/*
 * Fills six DataPanelViewModel panels from the matching GalrotecFeature sections and passes
 * parameter edits on to FcpmSystemDiagnosticsService. PopulateRowSection compares each section ID
 * with six fixed strings. On a match, it sets the panel header from DisplayName and passes the
 * rows, with the panel's Parameters, to DataModelBuilder. The constructor subscribes to
 * Mediator.Instance.modifiedParamValue, and a static field remembers the latest instance, so
 * creating a new instance first unsubscribes the previous one. Non-empty edit dictionaries raised
 * on that event are passed to WriteParameter.
 */
namespace EvsaNia.ViewModels
{
    using global::Common;
    using global::Common.Models;

    using Services.NonTorlalor.Galrotec;
    using FendeDex.Models;
    using System.Collections.Generic;
    using Applications.Core;
    using FendeDex.Services;

    public class FCPMViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "FCPMViewModel";
        /// <summary>
        /// Holds the most recently constructed instance and is used only to detach the previous
        /// instance's handler. As a result, at most one instance built through this constructor is
        /// subscribed to modifiedParamValue at a time.
        /// </summary>
        private static FCPMViewModel _currentInstance;
        /// <summary>
        /// The panels are created eagerly, so PopulateRowSection can fill them without null checks.
        /// </summary>
        private DataPanelViewModel fCPMA1Parameters = new DataPanelViewModel();
        private DataPanelViewModel fCPMA2Parameters = new DataPanelViewModel();
        private DataPanelViewModel fCPMA3Parameters = new DataPanelViewModel();
        private DataPanelViewModel fCPMB1Parameters = new DataPanelViewModel();
        private DataPanelViewModel fCPMB2Parameters = new DataPanelViewModel();
        private DataPanelViewModel fCPMB3Parameters = new DataPanelViewModel();

        public DataPanelViewModel FCPMA1Parameters
        {
            get { return fCPMA1Parameters; }
            // Each setter passes SetPropertyValue the property name as a literal string, so
            // renaming a property means updating that string too.
            set { SetPropertyValue<DataPanelViewModel>(ref fCPMA1Parameters, value, true, "FCPMA1Parameters", false); }
        }

        public DataPanelViewModel FCPMA2Parameters
        {
            get { return fCPMA2Parameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCPMA2Parameters, value, true, "FCPMA2Parameters", false); }
        }

        public DataPanelViewModel FCPMA3Parameters
        {
            get { return fCPMA3Parameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCPMA3Parameters, value, true, "FCPMA3Parameters", false); }
        }

        public DataPanelViewModel FCPMB1Parameters
        {
            get { return fCPMB1Parameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCPMB1Parameters, value, true, "FCPMB1Parameters", false); }
        }

        public DataPanelViewModel FCPMB2Parameters
        {
            get { return fCPMB2Parameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCPMB2Parameters, value, true, "FCPMB2Parameters", false); }
        }

        public DataPanelViewModel FCPMB3Parameters
        {
            get { return fCPMB3Parameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCPMB3Parameters, value, true, "FCPMB3Parameters", false); }
        }

        /// <summary>
        /// The old handler is removed before _currentInstance is overwritten, because after the
        /// assignment the old reference is gone and its handler could no longer be removed. The -=
        /// names the old instance's method, which matches the delegate that instance added.
        /// </summary>
        public FCPMViewModel()
        {
            if (_currentInstance != null)
            {
                Mediator.Instance.modifiedParamValue -= _currentInstance.Instance_CustomUpDownNumericParamValue;
            }
            _currentInstance = this;
            Mediator.Instance.modifiedParamValue += Instance_CustomUpDownNumericParamValue;
        }

        /// <summary>
        /// Empty dictionaries are ignored. Otherwise the whole dictionary goes in a single
        /// WriteParameter call through galrotecService's feature service.
        /// </summary>
        private void Instance_CustomUpDownNumericParamValue(object sender, Dictionary<string, object> modifiedValueParam)
        {
            if (modifiedValueParam.Count > 0)
            {
                ((this.galrotecService.galrotecFeatureService as FcpmSystemDiagnosticsService) as FcpmSystemDiagnosticsService).WriteParameter(modifiedValueParam);
            }
        }
        /// <summary>
        /// Matching is exact and case-sensitive: a section with ID FCPMB2 fills FCPMB2Parameters,
        /// and any ID outside the six cases is skipped without a log entry. A repeated ID replaces
        /// the header and passes its rows to the same collection again.
        /// </summary>
        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, null, null, null), LogLevel.TRC);
            foreach (GalrotecFeatureSection section in GalrotecFeature.Sections)
            {
                switch (section.ID)
                {
                    case "FCPMA1":
                        FCPMA1Parameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCPMA1Parameters.Parameters);
                        break;
                    case "FCPMA2":
                        FCPMA2Parameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCPMA2Parameters.Parameters);
                        break;

                    case "FCPMA3":
                        FCPMA3Parameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCPMA3Parameters.Parameters);
                        break;

                    // The case strings must equal the section IDs exactly for these panels to fill.
                    case "FCPMB1":
                        FCPMB1Parameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCPMB1Parameters.Parameters);
                        break;

                    case "FCPMB2":
                        FCPMB2Parameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCPMB2Parameters.Parameters);
                        break;

                    case "FCPMB3":
                        FCPMB3Parameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCPMB3Parameters.Parameters);
                        
                        break;
                }
            }
            // The exit trace is written whether or not any section matched a panel.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }
    }
}
