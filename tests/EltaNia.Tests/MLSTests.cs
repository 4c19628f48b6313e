using System.Collections.Generic;
using Common;
using EltaNia.Services.MLS;
using Xunit;

namespace EltaNia.Tests
{
    public class MLSTests
    {
        [Fact]
        public void LockedVehicleDomainBlocksControllerWrites()
        {
            using (var sim = new SimSystem())
            {
                var mls = new ZenvivanMLSService(sim.Data, sim.Metadata);
                var updated = new List<SecurityDomain>();
                mls.MLSDomainStateUpdated += (s, e) => updated.Add(e.UpdatedPasswordType);
                Assert.True(sim.Data.AccessTo(SecurityDomain.Controller));
                Assert.False(sim.Data.CheckWriteRules("MAX_SPEED").IsBlocking);

                sim.Data.EnabledPasswords.Add(SecurityDomain.Vehicle);
                sim.Data.RefreshSupportedEnabledPasswordOnConnection();
                Assert.Equal(SecurityDomain.Vehicle, Assert.Single(mls.GetLockedToolSecurityDomains()));
                Assert.False(sim.Data.AccessTo(SecurityDomain.Service));
                Assert.Equal(BlockingRuleType.ToolUnlock, sim.Data.CheckWriteRules("MAX_SPEED").BlockingRuleType);
                Assert.True(sim.Data.AccessTo(SecurityDomain.Dorvodor));

                mls.LockSecurityDomain(SecurityDomain.Vehicle);
                Assert.Equal(SecurityDomain.Vehicle, Assert.Single(updated));
            }
        }
    }
}
