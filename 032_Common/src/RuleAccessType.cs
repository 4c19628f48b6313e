/*
 * Rule access kinds; the aliases SERVICE and Service both equal Write (1).
 */
namespace Common
{
    public enum RuleAccessType
    {
        Read,

        Write,

        Runtime,
        All, ALWAYS, AUTHORIZED_ONLY,
        READ = Read, SERVICE = Write, Service = Write

    }
}
