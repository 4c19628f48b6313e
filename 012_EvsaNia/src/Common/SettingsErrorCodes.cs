/*
 * Error codes for settings work: fetching version, license and terms information, changing modes,
 * units and language, and updating adapter settings, each with its own explicit value.
 */
namespace EvsaNia.Common
{
    public enum SettingsErrorCodes
    {
        //Settings Error codes
        Error_Fetching_Version_Info = 0x0D01A001,
        Error_Fetching_License_Info = 0x0D01A101,
        Error_Releasing_Application_License = 0x0D01A102,
        Error_Fetching_Terms_and_Conditions = 0x0D01A103,
        Error_Setting_Simulator_Mode = 0x0D01A201,
        Error_Seting_WorkOrder_Mode = 0x0D01A202,
        Error_Changing_Unit = 0x0D01A203,
        Error_Changing_Language = 0x0D01A204,
        Error_Updating_Adapter_Settings = 0x0D01A301,
        Error_Updating_Default_Adapter_Settings = 0x0D01A302,
    }
}
