using System.Collections.Generic;

namespace CommServices.Services
{
    /// <summary>
    /// This interface provides all the configurations required for connecting or communicating with the vehicle
    /// system using any communication protocol type. In case of communication type specific configuration add
    /// that configuration using the CustomConfiguration type.
    /// </summary>
    public interface ICommsConfiguration
    {
        CommsConfigurationType ConfigurationType { get; }

        /// <summary>
        /// Values are untyped objects, so each consumer has to cast them to the type it expects for
        /// a given key.
        /// </summary>
        Dictionary<string, object> ConfigurationValues { get; }
    }
}
