/*
 * Two explicit values; LV, at 0, is the default.
 */
namespace EvsaNia.Models
{
    public enum UserControlType
    {
        LV = 0,
        TBL = 1
    }
}
