using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EltaNia.Models.Workorder;
using EltaNia.Services;
using MetadataServices.Services;
using Xunit;

namespace EltaNia.Tests
{
    [Collection("adapter")]   // the application-data folder its captures set is process-wide, as is the adapter
    public class WorkorderTests
    {
        [Fact]
        public void WorkOrderIsCreatedWithAnImageOfTheSystem()
        {
            // Two parameters the system does not answer: each is read in a chunk of its own.
            using (var sim = new SimSystem(SimSystem.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}"),
                SimSystem.Parameter("UNANSWERED_1", "UINT8"), SimSystem.Parameter("UNANSWERED_2", "UINT8")))
            {
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments(), CancellationToken.None, out var failed));
                Assert.Equal(2, failed.FailedToReadParams?.Count);   // both are listed in the failed-parameters dialog

                Assert.Equal(order.WOID, orders.GetWorkOrders(null).Single().WOID);
                Assert.Equal(image.IName, orders.GetImages(order).Single().IName);
                var nodes = orders.ImageServices.GetImageNodesData(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData) + "\\ZenvivanScm WO_Photo Files\\" + image.IName, new List<string> { "Parameters", "DTCs" });
                Assert.Contains("<P ID=\"COOLANT_TEMP\" T=\"UINT8\" V=\"90\" />", nodes["Parameters"].OuterXml);   // with its value, as the simulator reads it back
                Assert.Contains("CODE=\"1A2B\"", nodes["DTCs"].OuterXml);   // in hex, as the sim reads an image back

                var again = orders.BuildNewImageProperties(order);
                again.IName = image.IName;   // the same name again
                Assert.Contains("already exists", Assert.Throws<Common.Exceptions.DiagnosticException>(() => orders.CreateNewImage(order, again, new ImageInputArguments(), CancellationToken.None)).ErrorDesc);   // not a second image over the first one's file
            }
        }

        // As the work-order screen starts a capture: the technician fills in the work order and names the image (the file
        // name stays the default); the user's application data and the tool id are set at start.
        internal static Common.Models.WorkOrderImage NewImage(SimSystem sim, WorkorderService orders, out Common.Models.WorkOrder order)
        {
            var workOrder = orders.BuildNewWorkOrderProperties();
            foreach (var field in typeof(Common.Models.WorkOrder).GetProperties().Where(f => f.PropertyType == typeof(string) && f.GetValue(workOrder) == null))
                field.SetValue(workOrder, "-");
            order = workOrder;
            var image = orders.BuildNewImageProperties(workOrder);
            image.IName = "Image_" + System.Guid.NewGuid().ToString("N");
            System.Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", sim.Dir);
            BaseServices.AppSettingsHandler.Instance.SetAppConfiguration(new BaseServices.Models.AppConfiguration { ToolID = new byte[] { 0, 7 } });
            return image;
        }

        // A controller whose faults carry no freeze frame, and whose faults are cleared after the first capture.
        private sealed class NoFramesData : SimDataService
        {
            public bool Cleared;
            public NoFramesData(SimSystem sim) : base(sim.Comm, sim.Metadata) { }
            public override List<BaseServices.Models.DTCFreezeFrameRecord> ReadFFData(Common.Models.DTCValue dtc) => new List<BaseServices.Models.DTCFreezeFrameRecord>();
            public override List<Common.Models.DTCValue> ReadDTCs(byte statusMask) => Cleared ? new List<Common.Models.DTCValue>() : base.ReadDTCs(statusMask);
        }

        // CreateNewImage: the failed-faults dialog and its report list the faults of this capture only, and so does the image
        // file (the work-order screen passes one ImageInputArguments to every capture of a connection).
        [Fact]
        public void ImageOfAClearedSystemListsNoFaultOfTheImageBefore()
        {
            using (var sim = new SimSystem())
            {
                var data = new NoFramesData(sim);
                var orders = new WorkorderService(data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                var args = new ImageInputArguments();
                Assert.True(orders.CreateNewWorkOrder(order, image, args, CancellationToken.None, out var failed));
                Assert.Equal("P1A2B", failed.FFFailedDTC?.Values.Single().Id);

                data.Cleared = true;
                var second = orders.BuildNewImageProperties(order);
                second.IName = "Image_" + System.Guid.NewGuid().ToString("N");
                Assert.Null(orders.CreateNewImage(order, second, args, CancellationToken.None).FFFailedDTC);
                Assert.DoesNotContain("1A2B", File.ReadAllText(orders.GetImageFilePath(second.IName)));
            }
        }

        // Cancel in the progress dialog, then a new image: its progress ends at the dialog's maximum, each parameter
        // written counted once.
        [Fact]
        public void ImageAfterACancelledCaptureReportsItsProgressOnce()
        {
            using (var sim = new SimSystem(SimSystem.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")))
            {
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                var cancel = new CancellationTokenSource();
                double last = 0;
                int testThread = Thread.CurrentThread.ManagedThreadId;
                orders.ImageCreationStatus += (s, e) => { last = e.Progress; if (Thread.CurrentThread.ManagedThreadId != testThread) cancel.Cancel(); };   // Cancel while the image is written
                Assert.ThrowsAny<System.OperationCanceledException>(() => orders.CreateNewWorkOrder(order, image, new ImageInputArguments(), cancel.Token, out _));

                cancel = new CancellationTokenSource();
                var second = orders.BuildNewImageProperties(order);
                second.IName = "Image_" + System.Guid.NewGuid().ToString("N");
                testThread = -1;   // no cancel this time
                orders.CreateNewImage(order, second, new ImageInputArguments(), CancellationToken.None);
                Assert.Equal(orders.PrepareForWOCreation(), last, 6);   // the dialog's maximum
            }
        }

        // An image whose file cannot be written (its name holds a slash): the capture reports the failure to the screen.
        [Fact]
        public void ImageThatCannotBeWrittenReportsTheFailure()
        {
            using (var sim = new SimSystem(SimSystem.Feature("DTCs", "{\"Id\":\"DTCs\",\"StatusMask\":255,\"DTC\":[],\"DTCStatus\":[]}")))
            {
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments(), CancellationToken.None, out _));
                var second = orders.BuildNewImageProperties(order);
                second.IName = "Axle 1/2 " + System.Guid.NewGuid().ToString("N");
                Assert.ThrowsAny<IOException>(() => orders.CreateNewImage(order, second, new ImageInputArguments(), CancellationToken.None));
            }
        }

        // Connect to a saved image: an image whose name has a dot is unpacked for the simulator too, under the name it
        // is read back by.
        [Fact]
        public void ImageNamedWithADotIsUnpackedForTheSimulator()
        {
            using (var sim = new SimSystem())
            {
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                image.IName += " v1.5";   // as the technician names it
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments(), CancellationToken.None, out _));
                Assert.Contains("<P ID=\"COOLANT_TEMP\" T=\"UINT8\" V=\"90\" />", File.ReadAllText(orders.GetImageFilePath(image.IName)));
            }
        }

        // Export a template: one whose name has a dot is exported too.
        [Fact]
        public void TemplateNamedWithADotIsExported()
        {
            using (var sim = new SimSystem())
            {
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments { ImageVersion = "1.0.0", SystemTag = "Simulator" }, CancellationToken.None, out _));
                var template = orders.BuildNewTemplateProperties(image);
                template.TName = "Template_" + System.Guid.NewGuid().ToString("N") + " v1.5";   // as the technician names it
                Assert.True(orders.CreateTemplate(template, image, "1"));
                Assert.True(orders.ExportTemplate(sim.Dir + "\\" + template.TName + ".adt", template, "1"));
            }
        }

        [Fact]
        public void ImageConvertedToTemplateIsSentBackToTheSystem()
        {
            // MAX_SPEED sits four levels down the FnP tree (a feature's sub feature's sub feature), COOLANT_TEMP is a feature three levels down.
            using (var sim = new SimSystem(SimSystem.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"IDLE_SHUTDOWN\",\"ENGINE_HOURS\",\"VEHICLE_DISTANCE\",\"MAX_SPEED\",\"COOLANT_TEMP\"],\"Elements\":[{\"DID\":\"IDLE_SHUTDOWN\",\"Feature\":true,\"ChildElements\":[{\"DID\":\"ENGINE_HOURS\",\"Feature\":true,"
                + "\"ChildElements\":[{\"DID\":\"COOLANT_TEMP\",\"Feature\":true,\"Adjustable\":true},{\"DID\":\"VEHICLE_DISTANCE\",\"Feature\":true,\"ChildElements\":[{\"DID\":\"MAX_SPEED\",\"Adjustable\":true}]}]}]}]}"),
                SimSystem.Parameter("IDLE_SHUTDOWN", "UINT8"), SimSystem.Parameter("ENGINE_HOURS", "UINT32"), SimSystem.Parameter("VEHICLE_DISTANCE", "UINT32"), SimSystem.Parameter("COOLANT_TEMP", "UINT8", ",\"IncludeInTemplate\":true"),
                SimSystem.Parameter("MAX_SPEED", "UINT8", ",\"Max\":120,\"IncludeInTemplate\":true")))
            {
                var orders = new WorkorderService(sim.Data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                image.IFileName = image.IName;   // the file named as the image (temporary files are named by it)
                // The arguments WorkOrderDashboardViewModel builds for a controller in demo mode (writable, as CanWrite is by default).
                var arguments = new ImageInputArguments { ImageVersion = "1.0.0", SystemTag = "Simulator", ToolInstance = "01" };
                Assert.True(orders.CreateNewWorkOrder(order, image, arguments, CancellationToken.None, out _));

                var template = orders.BuildNewTemplateProperties(image);
                template.TName = "Template_" + System.Guid.NewGuid().ToString("N");   // the name the technician gives
                Assert.True(orders.CreateTemplate(template, image, "1"));
                var saved = orders.TemplateServices.ReadTemplate(template);
                Assert.Equal(("90", "90"), (saved["MAX_SPEED"].ToString(), saved["COOLANT_TEMP"].ToString()));
                Assert.Equal(new[] { "COOLANT_TEMP", "MAX_SPEED" }, saved.Keys.OrderBy(k => k));   // only the parameters marked for templates

                sim.Data.Write(new System.Collections.Generic.Dictionary<string, object> { ["MAX_SPEED"] = "80" }, BaseServices.Models.ReadWriteFlags.ForceDestinationWrite);   // changed since
                Assert.Equal(Common.ErrorCodes.SUCCESS, orders.TransferTemplateToSCM(template, out var failed));
                Assert.Empty(failed);
                Assert.Equal("90", sim.Comm.Read("MAX_SPEED").Value.ToString());
            }
        }

        // Transfer a template: an enumeration the controller already holds at the template's value is left out of the write.
        [Fact]
        public void TemplateEnumerationAlreadyHeldIsNotWrittenAgain()
        {
            using (var sim = new SimSystem(SimSystem.Feature("FNP", "{\"Id\":\"FNP\",\"Parameters\":[\"IDLE_SHUTDOWN\"],\"Elements\":[{\"DID\":\"IDLE_SHUTDOWN\",\"Feature\":true,\"Adjustable\":true}]}"),
                SimSystem.Parameter("IDLE_SHUTDOWN", "ENUMERATION", ",\"Enumerations\":[{\"Key\":0,\"Mnemonic\":\"Off\"},{\"Key\":1,\"Mnemonic\":\"On\"}],\"IncludeInTemplate\":true")))
            {
                var data = new WriteRecordingData(sim);
                var orders = new WorkorderService(data, sim.Metadata) { DBService = new WorkOrderDBService(sim.Dir) };
                var image = NewImage(sim, orders, out var order);
                image.IFileName = image.IName;
                Assert.True(orders.CreateNewWorkOrder(order, image, new ImageInputArguments { ImageVersion = "1.0.0", SystemTag = "Simulator", ToolInstance = "01" }, CancellationToken.None, out _));
                var template = orders.BuildNewTemplateProperties(image);
                template.TName = "Template_" + System.Guid.NewGuid().ToString("N");
                Assert.True(orders.CreateTemplate(template, image, "1"));

                orders.TransferTemplateToSCM(template, out _);
                Assert.DoesNotContain("IDLE_SHUTDOWN", data.Written);
            }
        }

        private sealed class WriteRecordingData : SimDataService
        {
            public readonly List<string> Written = new List<string>();
            public WriteRecordingData(SimSystem sim) : base(sim.Comm, sim.Metadata) { }
            public override List<string> Write(Dictionary<string, object> values, BaseServices.Models.ReadWriteFlags flags)
            {
                Written.AddRange(values.Keys);
                return base.Write(values, flags);
            }
        }
    }
}
