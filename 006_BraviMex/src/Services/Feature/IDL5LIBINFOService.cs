/*
 * Reads and writes the serial number of a node given by its byte id.
 */
using BaseServices.Models;

namespace BraviMex.Services.Feature
{
    public interface IDL5LIBINFOService : IBP74EFeatureService
    {
        IParameter ReadSerialNumber(byte node);

        bool WriteSerialNumber(byte node, object value);
    }
}
