/*
 * No member has the value 2, so casting 2 gives an unnamed value.
 */
namespace EvsaNia.Common
{
    public enum LockStatus
    {
        Lock = 0,
        UnLock = 1,
        PasswordNotSet = 3,
        Pending = 4
    }
}
