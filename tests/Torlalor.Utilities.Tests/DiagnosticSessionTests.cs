using Torlalor.Utilities;
using Torlalor.Utils;
using Xunit;

public class DiagnosticSessionTests
{
    static uint[] Key(uint[] seedSet, uint serialNumber)
    {
        DiagnosticSessionsManager.Init(seedSet);
        using (var session = new DiagnosticSession(serialNumber, 1, 2, 3, 4, new byte[6]))
            return session.GetSessionKey();
    }

    [Fact]
    public void SessionKey_AnswersSeedFromSeedSet()
    {
        var zeros = new uint[4];
        var key = Key(zeros, 0x12345678);

        Assert.Equal(4, key.Length);
        Assert.Equal(key, Key(zeros, 0x12345678));
        Assert.NotEqual(key, Key(zeros, 0x12345679));
        var changed = Key(new uint[] { 0, 0, 0, 1 }, 0x12345678);
        Assert.Equal(key[0], changed[0]);
        Assert.NotEqual(key[3], changed[3]);
    }
}
