/*
 * Fills nine DataPanelViewModel panels from the sections of the assigned GalrotecFeature.
 * PopulateRowSection walks GalrotecFeature.Sections and picks the panel whose case string equals
 * the section ID. It then sets that panel's HeaderText to the section's DisplayName and hands the
 * section's rows, together with the panel's Parameters collection, to
 * DataModelBuilder.GetDataModelPanelData. The panels are created with the object, so they already
 * exist when PopulateRowSection runs. GalrotecFeature must be set before that call, because the
 * loop reads its Sections.
 */
namespace EvsaNia.ViewModels
{
    using global::Common;
    using global::Common.Models;

    using Services.NonTorlalor.Galrotec;
    using FendeDex.Models;
    using Applications.Core;
    using FendeDex.Services;
    using Microsoft.Win32;

    public class FCCSystemViewModel : BaseGalrotecFeatureViewModel
    {
        /// <summary>
        /// Class name written into each trace message that Conversions.BuildLogMsg builds.
        /// </summary>
        private string _className = "FCCSystemViewModel";
        /// <summary>
        /// Each panel is created eagerly, so PopulateRowSection can set HeaderText and fill
        /// Parameters without a null check. A panel whose section ID never appears keeps whatever a
        /// new DataPanelViewModel starts with.
        /// </summary>
        private DataPanelViewModel fCCParameters = new DataPanelViewModel();
        private DataPanelViewModel sSAParameters = new DataPanelViewModel();
        private DataPanelViewModel aBControlParameters = new DataPanelViewModel();
        private DataPanelViewModel infoControlParameters = new DataPanelViewModel();
        private DataPanelViewModel sSBParameters = new DataPanelViewModel();
        private DataPanelViewModel fCCStatusParameters = new DataPanelViewModel();
        private DataPanelViewModel fCCSafetyParameters = new DataPanelViewModel();
        private DataPanelViewModel digitalInputParameters = new DataPanelViewModel();
        private DataPanelViewModel digitalOutPutParameters = new DataPanelViewModel();

        public DataPanelViewModel FCCParameters
        {
            get { return fCCParameters; }
            // Each setter passes SetPropertyValue the property name as a literal string, so
            // renaming a property means updating that string as well.
            set { SetPropertyValue<DataPanelViewModel>(ref fCCParameters, value, true, "FCCParameters", false); }
        }

        public DataPanelViewModel SSAParameters
        {
            get { return sSAParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref sSAParameters, value, true, "SSAParameters", false); }
        }

        public DataPanelViewModel ABControlParameters
        {
            get { return aBControlParameters; }
            set
            {
                SetPropertyValue<DataPanelViewModel>(ref aBControlParameters, value, true, "ABControlParameters", false);
            }
        }

        public DataPanelViewModel InfoControlParameters
        {
            get { return infoControlParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref infoControlParameters, value, true, "InfoControlParameters", false); }
        }

        public DataPanelViewModel SSBParameters
        {
            get { return sSBParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref sSBParameters, value, true, "SSBParameters", false); }
        }

        public DataPanelViewModel FCCStatusParameters
        {
            get { return fCCStatusParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCCStatusParameters, value, true, "FCCStatusParameters", false); }
        }

        public DataPanelViewModel FCCSafetyParameters
        {
            get { return fCCSafetyParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref fCCSafetyParameters, value, true, "FCCSafetyParameters", false); }
        }

        public DataPanelViewModel DigitalInputParameters
        {
            get { return digitalInputParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref digitalInputParameters, value, true, "DigitalInputParameters", false); }
        }

        public DataPanelViewModel DigitalOutPutParameters
        {
            get { return digitalOutPutParameters; }
            set { SetPropertyValue<DataPanelViewModel>(ref digitalOutPutParameters, value, true, "DigitalOutPutParameters", false); }
        }

        public FCCSystemViewModel()
        {
        }

        /// <summary>
        /// Routes each section to one panel by an exact, case-sensitive match on section.ID. For
        /// example, a section with ID "FCCAB" sets the header and rows of ABControlParameters,
        /// while "fccab" or an unknown ID matches no case.
        /// </summary>
        public override void PopulateRowSection()
        {
            string methodName = "PopulateRowSection";
            // Entry and exit are logged at trace level with no argument list.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Entered ", _className, methodName, null, null, null), LogLevel.TRC);
            // If two sections share an ID, the later section's DisplayName replaces the header,
            // and its rows go to the same Parameters collection a second time.
            foreach (GalrotecFeatureSection section in this.GalrotecFeature.Sections)
            {
                // There is no default branch, so a section whose ID matches none of the nine cases
                // leaves every panel untouched and writes no log entry.
                switch (section.ID)
                {
                    // The pairing of IDs to panels does not follow the property order: FCCINFO
                    // feeds InfoControlParameters and FCCAB feeds ABControlParameters, so check
                    // each pair when adding or renaming sections.
                    case "FCC":
                        this.FCCParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCCParameters.Parameters);
                        break;
                    case "FCCINFO":
                        this.InfoControlParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.InfoControlParameters.Parameters);
                        break;
                    case "FCCAB":
                        this.ABControlParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.ABControlParameters.Parameters);
                        break;
                    case "FCCSSA":
                        this.SSAParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.SSAParameters.Parameters);
                        break;
                    case "FCCSSB":
                        this.SSBParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.SSBParameters.Parameters);
                        break;
                    case "FCCSAFETY":
                        this.FCCSafetyParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCCSafetyParameters.Parameters);
                        break;
                    case "FCCSTATUS":
                        this.FCCStatusParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.FCCStatusParameters.Parameters);
                        break;
                    case "FCCDIGITALOUTPUT":
                        this.DigitalOutPutParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.DigitalOutPutParameters.Parameters);
                        break;
                    case "FCCDIGITALINPUT":
                        this.DigitalInputParameters.HeaderText = section.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(section.Rows, this.DigitalInputParameters.Parameters);
                        break;
                    
                }
            }
            // The exit trace is written whether or not any section matched.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.TRC, "Exiting ", _className, methodName, null, null, null), LogLevel.TRC);
        }
    }
}
