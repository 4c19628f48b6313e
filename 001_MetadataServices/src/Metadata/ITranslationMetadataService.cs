/*
 * Translation lookup contract: Load takes a language code, and Get turns a mnemonic into a string.
 */
using Common;

namespace MetadataServices.Metadata
{
    public interface ITranslationMetadataService
    {
        void Load(LanguageCode code);

        /// <summary>
        /// Omitting the target reads from Current.
        /// </summary>
        string Get(string mnemonic, TargetMetadataType targetMetadata = TargetMetadataType.Current);
    }
}
