/*
 * Graph display settings; AxisMode and NumberOfDataPoints have no member at 0, which is their
 * default value.
 */
namespace EvsaNia.ViewModels
{
    public enum AxisMode
    {
        STANDARD = 500,
        AUTOMATIC = -1,
    }

    public enum GraphMode
    {
        STANDARD = 0,
        INFINITY = 1,
    }

    public enum NumberOfDataPoints
    {
        LOW = 50,
        MEDIUM = 100,
        HIGH = 200
    }
}
