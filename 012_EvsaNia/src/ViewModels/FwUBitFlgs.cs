/*
 * Members run from 0 to 27 in an unbroken sequence rather than as powers of two, so each value is
 * a single index and members cannot be OR-combined into one set.
 */
namespace EvsaNia.ViewModels
{
    public enum FwUBitFlgs
    {
        //UBIT_FLGS
        BOOT = 0,
        PMU1 = 1,
        PMU2 = 2,
        PMU3 = 3,
        PMU4 = 4,
        PMU5 = 5,
        PMU6 = 6,
        PMU7 = 7,
        BLOB = 8,
        PDE = 9,
        BMU01 = 10,
        BMU02 = 11,
        BMU03 = 12,
        BMU04 = 13,
        BMU05 = 14,
        BMU06 = 15,
        BMU07 = 16,
        BMU08 = 17,
        BMU09 = 18,
        BMU10 = 19,
        BMU11 = 20,
        BMU12 = 21,
        BMU13 = 22,
        BMU14 = 23,
        BMU15 = 24,
        XMC1404 = 25,
        XMC4400 = 26,
        CAL = 27
    }
}
