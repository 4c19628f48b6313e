using System.Threading.Tasks;
using BaseServices.Models;
using Xunit;

namespace CyvoDex.Tests
{
    public class MscmCalibrationParametersTests
    {
        [Fact]
        public async Task CalibrationParametersGiveTheRunLocationUnderTheKeyTheCalibrationScreenReads()
        {
            using (var mscm = new MscmSystem())
            {
                // The calibration service hands these on; the screen converts parameters["ECUState"] ("Bootloader"/"Application") to a run location.
                Assert.Equal("Application", (await mscm.Data.ReadECUCalibrationParameters(ReadWriteFlags.None))["ECUState"]);
            }
        }
    }
}
