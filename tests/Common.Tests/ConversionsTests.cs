using Common.Models;
using Xunit;

public class ConversionsTests
{
    // The CAN ids of a reflash package's configuration: with or without "0x"; other text, or none, is refused
    // (the flash step then stops with InvalidCANID).
    [Theory]
    [InlineData("0x7E0", true, 0x7E0u)]
    [InlineData("18DA00F1", true, 0x18DA00F1u)]
    [InlineData("7G0", false, 0u)]
    [InlineData(" ", false, 0u)]
    public void HexIdsParseWithOrWithoutPrefixAndRefuseOtherText(string text, bool parsed, uint value)
    {
        Assert.Equal((parsed, value), (Conversions.TryParseHexToUInt32(text, out uint id), id));
    }

    // The yes/no flags of a flash configuration (CRC check, flash driver): a word that is neither leaves the
    // flag as it was, so it must be refused, not read as false.
    [Theory]
    [InlineData(" Yes ", true, true)]
    [InlineData("n", true, false)]
    [InlineData("maybe", false, false)]
    [InlineData(null, false, false)]
    public void FlagsReadYesAndNoWordsAndRefuseOthers(string text, bool parsed, bool value)
    {
        Assert.Equal((parsed, value), (Conversions.TryParseToBoolean(text, out bool flag), flag));
    }

    // A running time shown in hours, minutes and seconds reads as a clock time: 3905 s is 01:05:05; shown in
    // seconds, 3600 s stays 3600.
    [Fact]
    public void TimeShownInHoursMinutesSecondsHasSeparatorsAndPadding()
    {
        Assert.Equal("01:05:05", Conversions.GetTimeDisplayValue("3905", "s", "hh:mm:ss"));
        Assert.Equal("3600", Conversions.GetTimeDisplayValue("3600", "s", "s"));
    }
}
