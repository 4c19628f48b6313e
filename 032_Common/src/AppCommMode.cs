/*
 * Selects how the application communicates: locally, remotely or by simulation.
 */
namespace Common
{
    public enum AppCommMode
    {
        Local,

        Remote,

        Simulation
    }
}
