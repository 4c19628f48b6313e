/*
 * Orders message severities from INFORMATION (0) to ERROR (2).
 */
namespace SelviTia.Interfaces
{
    public enum Severity
    {
        INFORMATION,
        WARNING,
        ERROR
    }
}
