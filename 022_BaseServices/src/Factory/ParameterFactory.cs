using System.Collections.Generic;
using BaseServices.Models;
using Common.Exceptions;
using MetadataServices.Models;

namespace BaseServices.Factory
{
    /// <summary>This class/factory is used to create Parameter models and keep a reference to it.</summary>
    internal class ParameterFactory
    {
        #region Member Definitions
        //The dictionary that stores the reference of the parameter created by this factory
        private readonly Dictionary<string, IParameter> parameters;
        #endregion
        /// <summary>Initializes a new instance of the <see cref="ParameterFactory"/> class.</summary>
        public ParameterFactory()
        {
            // Keyed by parameter ID, so each ID can be registered at most once per factory.
            this.parameters = new Dictionary<string, IParameter>();
        }

        /// <summary>Adds a parameter.</summary>
        /// <param name="id">The identifier.</param>
        /// <returns>A Parameter element containing the perameter defined by its id</returns>
        /// <exception cref="DiagnosticException">Exception thrown when a parameter ID is provided that already exists as registered parameter.</exception>
        public IParameter AddParameter(string id)
        {
            // A duplicate ID throws instead of returning the existing instance, so callers must
            // not add the same ID twice.
            if (this.parameters.ContainsKey(id))
                throw new DiagnosticException { ErrorCode = 9 };

            // The new parameter has only its Id set; every other property keeps its default until
            // filled in later.
            var newParam = new Parameter(new ParameterProperties { Id = id });
            this.parameters.Add(id, newParam);

            return newParam;
        }
    }
}
