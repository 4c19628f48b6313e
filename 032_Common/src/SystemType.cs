namespace Common
{
    /// <summary>
    /// A string value can differ from the constant's name. SYLEZA is "BP74E", and AI and CCU1 map
    /// to longer words.
    /// </summary>
    public static class SystemType
    {
        public const string UNKNOWN = "UNKNOWN";
        public const string TELMERIO = "TELMERIO";
        public const string CYLADOR = "CYLADOR";
        public const string MSCM = "MSCM";
        public const string MSCMFLASHING = "MSCMFLASHING";
        public const string GTIS5FLASHING = "GTIS5FLASHING";
        public const string GTIS5 = "GTIS5";
        public const string ZENVAZA = "ZENVAZA";
        public const string NORLEDOR = "NORLEDOR";
        public const string GALROTEC = "GALROTEC";
        public const string BMS = "BMS";
        public const string GEN45 = "GEN45";
        /// <summary>
        /// Here the value differs from ProductConstants.SYLEZA, so the two cannot be compared as
        /// if they matched.
        /// </summary>
        public const string SYLEZA = "BP74E";
        public const string ELFA3 = "ELFA3";
        public const string ELFA3_1_SUB_SYSTEM_1 = "ELFA3_1_SUB_SYSTEM_1";
        public const string ELFA3_V3_1 = "ELFA3_V3_1";
        public const string CANY2 = "CANY2";
        public const string VCCU = "VCCU";

        public const string LORNETIA = "LORNETIA";
        public const string FUSION = "FUSION";
        public const string AI = "ACCESSORY_INVERTOR";
        public const string CCU1 = "CHARGE_CONTROL_UNIT_1";

        public const string COOLANTHEATER = "COOLANTHEATER";
        public const string COOLANTHEATER_SUB_SYSTEM = "COOLANTHEATER_SUB_SYSTEM";
        public const string NEXUS = "NEXUS";
    }
}
