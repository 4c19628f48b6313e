/*
 * Result of checking a rule: pass, blocked access, or a limit exceeded.
 */
namespace Common
{
    public enum RuleStatus
    {
        Pass,
        ReadBlocked,
        WriteBlocked,
        TISBlocked,
        UpperLimitExceeded,
        LowerLimitExceeded
    }
}
