/*
 * Keeps one shared registry of vehicle communication interfaces. Initialize must run first, and it
 * registers the RP1210c driver loader for the working directory. LoadVCIs has the loader for a
 * driver type load its interfaces and stores them per type, replacing any earlier load.
 * SetActiveVCI picks one interface and marks channel types, and the master and secondary views
 * split the loaded interfaces into the active one and the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Common;
using Common.Models;
using CommServices.Services.VCIs.RP1210c;
using CommServices.Services.Comms;
using Applications.Core;

namespace CommServices.Services.VCIs
{
    public class VCIServiceRegistry
    {
        private readonly string className;

        /// <summary>
        /// Maps each driver type to the interface list its loader last returned.
        /// </summary>
        private readonly Dictionary<VCIDriverType, List<IVehicleCommunicationInterface>> _driverLoaders;
        private readonly List<IVCIDriverLoader> _vciDriverLoaders;

        private bool _initialized;
        private IVehicleCommunicationInterface _activeVCI;

        /// <summary>
        /// The Lazy value is read at once in the static initializer, so the instance is built when
        /// the type initializes rather than on first use.
        /// </summary>
        public static VCIServiceRegistry Instance { get; private set; } = new Lazy<VCIServiceRegistry>(() => new VCIServiceRegistry()).Value;

        private VCIServiceRegistry()
        {
            className = GetType().Name;

            _vciDriverLoaders = new List<IVCIDriverLoader>();
            _driverLoaders = new Dictionary<VCIDriverType, List<IVehicleCommunicationInterface>>();
        }

        public void Initialize(string workingDir)
        {
            string methodName = "Initialize";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {
                        Name = "workingDir", Value = workingDir, Type = nameof(String)
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", className, methodName, args), LogLevel.DEBUG);
            }
            // Only the first call does anything; later calls keep the loader built from the first
            // working directory.
            if (!_initialized)
            {
                _vciDriverLoaders.Clear();
                _vciDriverLoaders.Add(new RP1210cDriverLoader(workingDir));

                _initialized = true;
                _activeVCI = null;
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", className, methodName), LogLevel.DEBUG);
        }
        public bool LoadVCIs(VCIDriverType vciDriverType)
        {
            string methodName = "LoadVCIs";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.DEBUG))
            {
                List<Argument> args = new List<Argument>
                {
                    new Argument {
                        Name = "vciDriverType", Value = vciDriverType, Type = nameof(VCIDriverType)
                    }
                };
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Entering", className, methodName, args), LogLevel.DEBUG);
            }
            bool success = false;
            // Without Initialize this throws out of the method, while failures inside the try are
            // logged and end in a false return.
            if (_initialized)
            {
                try
                {
                    IVCIDriverLoader driverLoader = _vciDriverLoaders.FirstOrDefault(o => o.DriverType == vciDriverType);
                    if (driverLoader != null)
                    {
                        if (_driverLoaders.ContainsKey(vciDriverType))
                        {
                            // The old list is dropped before Load runs, so if Load throws, the
                            // type is left with no entry.
                            _driverLoaders.Remove(vciDriverType);
                        }

                        List<IVehicleCommunicationInterface> interfaces = driverLoader.Load();
                        _driverLoaders.Add(vciDriverType, interfaces);

                        success = true;
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.DEBUG, "Exiting", className, methodName), LogLevel.DEBUG);
                    }
                    else
                    {
                        MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", className, methodName, exception: new ArgumentException($"{vciDriverType}")), LogLevel.ERROR);
                        // The catch below takes this, so an unregistered driver type makes the
                        // method return false rather than throw.
                        throw new ArgumentException($"{vciDriverType}");
                    }
                }
                catch (Exception ex)
                {
                    MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", className, methodName, exception: ex), LogLevel.ERROR);
                }
            }
            else
            {
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", className, methodName, exception: new ArgumentException($"{nameof(_initialized)} is null")), LogLevel.ERROR);
                throw new ArgumentException($"{nameof(_initialized)} is null");
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.ERROR, "Exiting", className, methodName, returnValue: new ReturnValue {
                Value = success, Type = nameof(Boolean)
            }), LogLevel.ERROR);

            return success;
        }
        public void UnloadAll()
        {
            // Only the loaders are told to unload; the stored interface lists and the active VCI
            // stay as they were.
            _vciDriverLoaders.ForEach(o => o.Unload());
        }
        public List<IVehicleCommunicationInterface> GetVehicleCommunicationInterfaces()
        {
            // Builds a new flattened list across all driver types on each call.
            return _driverLoaders.Values.SelectMany(o => o).ToList();
        }
        public void SetActiveVCI(IVehicleCommunicationInterface vehicleCommunicationInterface)
        {
            // Not checked against the loaded interfaces; null clears the active interface.
            // Only the active VCI's channels are typed: its default channel and its other channels.
            foreach (var channel in (_activeVCI?.Channels ?? Enumerable.Empty<IVCIChannel>()).Concat(new[] { _activeVCI?.DefaultChannel }).Where(c => c != null))
            {
                channel.ChannelProperties.VciChannelType = null;
            }
            _activeVCI = vehicleCommunicationInterface;
            foreach (var channel in (_activeVCI?.Channels ?? Enumerable.Empty<IVCIChannel>()).Where(c => c != null))
            {
                channel.ChannelProperties.VciChannelType = VCIChannelType.ACTIVE_MULTIPLE_CHANNEL;
            }
            // The default channel is marked after the others, so if it also appears in Channels it
            // ends up as ACTIVE_DEFAULT_CHANNEL.
            if (_activeVCI?.DefaultChannel != null)
            {
                _activeVCI.DefaultChannel.ChannelProperties.VciChannelType = VCIChannelType.ACTIVE_DEFAULT_CHANNEL;
            }
        }
        public IVehicleCommunicationInterface ActiveVCI
        {
            get { return _activeVCI; }
        }

        /// <summary>
        /// The active VCI, keyed by its name and id.
        /// </summary>
        public Dictionary<string, IVehicleCommunicationInterface> MasterVCIs =>
            (_activeVCI == null ? new IVehicleCommunicationInterface[0] : new[] { _activeVCI }).ToDictionary(VCIKey);

        /// <summary>
        /// The loaded VCIs other than the active one, keyed by their names and ids.
        /// </summary>
        public Dictionary<string, IVehicleCommunicationInterface> SecondaryVCIs =>
            GetVehicleCommunicationInterfaces().Where(o => o != _activeVCI).GroupBy(VCIKey).ToDictionary(g => g.Key, g => g.First());

        /// <summary>
        /// The key is the name, "#" and the id, so name "A" with id 3 gives "A#3" and a null
        /// VCIDetails gives "#". Two VCIs with the same name and id share a key, so SecondaryVCIs
        /// keeps only the first of each group.
        /// </summary>
        private static string VCIKey(IVehicleCommunicationInterface vci) => vci.VCIDetails?.Name + "#" + vci.VCIDetails?.Id;
    }
}
