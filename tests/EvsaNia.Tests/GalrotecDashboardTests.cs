using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SQLite;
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
using MetadataServices.Metadata;
using Newtonsoft.Json;
using Xunit;

namespace EvsaNia.Tests
{
    // GalrotecDashboardViewModel's FCCU configuration, cell voltage (FCVM), errors and diagnostics tabs one step below
    // their view models: the services that GalrotecService hands them for the dashboard's tab ids, and the calls their handlers make.
    [Collection("App")]
    public class GalrotecDashboardTests
    {
        // The Galrotec system as ControllerDashboardTests connects it, with one tab's feature (sections of rows on parameter ids)
        // and its parameters (id, CAN id, mux or -1); the controller answers each frame through answer.
        private async Task<IGalrotecFeatureService> Tab(string tab, object[] sections, Func<CANMessageWrapper, CANMessageWrapper> answer, params (string Id, uint CanId, int Mux)[] parameters)
        {
            IVehicleSystem system = await ControllerDashboardTests.ConnectListed("Galrotec", f => { var a = answer(f); return a == null ? new CANMessageWrapper[0] : new[] { a }; }, null);
            var metadata = (SystemMetadataService)system.SystemService.CommService.MetadataService.SystemMetadata;
            void Row(string sql, string id, object json) => metadata.ExecuteQuery(sql, new SQLiteParameter("@p0", id), new SQLiteParameter("@p1", json as string ?? JsonConvert.SerializeObject(json)));
            Row(ControllerDashboardTests.Product, "Galrotec", new { Id = "Galrotec", SupportedFeatures = new[] { tab } });
            Row(ControllerDashboardTests.Feature, tab, new { Id = tab, Mnemonic = tab, Sections = sections });
            foreach (var p in parameters)
                Row(ControllerDashboardTests.Parameter, p.Id, new { p.Id, CANId = p.CanId, StartBit = 16, BitLength = 8, ScalarMultiplier = 1, Offset = 0, ByteOrder = "MSB", DataType = "DOUBLE", Min = 0, Max = 1000,
                    Mux = p.Mux < 0 ? new object[0] : new object[] { new { Index = 1, Value = p.Mux } } });
            // GalrotecDashboardViewModel builds a tab per supported feature; the tab reads it through GalrotecService.GetFeatureService.
            return system.SystemService.GetFeatureService(system.SystemService.GetSupportedFeatures().Single().Id) as IGalrotecFeatureService;
        }

        private static object Section(string id, string rowType, params string[] parameterIds) => new { Id = id, Mnemonic = id,
            Rows = parameterIds.Select(p => new { RowType = rowType, Row = JsonConvert.SerializeObject(new { ParameterID = p, ValueParamID = p, ButtonParamID = p, RowType = rowType }) }) };

        private static CANMessageWrapper Frame(uint id, params byte[] data) => new CANMessageWrapper { Id = id, Data = data.Concat(new byte[8]).Take(8).ToArray() };

        private static void Until(Func<bool> condition)
        {
            for (int i = 0; i < 60 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        // FCCConfigurationViewModel's FCCUActionsViewModel: the read button asks the radio (0xF0) for each row by its mux and the
        // answer fills the row.
        [Fact]
        public async Task FccuConfigurationReadButtonFillsEachRowFromTheRadiosAnswer()
        {
            var tab = await Tab("FCCCONFIGURATION", new[] { Section("FCCDATA1", "NameValueStatus", "Gain") },
                f => f.Id == 0xF0 && f.Data[0] == 1 ? Frame(0xF0, 1, f.Data[1], 42) : null, ("Gain", 0xF0, 7));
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
            var tab = await Tab("FCVM", new[] { Section(GalrotecDBConstants.EFCVMCELLVOTAGEVALUESA1, "Header", "Cell1"),
                Section(GalrotecDBConstants.EFCVMCELLVOLTAGESRESPONSEA1A2A3, "Header", "Cell1"), Section(GalrotecDBConstants.EFCVMFINGERSTATUSRESPONSEA1A2A3, "Header", "Finger1") },
                f => f.Id == 0xD0 && f.Data[1] == 1 ? Frame(0x400, 0, 0, 37) : f.Id == 0xD0 ? Frame(0x401, 0, 0, 1) : null, ("Cell1", 0x400, -1), ("Finger1", 0x401, -1));
            var fcvm = (FCVMService)tab;
            var sections = tab.ReadInitialState().Sections;
            fcvm.SystemHydrognIDChange("A1", 1, false);
            tab.MonitoringService.Start(100);
            try
            {
                fcvm.ReadCellVoltages(0, 1, true);
                Until(() => sections[1].Rows[0].Parameter.DisplayValue != null && Convert.ToDouble(sections[1].Rows[0].Parameter.DisplayValue) == 37);
                Until(() => sections[2].Rows[0].Parameter.DisplayValue == "1");
            }
            finally { fcvm.ReadCellVoltages(0, 1, false); tab.MonitoringService.Stop(); }
        }

        // ErrorMainViewModel: a fault row's parameter tells the tab when its DisplayValue turns "1".
        [Fact]
        public async Task ErrorsTabSeesAFaultTurnOn()
        {
            var tab = await Tab("ERROR", new[] { Section("FCCFAULT", "NameStatus", "Fault1") }, f => f.Id == 0x500 ? Frame(0x500, 0, 0, 1) : null, ("Fault1", 0x500, -1));
            var row = (GalrotecStdRow)tab.ReadInitialState().Sections.Single().Rows.Single();
            var changes = new ConcurrentQueue<string>();
            ((INotifyPropertyChanged)row.Parameter).PropertyChanged += (s, e) => { if (e.PropertyName == "DisplayValue") changes.Enqueue(((IParameter)s).DisplayValue); };
            tab.MonitoringService.Start(100);
            try { Until(() => changes.Contains("1")); }
            finally { tab.MonitoringService.Stop(); }
        }
    }
}
