/*
 * Metadata error categories; Unknown, being first, is the zero default.
 */
namespace MetadataServices.Models
{
    public enum MetadataErrorCodes
    {
        Unknown,
        InvalidMnemonic,
        APINotImplemented,
        FeatureNotSupported,
        MetadataNotPopulated,
        FailedToLoadMetadata
    }
}
