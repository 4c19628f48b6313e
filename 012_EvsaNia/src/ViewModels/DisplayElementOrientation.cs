/*
 * Two orientations; Horizontal is 0 and so the default value.
 */
namespace EvsaNia.ViewModels
{
    public enum DisplayElementOrientation
    {
        Horizontal = 0,
        Vertical = 1
    }
}
