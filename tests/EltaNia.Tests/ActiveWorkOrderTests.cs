using System.Collections.Generic;
using System.Linq;
using BaseServices.Services;
using BaseServices.Services.Connection;
using CommServices.Models;
using CommServices.Services.Comms;
using EltaNia.Services;
using MetadataServices.Models;
using MetadataServices.Services;
using Xunit;

namespace EltaNia.Tests
{
    public class ActiveWorkOrderTests
    {
        // A work order stored as the dashboard creates it (the service's own properties, the technician's
        // form left as it opens) is listed again for the connected system, as its active work order.
        [Fact]
        public void NewWorkOrderIsListedAgainAsTheActiveOne()
        {
            using (var sim = new SimSystem())
            {
                var system = new Vehicle(new Controller { SystemType = "ZENVAZA", SystemId = "ZENVAZA", CommType = CommType.SIM });
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                orders.GetWorkOrders(system, true);
                var order = orders.BuildNewWorkOrderProperties();
                orders.DBService.AddWorkOrderRecordToDB(order);   // CreateNewWorkOrder's first step

                Assert.Equal(WorkOrderDBConstants.ActiveWorkOrderStatus, orders.GetWorkOrders(system, true).Single(o => o.WOID == order.WOID).WOStatus);
            }
        }

        private sealed class Vehicle : IVehicleSystem
        {
            public Vehicle(Controller controller) { Controller = controller; }
            public string Id => "ZENVAZA";
            public string Title => "ZENVAZA";
            public string Description => "";
            public string ProductType => "";
            public Controller Controller { get; }
            public ISystemService SystemService => null;
            public bool IsSystemPrimary => true;
            public int ConnectionPriority => 0;
            public bool IsActive() => true;
            public List<IVehicleSystem> Children { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> Parents { get; } = new List<IVehicleSystem>();
            public List<IVehicleSystem> SubSystems { get; } = new List<IVehicleSystem>();
            public bool IsHidden => false;
            public bool IsSystemRecoverySupported => false;
            public string SystemRecoverableOn => "";
            public object Clone() => MemberwiseClone();
        }
    }
}
