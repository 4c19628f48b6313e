using System.Collections.Generic;
using System.Runtime.CompilerServices;



namespace CommServices.Services
{
    /// <summary>
    /// Supporting class to allow for establishing a consumer-producer relationship between the
    /// CommsLibrary classes and the Device Profile Viewer presenters depending on the communication
    /// mechanism parameters within a device driver.
    /// </summary>
    public class CommsConfiguration : ICommsConfiguration
    {
        /// <summary>
        /// The dictionary is stored by reference, not copied, so later changes by the caller are
        /// visible here. A null dictionary is accepted and kept as null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommsConfiguration( CommsConfigurationType configurationType, Dictionary<string, object> configurationValues )
        {
            this.ConfigurationType = configurationType;
            this.ConfigurationValues = configurationValues;
        }
        /// <summary>
        /// Gets the type of the configuration.
        /// </summary>
        /// <value>
        /// The type of the configuration.
        /// </value>
        public CommsConfigurationType ConfigurationType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }

        /// <summary>
        /// Holds the raw settings for the chosen configuration type; keys and value types are not
        /// checked here.
        /// </summary>
        public Dictionary<string, object> ConfigurationValues
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get; [MethodImpl(MethodImplOptions.NoInlining)] private set;
        }
    }
}
