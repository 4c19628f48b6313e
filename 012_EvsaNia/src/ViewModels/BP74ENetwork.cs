/*
 * None is 0 and so the default; the three networks take the values 1 to 3.
 */
namespace EvsaNia.ViewModels
{
    public enum BP74ENetwork
    {
        None = 0,
        DL3 = 1,
        DL5 = 2,
        DL6 = 3
    }
}
