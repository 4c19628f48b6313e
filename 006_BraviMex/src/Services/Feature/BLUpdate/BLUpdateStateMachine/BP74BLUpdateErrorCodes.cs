/*
 * Result codes for a bootloader update. NOERROR is first, so the default value means no error.
 */
using BraviMex.Models;
namespace BraviMex.Services.Feature.BLUpdate.BLUpdateStateMachine
{
    public enum BP74BLUpdateErrorCodes
    {
        NOERROR,
        UNKNOWN,
        BUILDING_STATES_FAILED,
        FAILED_TO_REBOOT
    }

}
