/*
 * Keeps one progress message for each firmware update target: storage, the bootloader, seven
 * numbered PMU slots and two XMC controllers. Each property is a plain wrapper over its own
 * private field, and no property depends on another. The setters only store the reference they are
 * given. The class itself raises no change notification from them, so anything showing these
 * values must read the property again to see a new message.
 */
using Applications.Core;
using Applications.Core.DataModel;

namespace BraviMex.Models
{
    /// <summary>
    /// Derives from ObservableObject, but every property below is a plain get and set over a field.
    /// </summary>
    public class BMCFWUpdateStatus : ObservableObject
    {
        private ProgressMessage _storage;
        public ProgressMessage Storage
        {
            get => _storage;
            set
            {
                _storage = value; 
            }
        }
        private ProgressMessage _bootloader;
        /// <summary>
        /// Exposed as BOOT while the backing field is named _bootloader, so code that binds by name
        /// must use BOOT.
        /// </summary>
        public ProgressMessage BOOT
        {
            get => _bootloader;
            set
            {
                _bootloader = value;
            }
        }
        /// <summary>
        /// PMU1 to PMU7 are separate slots of the same shape, each with its own field.
        /// </summary>
        private ProgressMessage _pmu1;
        public ProgressMessage PMU1
        {
            get => _pmu1;
            set
            {
                _pmu1 = value;
            }
        }
        private ProgressMessage _pmu2;
        public ProgressMessage PMU2
        {
            get => _pmu2;
            set
            {
                _pmu2 = value;
            }
        }
        private ProgressMessage _pmu3;
        public ProgressMessage PMU3
        {
            get => _pmu3;
            set
            {
                _pmu3 = value;
            }
        }

        private ProgressMessage _pmu4;
        public ProgressMessage PMU4
        {
            get => _pmu4;
            set
            {
                _pmu4 = value;
            }
        }

        private ProgressMessage _pmu5;
        public ProgressMessage PMU5
        {
            get => _pmu5;
            set
            {
                _pmu5 = value;
            }
        }
        private ProgressMessage _pmu6;
        public ProgressMessage PMU6
        {
            get => _pmu6;
            set
            {
                _pmu6 = value;
            }
        }
        private ProgressMessage _pmu7;
        public ProgressMessage PMU7
        {
            get => _pmu7;
            set
            {
                _pmu7 = value;
            }
        }
        /// <summary>
        /// XMC4400 and XMC1404 follow the same pattern as the PMU slots.
        /// </summary>
        private ProgressMessage _xMC4400;
        public ProgressMessage XMC4400
        {
            get => _xMC4400;
            set
            {
                _xMC4400 = value;
            }
        }

        private ProgressMessage _xMC1404;
        public ProgressMessage XMC1404
        {
            get => _xMC1404;
            set
            {
                _xMC1404 = value;
            }
        }

    }
}
