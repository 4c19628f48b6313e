/*
 * Base for system services that connect a main comms service with per-feature services and
 * optional sub-system comms services. OpenService stores the controller and the sub-system map,
 * initializes the data service with that map, and subscribes to the main connection's status
 * event. CloseService undoes this: it tears down the data service, closes the connections and
 * clears the map. GetSupportedFeatures reads the stored controller, so it needs OpenService to
 * have run first.
 */
using Applications.Core;
using BaseServices.Factory;
using BaseServices.Services.Connection;
using CommServices.Services;
using CommServices.Services.Comms;
using Common;
using Common.Models;
using MetadataServices.Constants;
using MetadataServices.Metadata;
using MetadataServices.Models;
using System.Collections.Generic;

namespace BaseServices.Services
{
    public abstract class SystemService : ISystemService
    {
        private readonly string className;

        /// <summary>
        /// Starts empty. OpenService replaces it with the caller's own dictionary, so the Clear in
        /// CloseService empties that same caller-owned dictionary.
        /// </summary>
        protected Dictionary<string, ICommService> _subSystemCommServices;
        protected Controller _controller;
        protected ICommService _commService;

        public ICommService CommService => _commService;
        protected IDataService _dataService;
        protected IFeatureFactory _featureFactory;
        /// <summary>
        /// Cache of feature services keyed by feature id. GetFeatureService fills it on demand, and
        /// nothing in this class removes entries.
        /// </summary>
        protected readonly Dictionary<string, IFeatureService> _features;
        protected SystemMetadata _systemMetadata;

        protected SystemService(ICommService commService)
        {
            className = Utils.Constants.strings._Oszk;
            _subSystemCommServices = new Dictionary<string, ICommService>();
            var methodName = Utils.Constants.strings._Oszk;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._T, className, methodName), LogLevel.Debug);
            _commService = commService;
            _features = new Dictionary<string, IFeatureService>();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._c, className, methodName), LogLevel.Debug);
        }

        public virtual List<SupportedFeature> GetSupportedFeatures()
        {
            var methodName = Utils.Constants.strings._7cxE;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._T, className, methodName), LogLevel.Debug);
            // Throws if OpenService has not yet set _controller. A null SupportedFeatures list
            // gives an empty result rather than an error.
            var supportedFeatures = _commService.MetadataService.SystemMetadata.GetSystemMetadata<SystemMetadata>(_controller.SystemId.ToString()).SupportedFeatures ?? new List<string>();
            var result = new List<SupportedFeature>();
            foreach(var sp in supportedFeatures)
            {
                // The display name is looked up in the static translation table under the id with
                // a fixed prefix. Results keep metadata order, so two ids give two entries in that
                // order.
                var feature = new SupportedFeature()
                {
                    Id = sp,
                    Name = _commService.MetadataService.TranslationMetadata.Get(Utils.Constants.strings._7UzE + sp, TargetMetadataType.Static)
                };
                result.Add(feature);
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._c, className, methodName, null, new ReturnValue { Value = result, Type = Utils.Constants.strings._7aze }), LogLevel.Debug);
            return result;
        }

        public virtual IFeatureService GetFeatureService(string featureId)
        {
            var methodName = Utils.Constants.strings._mN4H;
            // The argument list is built only when debug logging is enabled, which avoids the
            // allocation otherwise.
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>
                {
                    new Argument { Name = Utils.Constants.strings._mNMP, Value = featureId, Type = Utils.Constants.strings._Dt }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._T, className, methodName, arguments), LogLevel.Debug);
            }

            // The first request for an id creates the service through the factory, and later
            // requests return the cached instance, even if that instance is null. A null featureId
            // makes the dictionary throw.
            if (!_features.ContainsKey(featureId))
            {
                _features.Add(featureId, _featureFactory.Get(featureId, _dataService, _commService.MetadataService));
            }
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._c, className, methodName, null, new ReturnValue { Value = _features[featureId], Type = Utils.Constants.strings._met }), LogLevel.Debug);
            return _features[featureId];
        }

        public virtual ISystemConnectionResult OpenService(Controller controller, Dictionary<string, ICommService> subSystemCommServices)
        {
            var methodName = Utils.Constants.strings._mN0n;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._T, className, methodName), LogLevel.Debug);
            try
            {
                // The map is stored before Initialize so the data service and CloseService work on
                // the same dictionary.
                _subSystemCommServices = subSystemCommServices;
                // If Initialize throws, including when no data service is set, the controller
                // stays unset and no handler is attached. The catch then returns a general open
                // failure instead of rethrowing.
                _dataService.Initialize(_subSystemCommServices);
                _controller = controller;
                _commService.CommServiceConnectionStatusChanged += OnCommsServiceConnectionStatusChanged;
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._c, className, methodName), LogLevel.Debug);
                return new SystemConnectionResult(CommsErrorCode.ErrorCode_Success);
            }
            catch (System.Exception ex)
            {
                var returnValue1 = new SystemConnectionResult(CommsErrorCode.ErrorCode_OpenSystemNegGeneralFailure);
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Utils.Constants.strings._c, className, methodName, null, new ReturnValue { Value = returnValue1, Type = Utils.Constants.strings._meT }, ex), LogLevel.Error);
                return returnValue1;
            }
        }

        public virtual void CloseService()
        {
            var methodName = Utils.Constants.strings._mN3J;
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._T, className, methodName), LogLevel.Debug);
            // The handler is removed only after the main connection closes, so a status change
            // raised while it closes can still reach the handler.
            _dataService.Teardown();
            _commService.CloseConnection();
            _commService.CommServiceConnectionStatusChanged -= OnCommsServiceConnectionStatusChanged;
            foreach(var commService in _subSystemCommServices.Values)
            {
                // Only sub-systems that are still connected are closed.
                if (commService.IsConnected)
                {
                    commService.CloseConnection();
                }
            }
            _subSystemCommServices.Clear();
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Debug, Utils.Constants.strings._c, className, methodName), LogLevel.Debug);
        }

        protected virtual void OnCommsServiceConnectionStatusChanged(object sender, ECUConnectionStatus e)
        {
            var methodName = Utils.Constants.strings._Pc;
            // Ignores the sender and the new status, and only writes an error-level log entry.
            // Derived classes can override it to react.
            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Error, Utils.Constants.strings._oN, className, methodName), LogLevel.Error);
        }
    }
}
