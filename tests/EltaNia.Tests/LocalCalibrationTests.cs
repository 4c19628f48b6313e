using System;
using System.IO;
using EltaNia.Services;
using EltaNia.Services.ECUCalibration;
using Xunit;

namespace EltaNia.Tests
{
    public class LocalCalibrationTests
    {
        // The calibration screens ask the local calibration service for a code's package in any product ("*"):
        // a copy in a product's folder of the workspace is found, with the revision its name carries.
        [Fact]
        public async System.Threading.Tasks.Task LocalCalibrationCopyOfAnyProductIsFound()
        {
            string dir = Path.Combine(Path.GetTempPath(), "elta-cal-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "P1"));
            File.WriteAllText(Path.Combine(dir, "P1", "AB12.05.zip"), "");
            var local = new SpeedECUCalibrationLocalDBService(Guid.Empty, null, null, null, dir, null, () => new DriveInfo[0]);

            var found = await local.IsLocalCalibrationCopyAvailable("*", "AB12");

            Assert.Equal(Result.ProductionCalibrationWorkspace, found.Result);
            Assert.Equal("05", found.FileRevision);
        }
    }
}
