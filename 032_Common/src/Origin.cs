/*
 * Where an item came from: auto scan, manual selection or the unit itself.
 */
namespace Common
{
    public enum Origin
    {
        Unknwon,
        AutoScan,
        ManualSelection,
        Ecu
    }
}
