/*
 * Converts values between units of a unit family. ConvertToCurrent and ConvertToBase report
 * success as a bool and return the converted value through an out parameter, and one overload also
 * returns the resulting unit.
 */
namespace BaseServices.Services
{
    public interface IUOMService
    {
        bool ConvertToCurrent(object fromValue, string fromUnit, string unitFamily, out object toValue);
        bool ConvertToCurrent(object fromValue, string fromUnit, string associatedUnitFamily, out string toUnit, out object toValue);
        bool ConvertToBase(object fromValue, string toUnit, string unitFamily, out object toValue);
        string GetCurrentUnit(string fromUnit, string associatedUnitFamily = null);
    }
}
