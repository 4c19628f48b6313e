/*
 * Five kinds of metadata; Configuration is the zero default.
 */
using Common.Infrastructure;
using SecurityServices;

namespace MetadataServices.Models
{
    public enum MetadataType
    {
        Configuration,
        Translation,
        System,
        Mnemonic,
        Parameter
    }
}
