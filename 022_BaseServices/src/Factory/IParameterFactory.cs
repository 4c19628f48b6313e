/*
 * Declares an internal contract that creates and returns a parameter for a given id.
 */
using BaseServices.Models;
using MetadataServices.Models;

namespace BaseServices.Factory
{
    internal interface IParameterFactory
    {
        IParameter AddParameter(string id);
    }
}
