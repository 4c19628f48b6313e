/*
 * Deployment stage; NotSet is zero, so an unassigned value reads NotSet.
 */
namespace Common
{
    public enum ReleaseEnvironment
    {
        NotSet = 0,
        Development,
        Staging,
        Production,
        RC, UAT, Test
    }
}
