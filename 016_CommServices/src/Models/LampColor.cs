/*
 * Lamp colors coded 0 to 3, with MIL as the default zero value.
 */
namespace CommServices.Models
{
    public enum LampColor
    {
        MIL = 0,
        Red = 1,
        Amber = 2,
        Reserved = 3
    }
}
