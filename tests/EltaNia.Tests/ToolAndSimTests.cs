using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommServices.Services;
using CommServices.Services.Comms;
using EltaNia.Services;
using EltaNia.Services.Comms;
using Xunit;

namespace EltaNia.Tests
{
    public class ToolAndSimTests
    {
        [Fact]
        public void RoutineIsLookedUpByIdWithItsArguments()
        {
            using (var sim = new SimSystem(SimSystem.Sql("INSERT INTO Routines (ID, Metadata) VALUES (@p0, @p1)", "OtherRoutine", "{\"Id\":\"OtherRoutine\"}")))
            {
                var comm = new ZenvivanUDSSimCommsService(sim.Dir, new List<ICommsConfiguration>());
                comm.SetMetadataService(sim.Metadata);
                var routine = comm.GetRoutineProperties("StartRoutine");
                Assert.Equal(new[] { "SID", "START", "RID" }, routine.InputArgs.Select(a => a.Id));
                Assert.Equal("STATUS", routine.OutputArgs[1].Properties.Id);
                Assert.Equal("OtherRoutine", comm.GetRoutineProperties("OtherRoutine").Id);
                Assert.Null(comm.GetRoutineProperties("NoSuchRoutine' OR '1'='1"));
            }
        }

        [Fact]
        public async Task ToolLogsAreCollectedByTheScript()
        {
            using (var sim = new SimSystem())
            {
                string script = Path.Combine(sim.Dir, "collect.sh");
                File.WriteAllText(script, "#!/bin/sh\necho log > \"$1/$2.txt\"\n[ \"$2\" != fail ]\n");
                Process.Start("chmod", "+x " + script).WaitForExit();
                var logs = new ToolDiagnosticLogService();
                Assert.True(await logs.CollectLogsAsync(script, sim.Dir, "tool.zip"));
                Assert.Equal("log\n", File.ReadAllText(Path.Combine(sim.Dir, "tool.txt")));
                Assert.False(await logs.CollectLogsAsync(script, sim.Dir, "fail.zip"));
            }
        }

        [Fact]
        public void FlashBlockOrderIsReadFromAnIndexTableInTheUpperAddressHalf()
        {
            // Index table at 0x80000000 names the block at 0x80001000 first, then the table's own block.
            string file = Path.GetTempFileName();
            File.WriteAllLines(file, new[] { "<TargetAdd>80000000</TargetAdd>", ":02000004800000",
                ":20000000000000008000000800000000000000008000100080000000000000000000000000", ":041000001122334400", ":00000001FF" });
            var reader = new EltaNia.Services.ECUFlashServices.FlashFileReaders.TELMERIOFlashFileReader();
            Assert.True(reader.LoadFile(file));
            File.Delete(file);
            Assert.Equal(new[] { 1, 0, 0, 0 }, reader.GetFlashBlockOrder());
        }
    }
}
