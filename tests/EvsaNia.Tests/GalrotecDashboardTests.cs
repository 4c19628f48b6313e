using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Applications.Core;
using BaseServices.Models;
using BaseServices.Services.Connection;
using Common;
using CommServices.Services.Comms;
using Diagnostics.Communications;
using FendeDex.Models;
using FendeDex.Services;
using FendeDex.Services.Feature;
using Xunit;

namespace EvsaNia.Tests
{
    // GalrotecDashboardViewModel's FCCU configuration, cell voltage (FCVM), errors and diagnostics tabs one step below
    // their view models: the services that GalrotecService hands them for the dashboard's tab ids, and the calls their handlers make.
    [Collection("App")]
    public class GalrotecDashboardTests
    {
        // The Galrotec system as ControllerDashboardTests connects it, from the shipped metadata, and the service of one of its tabs;
        // the controller answers each frame through answer.
        private async Task<IGalrotecFeatureService> Tab(string tab, Func<CANMessageWrapper, CANMessageWrapper> answer)
        {
            IVehicleSystem system = await ControllerDashboardTests.ConnectListed("Galrotec", f => { var a = answer(f); return a == null ? new CANMessageWrapper[0] : new[] { a }; }, null);
            // GalrotecDashboardViewModel builds a tab per supported feature; the tab reads it through GalrotecService.GetFeatureService.
            return system.SystemService.GetFeatureService(system.SystemService.GetSupportedFeatures().Single(f => f.Id == tab).Id) as IGalrotecFeatureService;
        }

        private static CANMessageWrapper Frame(uint id, params byte[] data) => new CANMessageWrapper { Id = id, Data = data.Concat(new byte[8]).Take(8).ToArray() };

        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        // FCCConfigurationViewModel's FCCUActionsViewModel: the read button asks the radio (0xF0) for each row by its mux and the
        // answer fills the row.
        [Fact]
        public async Task FccuConfigurationReadButtonFillsEachRowFromTheRadiosAnswer()
        {
            var tab = await Tab("FCCCONFIGURATION", f => f.Id == 0xF0 && f.Data[0] == 1 ? Frame(0xF0, 1, f.Data[1], 42) : null);
            var row = (GalrotecStdRow)tab.ReadInitialState().Sections.Single().Rows.Single();
            var fcc = tab as FCCConfigurationService;
            tab.MonitoringService.Start(100);
            try
            {
                // The tab reads after its monitoring has registered the rows (a radio answer before that is not matched).
                Until(() => { fcc.ReadFCCConfiguration(new Progress<int>()); return row.ValueParameter.DisplayValue == "42"; });
            }
            finally { tab.MonitoringService.Stop(); }
        }

        // FCVMViewModel: choosing stack A1 hands the node to FCVMService, the read button starts the cell voltage and finger
        // requests to node 0xD0, and the answers fill the response rows whose DisplayValue the tab parses into CollectionOfCellVoltages.
        [Fact]
        public async Task CellVoltagesOfTheChosenStackFillTheResponseRows()
        {
            var tab = await Tab("FCVM", f => f.Id == 0xD0 && f.Data[1] == 1 ? Frame(0x410, 37) : f.Id == 0xD0 ? Frame(0x411, 1) : null);
            var fcvm = (FCVMService)tab;
            var sections = tab.ReadInitialState().Sections;
            var cells = sections.Single(s => s.ID == GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEA1A2A3).Rows[0].Parameter;
            var fingers = sections.Single(s => s.ID == GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEA1A2A3).Rows[0].Parameter;
            fcvm.SystemHydrognIDChange("A1", 1, false);
            tab.MonitoringService.Start(100);
            try
            {
                fcvm.ReadCellVoltages(0, 1, true);
                Until(() => cells.DisplayValue != null && Convert.ToDouble(cells.DisplayValue) == 37);
                Until(() => fingers.DisplayValue == "1");
            }
            finally { fcvm.ReadCellVoltages(0, 1, false); tab.MonitoringService.Stop(); }
        }

        // ErrorMainViewModel: a fault row's parameter tells the tab when its DisplayValue turns "1".
        [Fact]
        public async Task ErrorsTabSeesAFaultTurnOn()
        {
            var tab = await Tab("ERROR", f => f.Id == 0x401 ? Frame(0x401, 1) : null);
            var row = (GalrotecStdRow)tab.ReadInitialState().Sections.Single().Rows.Single();
            var changes = new ConcurrentQueue<string>();
            ((INotifyPropertyChanged)row.Parameter).PropertyChanged += (s, e) => { if (e.PropertyName == "DisplayValue") changes.Enqueue(((IParameter)s).DisplayValue); };
            tab.MonitoringService.Start(100);
            try { Until(() => changes.Contains("1")); }
            finally { tab.MonitoringService.Stop(); }
        }
    }
}
