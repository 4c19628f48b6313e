namespace Common
{
    /// <summary>
    /// Product identifiers compared as exact strings. Some values differ from the constant name,
    /// for example SolmezaSCM is "MSCM".
    /// </summary>
    public static class ProductConstants
    {
        #region PRODUCT
        public const string TELMERIO = "TELMERIO";
        public const string SolmezaSCM = "MSCM";
        public const string SolmezaPCM = "CYLADOR";
        public const string Norledor = "NORLEDOR";
        public const string Galrotec = "GALROTEC";
        public const string CANY2 = "CANY2";
        public const string ZENVAZA = "ZENVAZA";
        public const string BMS = "BMS";
        public const string GEN45 = "GEN45";
        public const string ELFA3 = "ELFA3";
        public const string ELFA3_V3_1 = "ELFA3_V3_1";
        public const string SYLEZA = "SYLEZA";
        public const string VCCU = "VCCU";
        #endregion
    }
}
