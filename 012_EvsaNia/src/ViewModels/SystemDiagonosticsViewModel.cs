/*
 * Diagnostics feature view model that fills three row panels from the feature's sections and
 * forwards changed values to the diagnostics service. PopulateRowSection routes each section by
 * its ID to a panel through DataModelBuilder.GetDataModelPanelData. Separately, the handler
 * subscribed to the Mediator's modifiedParamValue event passes each non-empty dictionary of
 * changed values to the service's WriteParameter. The subscription is held by at most one instance
 * at a time: the most recently constructed.
 */
using EvsaNia.ViewModels;
using FendeDex.Models;
using FendeDex.Services;
using Applications.Core;
using Common;
using System;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    public class SystemDiagonosticsViewModel : BaseGalrotecFeatureViewModel
    {
        private string _className = "SystemDiagonosticsViewModel";
        /// <summary>
        /// Static, so it is shared by all instances and keeps the most recently constructed one
        /// reachable.
        /// </summary>
        private static SystemDiagonosticsViewModel _currentInstance;
        /// <summary>
        /// Each panel exists from construction; PopulateRowSection fills its Parameters collection
        /// in place rather than replacing the panel.
        /// </summary>
        private DataPanelViewModel fCCManualInputControlParameters = new DataPanelViewModel();
        public DataPanelViewModel FCCManualInputControlParameters
        {
            get { return fCCManualInputControlParameters; }
            set { SetPropertyValue(ref fCCManualInputControlParameters, value); }
        }

        private DataPanelViewModel fCCManualOutputControlParameters = new DataPanelViewModel();
        public DataPanelViewModel FCCManualOutputControlParameters
        {
            get { return fCCManualOutputControlParameters; }
            set { SetPropertyValue(ref fCCManualOutputControlParameters, value); }
        }
        
        private DataPanelViewModel uCA1Parameters = new DataPanelViewModel();
        public DataPanelViewModel UCA1Parameters
        {
            get { return uCA1Parameters; }
            set { SetPropertyValue(ref uCA1Parameters, value); }
        }
        public SystemDiagonosticsViewModel() {
        // The handler is attached to a shared singleton; the previous instance's handler is
        // detached first, so only the newest instance keeps receiving changes.
        if (_currentInstance != null)
        {
            Mediator.Instance.modifiedParamValue -= _currentInstance.Instance_CustomUpDownNumericParamValue;
        }
        _currentInstance = this;
        Mediator.Instance.modifiedParamValue += Instance_CustomUpDownNumericParamValue;
    }

    /// <summary>
    /// modifiedValueParam must not be null, since Count is read directly. The feature service is
    /// cast with as: if it is not an FcpmSystemDiagnosticsService, the cast gives null and the
    /// WriteParameter call throws NullReferenceException. An empty dictionary writes nothing.
    /// </summary>
    private void Instance_CustomUpDownNumericParamValue(object sender, Dictionary<string, object> modifiedValueParam ) {
        string procName = "Instance_CustomUpDownNumericParamValue";
            // The argument list is built only when level-6 logging is enabled. The exit message
            // below is passed to WriteLine without that check.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.L6_LOG))
            {
                List<global::Common.Models.Argument> argList = new List<global::Common.Models.Argument>
                {
                    new global::Common.Models.Argument {
                        Name = nameof(sender),
                        Value = sender,
                        Type = "object"
                    },
                    new global::Common.Models.Argument {
                        Name = nameof(modifiedValueParam),
                        Value = modifiedValueParam,
                        Type = "Dictionary<string, object>"
                    }
                };
                MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.L6_LOG, "Entered ", _className, procName, argList), LogLevel.L6_LOG);
            }
            
            if (modifiedValueParam.Count > 0)
            {
                (galrotecService.galrotecFeatureService as FcpmSystemDiagnosticsService).WriteParameter(modifiedValueParam);
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.L6_LOG, "Exiting ", _className, procName), LogLevel.L6_LOG);
        }

        public override void PopulateRowSection()
        {
            string procName = "PopulateRowSection";
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.L6_LOG, "Entered ", _className, procName), LogLevel.L6_LOG);
           
            foreach (GalrotecFeatureSection featureSection in GalrotecFeature.Sections)
            {
                // Each known section ID fills one fixed panel, and other IDs are ignored. Panels
                // are appended to, not cleared, so a second call duplicates their rows. A repeated
                // ID appends its rows to the same panel, and the later DisplayName becomes the
                // header.
                switch (featureSection.ID)
                {
                    // FCCMANUALOUTPUTCONTROL fills the panel exposed as
                    // FCCManualInputControlParameters, and FCCSTATUSSAFETYCONTROL fills the one
                    // exposed as FCCManualOutputControlParameters; a view reaches each section
                    // through that property.
                    case "FCCMANUALOUTPUTCONTROL":
                        FCCManualInputControlParameters.HeaderText = featureSection.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(featureSection.Rows, FCCManualInputControlParameters.Parameters);
                        break;
                    case "FCCSTATUSSAFETYCONTROL":
                        FCCManualOutputControlParameters.HeaderText = featureSection.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(featureSection.Rows, FCCManualOutputControlParameters.Parameters);
                        break;
                    case "FANPWMSPEEDPOWERCONTROL":
                        UCA1Parameters.HeaderText = featureSection.DisplayName;
                        DataModelBuilder.GetDataModelPanelData(featureSection.Rows, UCA1Parameters.Parameters);
                        break;                  
                    default:
                        break;
                }
            }
            MsgLogger.Instance.WriteLine(global::Common.Models.Conversions.BuildLogMsg(LogLevel.L6_LOG, "Exiting ", _className, procName), LogLevel.L6_LOG);
        }
    }
}
