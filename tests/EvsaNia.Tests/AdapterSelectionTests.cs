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
    // Choosing the adapter one step below DatalinkAdapterSelectionViewModel / GeneralSettingsViewModel, and the start that
    // reads the choice back for ConnectionViewModel.LoadVCIList (a WPF view model, whose matching does not run here).
    [Collection("App")]
    public class AdapterSelectionTests
    {
        [Fact]
        public void ChosenAdapterIsSavedAndReadBackByTheNextStart()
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
            // App.OnExit stores the preferences; the next start reads them.
            Assert.True(DiagnosticAPIs.Instance.UserMetadataService.AddOrUpdateUserPreferences(GlobalData.UserPreferences));
            GlobalData.UserPreferences = null;
            StartupServices.Initialize(dir, dir, ReleaseEnvironment.Production);

            Assert.True(GlobalData.UserPreferences.Preferences.TryGetValue("SelectedAdapter", out Preference saved));
            Assert.Equal(chosen.VCIDetails.Description, saved.Value);
        }
    }
}
