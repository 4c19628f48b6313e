namespace CommServices.Services.VCIs.RP1210c
{
    /// <summary>
    /// Members are written in a different order from their values, so NATIVE is 1 and the default
    /// value 0 is ZENVONIA_DPDU.
    /// </summary>
    public enum MediatorType
    {
        NATIVE = 1,
        ZENVONIA_DPDU = 0,
        KPIT_DPDU = ZENVONIA_DPDU,
        Default = NATIVE,
    }
}
