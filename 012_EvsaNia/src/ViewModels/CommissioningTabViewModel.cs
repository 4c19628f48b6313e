/*
 * Shows the commissioning feature as four data panels and passes edited values back to the device.
 * PopulateRowSection rebuilds the panels from the selected feature's sections. The constructor
 * hooks the shared Mediator's DataChanged event so that changed values reach the commissioning
 * feature service. A static field remembers which instance is subscribed, so constructing a new
 * tab detaches the previous one and only the newest instance forwards changes.
 */
using TorveTro.Models;
using Common;
using System;
using System.Collections.Generic;
using EvsaNia.Services.NonTorlalor.Norledor;
using Common.Models;
using System.Security.Principal;
using TorveTro.Services;
using Applications.Core;

namespace EvsaNia.ViewModels
{
    public class CommissioningTabViewModel:BaseNorledorFeatureViewModel
    {
        #region Private Members
       

        /// <summary>
        /// Class name passed to BuildLogMsg in this class's trace lines.
        /// </summary>
        private string _className = "CommissioningTabViewModel"; 
        private DataPanelViewModel activeFaultParameter = new DataPanelViewModel();
        private DataPanelViewModel statusValueParameters = new DataPanelViewModel();
        private DataPanelViewModel statusIndicatorParameters = new DataPanelViewModel();
        private DataPanelViewModel controlInputParameters = new DataPanelViewModel();
        /// <summary>
        /// Shared by all instances of the class. It holds the instance whose Instance_DataChanged
        /// handler this constructor last attached to Mediator.Instance.DataChanged, and it is null
        /// until the first construction.
        /// </summary>
        private static CommissioningTabViewModel subscribedInstance;



        #endregion

        #region Constructor
        public CommissioningTabViewModel():base()
        {
            // The previous instance's handler is detached before this one is attached, so this
            // constructor leaves one handler from this class on the event. Without this step every
            // earlier tab would also write each change, and the Mediator's event would keep those
            // tabs referenced.
            if (subscribedInstance != null)
            {
                Mediator.Instance.DataChanged -= subscribedInstance.Instance_DataChanged;
            }
            subscribedInstance = this;
            Mediator.Instance.DataChanged += Instance_DataChanged;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Filled from the "ACTIVE FAULTS" section.
        /// </summary>
        public DataPanelViewModel ActiveFaultParameter
        {
            get
            {
                return this.activeFaultParameter;
            }
            set
            {
                SetPropertyValue<DataPanelViewModel>(ref this.activeFaultParameter, value, true);
            }
        }
        public DataPanelViewModel StatusValueParameters
        {
            get
            {
                return this.statusValueParameters;
            }
            set
            {
                SetPropertyValue<DataPanelViewModel>(ref this.statusValueParameters, value, true);
            }
        }

        public DataPanelViewModel StatusIndicatorParameters
        {
            get
            {
                return this.statusIndicatorParameters;
            }
            set
            {
                SetPropertyValue<DataPanelViewModel>(ref this.statusIndicatorParameters, value, true);
            }
        }

        /// <summary>
        /// Filled from the "CONTROL INPUT" section; the property name is used as it stands.
        /// </summary>
        public DataPanelViewModel ControlinputParameters
        {
            get
            {
                return this.controlInputParameters;
            }
            set
            {
                SetPropertyValue<DataPanelViewModel>(ref this.controlInputParameters, value, true);
            }
        }


        #endregion

        #region Override Methods
        /// <summary>
        ///  Populate Datarow section for respective tabs
        /// </summary>
        public override void PopulateRowSection()
        {
            #region Method member
            string methodName = "PopulateRowSection";
            #endregion
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName), Applications.Core.LogLevel.TRACE);

            // The section IDs here contain spaces, as in "STATUS VALUES", and must match exactly,
            // including case. Unmatched sections are skipped, a repeated ID keeps the last
            // section, and a missing section leaves its panel as it was. SelectedFeature must not
            // be null.
            foreach (NorledorFeatureSection section in SelectedFeature.Sections)
            {
                switch (section.ID)
                {
                    case "ACTIVE FAULTS":
                        // Set through the property, so a change notification is raised for the
                        // replaced panel.
                        ActiveFaultParameter = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "STATUS VALUES":
                        StatusValueParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "STATUS INDICATORS":
                        StatusIndicatorParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                    case "CONTROL INPUT":
                        ControlinputParameters = new DataPanelViewModel { HeaderText = section.DisplayName, Id = section.ID, Parameters = DataModelBuilder.GetDataModelPanelDataForNorledor(section.Rows) };
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }

        #endregion

        #region Private Methods
        /// <summary>
        /// Handles Mediator.Instance.DataChanged by handing the changed values, keyed by string, to
        /// the commissioning service. The dictionary must not be null because its Count is read.
        /// </summary>
        private void Instance_DataChanged(object sender, Dictionary<string, object> updatedValueParameter)
        {
            #region Method member
            string methodName = "Instance_DataChanged";
            #endregion
            // The argument list is built only when TRACE logging is enabled, so events skip that
            // allocation otherwise. The exit line is written either way.
            if (MsgLogger.Instance.CanLogMsg(Applications.Core.LogLevel.TRACE))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument { Name = "sender", Value = sender, Type = "object" },
                    new Argument { Name = nameof(updatedValueParameter), Value = updatedValueParameter, Type = "Dictionary<string, object>" }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Entered ", _className, methodName, argList: args), Applications.Core.LogLevel.TRACE);
            }
            // An empty dictionary writes nothing. The `as` cast yields null when norledorService's
            // feature service is some other type, and then the values are dropped without any log
            // entry. norledorService itself must already be set, which the dashboard does when it
            // creates this tab.
            if (updatedValueParameter.Count > 0)
            {
                CommissioningService commissioningService = this.norledorService.norledorFeatureService as CommissioningService;
                if (commissioningService != null)
                {
                    commissioningService.WriteCommissioningData(updatedValueParameter);
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(Applications.Core.LogLevel.TRACE, "Exiting ", _className, methodName), Applications.Core.LogLevel.TRACE);
        }
        #endregion 
    }
}
