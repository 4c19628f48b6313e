using MetadataServices.Metadata;
using System.Runtime.CompilerServices;
using Applications.Core;

namespace BaseServices.Services
{
    /// <summary>
    /// This is the base for features. Derived classes override Startup and Shutdown to do their own
    /// work.
    /// </summary>
    public class FeatureService : ObservableObject, IFeatureService, System.ComponentModel.INotifyPropertyChanged
    {
        protected IDataService _dataService;
        protected IMetadataService _metadataService;
        protected string _featureType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public FeatureService(IDataService dataService, IMetadataService metadataService)
        {
            // The services are stored as given, without a null check, for use by derived classes.
            _dataService = dataService;
            _metadataService = metadataService;
        }

        /// <summary>
        /// performs feature start-up tasks such as registering for broadcasts and enabling functions
        /// if applicable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Startup()
        {

        }

        /// <summary>
        /// performs feature shut down tasks such as de-registering broadcasts and disabling functions
        /// if applicable.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual void Shutdown()
        {            
        }
    }
}
