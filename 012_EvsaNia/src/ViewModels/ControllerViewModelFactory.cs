using CommServices.Services.Comms;

namespace EvsaNia.ViewModels
{
    internal class ControllerViewModelFactory : IControllerViewModelFactory
    {
        /// <summary>
        /// The system types the connection service hands out for these families (the metadata's product
        /// categories, the keys the comm and system factories switch on); the tab switching compares these too.
        /// </summary>
        internal const string BP74E = "BP 74E", GALROTEC = "Galrotec", NORLEDOR = "Norledor", NEXUS = "Nexus", COOLANTHEATER = "Coolant Heater (PWM)", ACCESSORY_INVERTOR = "CCU2", CHARGE_CONTROL_UNIT_1 = "CCU1 (ZENVAZA)";

        /// <summary>
        /// Returns null for a null controller or for any SystemType other than the three listed, so
        /// callers must handle a null view model.
        /// </summary>
        public ISystemViewModel GetControllerViewModel(Controller controller)
        {
            ISystemViewModel controllerVM = null;

            if (controller is not null)
            {
                // Matching is exact and case-sensitive; a new system type needs its own case here.
                switch (controller.SystemType)
                {
                    case BP74E:
                        controllerVM = new BP74EViewModel();
                        break;
                    case GALROTEC:
                        controllerVM = new GalrotecViewModel();
                        break;
                    case NORLEDOR:
                        controllerVM = new NorledorViewModel();
                        break;
                }
            }

            return controllerVM;
        }
    }
}
