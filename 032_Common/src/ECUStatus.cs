/*
 * Access a unit allows, from full functionality through read-only to none.
 */
namespace Common
{
    public enum ECUStatus
    {
        AllowFullFunctionality,

        AllowSecurityAllowReadOnly,

        BlockAll
    }
}
