using System;
using System.IO;
using System.Linq;
using BaseServices.Models;
using Common;
using BaseServices.Services.Connection;
using CommServices.Services.VCIs;
using EvsaNia.Common;
using MetadataServices.Models;
using VelriVex;
using Xunit;

namespace EvsaNia.Tests
{
    // Choosing the adapter one step below DatalinkAdapterSelectionViewModel / GeneralSettingsViewModel,
    // and ConnectionViewModel.LoadVCIList reading the choice back at the next start.
    [Collection("App")]
    public class AdapterSelectionTests
    {
        [Fact]
        public void ChosenAdapterIsSavedAndActiveAgainAtTheNextStart()
        {
            string dir = Path.Combine(Path.GetTempPath(), "evsania-adapter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);
            IConnectionService connection = DiagnosticAPIs.Instance.ConnectionService;
            // An earlier choice, of an adapter since removed, is changed below.
            GlobalData.UserPreferences.AddOrUpdatePreference("SelectedAdapter", "removed adapter");
            DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences);

            // The dialog's OK (or Apply in the settings): AdapterVM.PreferredVCI sets the active adapter, the description is the preference.
            IVehicleCommunicationInterface chosen = connection.GetInstalledVCIs().Last();
            connection.SetActiveVCI(chosen);
            GlobalData.UserPreferences.AddOrUpdatePreference("SelectedAdapter", chosen.VCIDetails.Description);
            // App.OnExit stores the preferences; the next start reads them and no adapter is active yet.
            Assert.True(DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences));
            connection.SetActiveVCI(null);
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);

            // LoadVCIList: the installed adapter whose description was saved becomes the active one.
            Assert.True(GlobalData.UserPreferences.Preferences.TryGetValue("SelectedAdapter", out Preference saved));
            IVehicleCommunicationInterface preferred = connection.GetInstalledVCIs().LastOrDefault(vci => vci.VCIDetails.Description.Equals(saved.Value));
            connection.SetActiveVCI(preferred);
            Assert.Equal(chosen.VCIDetails.Description, VCIServiceRegistry.Instance.ActiveVCI?.VCIDetails.Description);
            Assert.Equal(VCIChannelType.ACTIVE_DEFAULT_CHANNEL, VCIServiceRegistry.Instance.ActiveVCI.DefaultChannel.ChannelProperties.VciChannelType);
        }
    }
}
