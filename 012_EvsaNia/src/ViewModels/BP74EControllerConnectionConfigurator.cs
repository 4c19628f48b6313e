/*
 * Extends the base connection configurator so that the controller's extra connection arguments
 * also carry a DL_Channel entry taken from the network active in the injected container. The base
 * SetConnectionConfiguration sets the VCI channel and empties AdditionalArgs, then calls this
 * override. The override runs the base hook first and then writes the key. If the controller, its
 * argument map, the container or its active item is null, no key is added.
 */
using Applications.Core;
using Applications.Core.ViewModels;
using Common;
using Common.Models;
using CommServices.Services.Comms;
using CommServices.Services.VCIs;
using System;
using System.Collections.Generic;

namespace EvsaNia.ViewModels
{
    public class BP74EControllerConnectionConfigurator : ControllerConnectionConfigurator
    {
        /// <summary>
        /// Holds whatever container the constructor receives, which may be null; its ActiveItem at
        /// configuration time decides the DL_Channel value.
        /// </summary>
        public IContainerViewModel<IBP74ENetworkViewModel> Networks { get; private set; }

        private string _className = "BP74EControllerConnectionConfigurator";

        public BP74EControllerConnectionConfigurator(string controllerName, IContainerViewModel<IBP74ENetworkViewModel> networks) : base(controllerName)
        {
            ViewModelType = "BP74EControllerConnectionConfigurator";

            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, ViewModelType, new List<Argument>() { { new Argument() { Name = "controllerName", Value = controllerName, Type = "string" } } }));

            Networks = networks;

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, ViewModelType));
        }

        protected override void OnSetConnectionConfiguration(Controller controller)
        {
            string methodName = "OnSetConnectionConfiguration";
            if (MsgLogger.Instance.CanLogMsg(LogLevel.Verbose))
                MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Entered ", _className, methodName, new List<Argument>() { { new Argument() { Name = "controller", Value = controller, Type = nameof(Controller) } } }));

            base.OnSetConnectionConfiguration(controller);

            // Each link in the chain is checked, so a missing network selection leaves the map
            // without DL_Channel rather than throwing.
            if (controller is not null && controller.AdditionalArgs is not null && Networks is not null && Networks.ActiveItem is not null)
            {
                // Removing the key first keeps Add from failing when the key is already present,
                // for example if this hook runs without the base clearing the map.
                controller.AdditionalArgs.Remove(BP74EControllerAdditionalsArgs.DLChannel);
                // The stored value is the text form of the active item's Network, not the item
                // itself.
                controller.AdditionalArgs.Add(BP74EControllerAdditionalsArgs.DLChannel, Networks.ActiveItem.Network.ToString());
            }

            MsgLogger.Instance.WriteLine(Conversions.BuildLogMsg(LogLevel.Verbose, "Exiting ", _className, ViewModelType));
        }
    }

    public class BP74EControllerAdditionalsArgs
    {
        public const string DLChannel = "DL_Channel";
    }
}
