using BaseServices.Models;

namespace BaseServices.Factory
{
    public interface IFactoryProvider
    {
        /// <summary>
        /// System, metadata, feature and comm factories are read-only and live as long as the
        /// provider.
        /// </summary>
        ISystemFactory SystemFactory { get; }
        IMetadataFactory MetadataFactory { get; }
        IFeatureFactory FeatureFactory { get; }
        ICommFactory CommFactory { get; }

        // ECU Flash and Offline Feature factories are per connected system lifecycle, so they can be created on demand (when needed).
        IEcuFlashFactory ECUFlashFactory { get; set; }
        /// <summary>
        /// Read-only here, unlike the flash factory, which callers may replace per connected
        /// system.
        /// </summary>
        IOfflineFeatureFactory OfflineFeatureFactory { get; }
    }
}
