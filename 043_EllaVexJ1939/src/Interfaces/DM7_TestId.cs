/*
 * Names the byte test identifiers that the typed SendDM7 overload accepts.
 */
namespace EllaVex.J1939.Interfaces
{
    public enum DM7_TestId : byte
    {
        GetAllScaledResults = 247,
        CommandManufacturerTest = 248,
        CommandStandardTest = 249,
        ReturnLastMeasuredScaleDresults = 250
    }
}
