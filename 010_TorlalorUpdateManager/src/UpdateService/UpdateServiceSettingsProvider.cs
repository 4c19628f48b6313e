/*
 * Settings provider for the update service that keeps its values in UpdateService.settings.xml
 * inside the shared settings folder.
 */
using Torlalor.UpdateManager.Utilities;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.CompilerServices;

namespace Torlalor.UpdateManager.UpdateService
{
    public sealed class UpdateServiceSettingsProvider : CommonSettingsProvider
    {
        // Methods
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void Initialize(string name, NameValueCollection config)
        {
            // GetType returns the runtime type, so the caller's name is ignored and the provider
            // always registers as UpdateServiceSettingsProvider.
            base.Initialize(base.GetType().Name, config);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetSettingsFileName()
        {
            return Path.Combine(UpdateManagerConstants.SettingsFolder, "UpdateService.settings.xml");
        }
    }
}
