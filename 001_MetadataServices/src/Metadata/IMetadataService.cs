/*
 * Exposes a product id plus two translation lookups and one system metadata lookup, all read-only.
 */
namespace MetadataServices.Metadata
{
    public interface IMetadataService
    {
        string ProductId { get; }
        ITranslationMetadataService TranslationMetadata { get; }
        ITranslationMetadataService UnitTranslationMetadata { get; }
        ISystemMetadataService SystemMetadata { get; }
    }
}
