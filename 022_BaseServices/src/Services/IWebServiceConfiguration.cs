using System;

namespace BaseServices.Services
{
    /// <summary>
    /// Provides web service configuraion
    /// </summary>
    public interface IWebServiceConfiguration
    {
        /// <summary>
        /// The type of IWebServiceConfiguration
        /// </summary>
        Guid Type { get; }
    }
}
