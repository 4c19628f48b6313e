/*
 * Lamp states numbered in order from OFF (0) to N_A (5).
 */
namespace EllaVex.J1939.Lib
{
    public enum LampStatus : int
    { 
        OFF = 0,
        ON,
        SLOW_FLASH,
        FAST_FLASH, UNKNOWN,
        N_A,
      };
}
