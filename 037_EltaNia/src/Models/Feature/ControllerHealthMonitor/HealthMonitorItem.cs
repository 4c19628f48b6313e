/*
 * Runtime state for one monitored health parameter: its id, the IParameter it watches, its rule
 * list, its static message template, the rule currently in effect and the message currently shown.
 * HealthMessageCollection hands these items out by health parameter id.
 */
using System.Collections.Generic;
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;

namespace EltaNia.Models.Feature.ControllerHealthMonitor
{
    public class HealthMonitorItem : ObservableObject
    {
        #region Fields

        private Message currMessage;
        private string id;
        private IParameter parameter;
        private HealthRule rule;
        private string staticMessageTemplate;
        private List<HealthRule> rules;

        #endregion Fields
        #region Properties

        public string Id
        {
            get => id;
            set => id = value;
        }

        public IParameter Parameter
        {
            get => parameter;
            set => parameter = value;
        }

        public HealthRule ActiveRule
        {
            get => rule;
            set => rule = value;
        }

        public Message CurrentMessage
        {
            get => currMessage;
            // Only this property goes through ObservableObject's SetPropertyValue. Every other
            // property is a bare field accessor, so changing them raises no change notification,
            // and bindings that watch them will not refresh.
            set => SetPropertyValue(ref currMessage, value, true, nameof(CurrentMessage), false);
        }

        public string StaticMessageTemplate
        {
            get => staticMessageTemplate;
            set => staticMessageTemplate = value;
        }

        public List<HealthRule> Rules
        {
            get => rules;
            set => rules = value;
        }

        #endregion Properties
    }
}
