/*
 * Watches controller health parameters defined in the feature metadata and turns each fresh
 * reading into an alert or an info message. InitParameters reads every configured parameter once,
 * builds a dictionary of items keyed by metadata id, and registers OnMonitorUpdate as the callback
 * of a MonitorService. After StartMonitoring, each callback re-reads every item, picks its
 * applicable rule with ResolveApplicableRule, and compares the value with EvaluateRule.
 * InitParameters must run before monitoring has any items to evaluate, and StopMonitoring empties
 * that state so the next InitParameters builds it again.
 */
using Applications.Core;
using Applications.Core.DataModel;
using BaseServices.Models;
using BaseServices.Services;
using Common;
using Common.Models;
using MetadataServices.Metadata;
using System;

namespace EltaNia.Services
{
    /// <summary>
    /// The Cotroller Health Monitor service class
    /// </summary>
    public class ControllerHealthMonitorService :
        FeatureService,
        IControllerHealthMonitorService
    {

        private string _location = nameof(ControllerHealthMonitorService);
        /// <summary>
        /// Operator strings are matched exactly against the rule's Limit.Operator, and the two
        /// placeholders are replaced literally in message templates.
        /// </summary>
        private const string _LT = "<", _GT = ">", _LTE = "<=", _GTE = ">=", _PARAM_VALUE_PLACEHOLDER = "{value}", _PARAM_UNIT_PLACEHOLDER = "{unit}";

        private readonly IMonitorService _monitor;

        /// <summary>
        /// Keyed by the metadata item Id and shared between InitParameters, OnMonitorUpdate and
        /// StopMonitoring.
        /// </summary>
        private readonly ObservableDictionary<string, Models.Feature.ControllerHealthMonitor.HealthMonitorItem> _healthMonitorItems;

        private Models.Feature.ControllerHealthMonitor.HealthMessageCollection _healthMonitorMessages;

        /// <summary>
        /// Guards InitParameters so repeated calls return the same collection until StopMonitoring
        /// clears this flag.
        /// </summary>
        private bool _isInitialized;


        public event EventHandler<ECUConnectionStatus> ConnectionStatusChanged;

        /// <summary>
        /// The constructor for the Cotroller Health Monitor service.
        /// </summary>
        /// <param name="dataService">The data service instance.</param>
        /// <param name="metadataService">Application metadata service</param>
        public ControllerHealthMonitorService(IDataService dataService, IMetadataService metadataService) : base(dataService, metadataService)
        {
            var methodName = nameof(ControllerHealthMonitorService);
            _healthMonitorItems = new ObservableDictionary<string, Models.Feature.ControllerHealthMonitor.HealthMonitorItem>();

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            _featureType = MetadataServices.Metadata.FeatureTypes.ControllerHealthMonitor;
            // The monitor service is created with the feature type as its owner id, and status
            // events are taken from the comm service of the concrete DataService the caller passes
            // in.
            _monitor = new MonitorService(_featureType, dataService);
            ((DataService)dataService).CommService.CommServiceConnectionStatusChanged += OnConnectionStatusChanged;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName));
        }

        private void OnConnectionStatusChanged(object sender, ECUConnectionStatus ecuStatus)
        {
            // Re-raises the comm service status with this service as sender, so subscribers need
            // no reference to the comm service.
            ConnectionStatusChanged?.Invoke(this, ecuStatus);
        }
        /// <summary>
        /// Initalize the monitor parameters
        /// </summary>
        /// <returns></returns>
        public Models.Feature.ControllerHealthMonitor.HealthMessageCollection InitParameters()
        {
            var methodName = nameof(InitParameters);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            if (!_isInitialized)
            {
                // Items and monitor are cleared before the metadata check, so a failed load still
                // leaves an empty, uninitialized state.
                var healthMonitorMetadata = _metadataService.SystemMetadata.GetFeatureMetadata<Models.Metadata.ControllerHeathMonitorMetadata>(_featureType);
                _healthMonitorItems.Clear();
                _monitor.Clear();
                if (healthMonitorMetadata?.HealthParameters == null)
                {
                    // Returns without setting _isInitialized, so a later call tries the metadata
                    // again.
                    return null;
                }
                foreach (var healthMonitorParameter in healthMonitorMetadata.HealthParameters)
                {
                    // Parameters that read back as null are skipped, so they get no item and are
                    // never evaluated.
                    var parameter = _dataService.Read(healthMonitorParameter.ParameterId, ReadWriteFlags.DefaultFlag, true);

                    if (parameter != null)
                    {
                        var healthMonitorItem = new Models.Feature.ControllerHealthMonitor.HealthMonitorItem
                        {
                            Id = healthMonitorParameter.Id,
                            Parameter = parameter,
                            Rules = healthMonitorParameter.Rules,
                            StaticMessageTemplate = healthMonitorParameter.StaticMessageTemplate,
                            CurrentMessage = new Message(string.Empty, MessageType.None)
                        };

                        _healthMonitorItems.Add(healthMonitorItem.Id, healthMonitorItem);

                       
                    }
                }
                // The callback is set only after all items are added, so the first update sees the
                // full dictionary.
                _monitor.SetMonitorCallback(OnMonitorUpdate);

                // The returned collection wraps the same dictionary that the update callback
                // changes.
                _healthMonitorMessages = new Models.Feature.ControllerHealthMonitor.HealthMessageCollection(_healthMonitorItems);

                _isInitialized = true;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName));

            return _healthMonitorMessages;
        }

        /// <summary>
        /// The first rule whose condition parameter matches ends the search, and an unconditional
        /// rule is only a fallback. With rules A (no condition) and B (condition X = "1"), X
        /// reading "1" gives B and X reading "0" gives A. If several rules have no condition, the
        /// last one reached wins.
        /// </summary>
        private Models.Feature.ControllerHealthMonitor.HealthRule ResolveApplicableRule(Models.Feature.ControllerHealthMonitor.HealthMonitorItem healthMonitorItem)
        {
            var methodName = nameof(ResolveApplicableRule);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            Models.Feature.ControllerHealthMonitor.HealthRule result = null;

            foreach (var rule in healthMonitorItem.Rules)
            {
                if (rule.Condition == null)
                {
                    result = rule;
                    continue;
                }

                var readConditionParameter = _dataService.Read(rule.Condition.Key, ReadWriteFlags.DefaultFlag, true);
                if (readConditionParameter != null)
                {
                    // The raw value's string form is compared with the condition value ordinally,
                    // so "1" and "1.0" do not match.
                    if (readConditionParameter.RawValue?.Value?.ToString() == rule.Condition.Value)
                    {
                        result = rule;
                        break;
                    }
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName, null, new ReturnValue { Type = MetadataServices.Metadata.ArgumentTypes.HealthRule, Value = result }));

            return result;
        }

        /// <summary>
        /// Start monitoring of parameters
        /// </summary>
        public void StartMonitoring()
        {
            var methodName = nameof(StartMonitoring);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            _monitor.Start(1000);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName));
        }

        private void OnMonitorUpdate()
        {
            var methodName = nameof(OnMonitorUpdate);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            foreach (var healthMonitorItem in _healthMonitorItems.Values)
            {
                 EvaluateRules(healthMonitorItem);

            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName));
        }

        private void EvaluateRules(Models.Feature.ControllerHealthMonitor.HealthMonitorItem item)
        {
            var methodName = nameof(EvaluateRules);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            // Reads the parameter again, by the id it was first read under, with numerical flags
            // and no cache flag, so the value is fresh.
            item.Parameter = _dataService.Read(item.Parameter.ID, ReadWriteFlags.Numerical, false);
            // A value that cannot be parsed as a number leaves ActiveRule and CurrentMessage as
            // they were.
            if (!double.TryParse(item.Parameter?.RawValue?.Value?.ToString(), out double value))
            {
                return;
            }

            var applicableRule = ResolveApplicableRule(item);

            // With no applicable rule, the item keeps its previous rule and message.
            if (applicableRule != null)
            {
                item.ActiveRule = applicableRule;
                if (EvaluateRule(item.ActiveRule, value))
                {
                    // A rule that holds yields an alert from the rule's own message, with {value}
                    // and {unit} filled from the fresh parameter's display strings.
                    item.CurrentMessage = new Message(item.ActiveRule.Message.Replace(_PARAM_VALUE_PLACEHOLDER, item.Parameter.DisplayValue)
                        .Replace(_PARAM_UNIT_PLACEHOLDER, item.Parameter.DisplayUnit), MessageType.Alert);
                }
                else
                {
                    // When the rule does not hold, the static template is shown as info instead,
                    // with the same placeholders filled in.
                    item.CurrentMessage = new Message(item.StaticMessageTemplate.Replace(_PARAM_VALUE_PLACEHOLDER, item.Parameter.DisplayValue)
                        .Replace(_PARAM_UNIT_PLACEHOLDER, item.Parameter.DisplayUnit), MessageType.Info);
                }
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName));
        }

        /// <summary>
        /// Compares the reading with the rule's limit. For example, Operator "&gt;" with a limit of
        /// 80 gives true for 85 and false for 80. Any operator other than the four constants gives
        /// false, so the item shows its info message.
        /// </summary>
        private bool EvaluateRule(Models.Feature.ControllerHealthMonitor.HealthRule rule, double value)
        {
            var methodName = nameof(EvaluateRule);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            bool result = false;
            switch (rule.Limit.Operator)
            {
                case _LT:
                    result = value < rule.Limit.Value;
                    break;
                case _GT:
                    result = value > rule.Limit.Value;
                    break;
                case _LTE:
                    result = value <= rule.Limit.Value;
                    break;
                case _GTE:
                    result = value >= rule.Limit.Value;
                    break;
                default:
                    result = false;
                    break;
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName, null, new ReturnValue { Type = ArgumentTypes.Bool, Value = result }));

            return result;
        }

        /// <summary>
        /// Stops monitoring of parameters
        /// </summary>
        public void StopMonitoring()
        {
            var methodName = nameof(StopMonitoring);
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Enter", _location, methodName));
            // Stopping, clearing both stores and resetting the flag together makes the next
            // InitParameters reload everything from metadata.
            _monitor.Stop();
            _monitor.Clear();
            _healthMonitorItems.Clear();
            _isInitialized = false;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Trace, "Exit", _location, methodName));
        }
    }
}
