using System;
using System.IO;
using System.Threading.Tasks;
using BaseServices.Models;
using BMSServices.Services;
using MetadataServices.Services;
using Xunit;

namespace BMSServices.Tests
{
    public class ConstantsAuditTests
    {
        [Fact]
        public async Task CalibrationParametersCarryTheStateUnderTheKeyTheCalibrationScreenReads()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "bmsc" + Guid.NewGuid().ToString("N"))).FullName;
            // The calibration screen reads parameters["ECUState"]; a missing key ends its load in the catch, with no refresh.
            var parameters = await new BMSDataService(null, new MetadataService(dir, "BMS", "BMS"), UnitGroup.UnitGroupMetric).ReadECUCalibrationParameters(ReadWriteFlags.None);
            Directory.Delete(dir, true);
            Assert.True(parameters.ContainsKey("ECUState"));
        }
    }
}
