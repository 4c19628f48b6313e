/*
 * Connection configurator for a target controller that offers three fixed subsystems, each with a
 * display name and a subsystem type, and preselects the first. The list is kept in a private
 * mutable collection and exposed only through a read-only wrapper, so outside code sees changes
 * but cannot add or remove entries. NorledorSubSystemViewModel pairs a name with a type, and both
 * are set only in its constructor. RunLocationChangeEventArgs carries a RunLocation for change
 * notifications.
 */
using Applications.Core;
using CommServices.Services.VCIs;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using static Common.Models.Conversions;
using Common;
using Common.Models;

namespace EvsaNia.ViewModels
{
    public class NorledorControllerConnectionConfigurator : ControllerConnectionConfigurator
    {
        #region Fields

        /// <summary>
        /// Readonly, so the wrapper built in the constructor always wraps this same instance.
        /// </summary>
        private readonly ObservableCollection<NorledorSubSystemViewModel> _subSystems =
            new ObservableCollection<NorledorSubSystemViewModel>();

        private NorledorSubSystemViewModel _selectedSystem;
        #endregion Fields

        #region Properties

        public ReadOnlyObservableCollection<NorledorSubSystemViewModel> SubSystems { get; private set; }

        public NorledorSubSystemViewModel SelectedSystem
        {
            get { return _selectedSystem; }
            set { SetPropertyValue(ref _selectedSystem, value); }
        }

        #endregion Properties

        #region Constructors

        private string _className = "NorledorControllerConnectionConfigurator";
        public NorledorControllerConnectionConfigurator(string targetControllerName) : base(targetControllerName)
        {
            ViewModelType = "NorledorControllerConnectionConfigurator";

            string _MethodName = ViewModelType;

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>
                {
                    new Argument {Name = "targetControllerName", Value = targetControllerName, Type = "string"}
                };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Entered ", _className, _MethodName, arguments), LogLevel.Debug);
            }

            // The wrapper is created before the entries are added. ReadOnlyObservableCollection
            // reflects the inner collection's contents and raises its change notifications, so the
            // three additions below are visible through SubSystems.
            SubSystems = new ReadOnlyObservableCollection<NorledorSubSystemViewModel>(_subSystems);

            // The SCM entry is kept in a local so this exact instance can be selected after it is
            // added.
            var defaultSubSystem = new NorledorSubSystemViewModel("SCM (CAN 1)", NorledorSubSystemType.SCM);
            _subSystems.Add(defaultSubSystem);
            _subSystems.Add(new NorledorSubSystemViewModel("Power Electronics & Battery (CAN 2)", NorledorSubSystemType.PowerElectronicsSystem));
            _subSystems.Add(new NorledorSubSystemViewModel("Accessories (CAN 3)", NorledorSubSystemType.Accessories));

            // SelectedSystem is the same object that is in the list, so a selector bound to both
            // finds it by reference.
            SelectedSystem = defaultSubSystem;
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Exiting ", _className, ViewModelType), LogLevel.Debug);
        }

        #endregion Constructors
    }

    public class NorledorSubSystemViewModel
    {
        #region Properties

        public NorledorSubSystemType SubSystemType { get; private set; }
        public string Name { get; private set; }
        #endregion Properties
        #region Constructors
        /// <summary>
        /// This initializer runs before the constructor body, so the class name is available to the
        /// entry log line.
        /// </summary>
        private string _className = "NorledorSubSystemViewModel";
        public NorledorSubSystemViewModel(string name, NorledorSubSystemType type)
        {
            string _MethodName = "NorledorSubSystemViewModel";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Debug))
            {
                var arguments = new List<Argument>
                {
                    new Argument {Name = "name",Value = name, Type = "string"},
                    new Argument {Name = "type", Value = type,Type = "enum"}
                };
                MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Entered ", _className, _MethodName, arguments), LogLevel.Debug);
            }

            Name = name;
            // Name and SubSystemType have private setters that only this constructor assigns, so
            // they stay fixed after construction.
            SubSystemType = type;
            MsgLogger.Instance.WriteLine(BuildLogMsg(LogLevel.Debug, "Exiting ", _className, _MethodName), LogLevel.Debug);
        }
        #endregion Constructors
    }

    /// <summary>
    /// Event data whose CurrentRunLocation is set once in the constructor and is read-only from
    /// outside.
    /// </summary>
    public class RunLocationChangeEventArgs : EventArgs
    {
        public RunLocation CurrentRunLocation { get; private set; }

        public RunLocationChangeEventArgs(RunLocation runLocation)
        {
            CurrentRunLocation = runLocation;
        }
    }
}
