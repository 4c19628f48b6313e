/*
 * Holds the feature id that the container service matches to pick the overheat reset service.
 */
namespace CoolantHeaterServices.Models
{
    internal static class CoolentHeaterConstants
    {
        internal static class SFs
        {
            public const string Galveza_Heater_Overheat_Reset = "MODINEHEATEROVERHEATRESET";
        }
    }
}
