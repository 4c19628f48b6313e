namespace CommServices.Attributes
{
    /// <summary>
    /// Parameter ids and id parts that the BMS data service reads by name (F186: the UDS active diagnostic session DID).
    /// </summary>
    public static class Pid
    {
        public const string ACTIVE_DIAGNOSTIC_SESSION_TYPE = "F186";
        public const string VIRTUAL_FAULT_PARAMETER_GROUP_NAME = "VIRTUAL_FAULT_PARAMETER";
    }

    /// <summary>
    /// Keys of the calibration details a data service reports.
    /// </summary>
    public static class CalibrationDetailsKey
    {
        public const string BOOT_STATE = "ECUState";
    }
}
