/*
 * CAN baud rates in ascending order, each with Description text. Auto is 0, so
 * default(ECUCANBaudRate) means Auto.
 */
using EvsaNia.Converters;
using System.ComponentModel;

namespace EvsaNia.Common
{
    [TypeConverter(typeof(EnumDescriptionTypeConverter))]
    public enum ECUCANBaudRate
    {
        [Description("Auto")]
        Auto = 0,

        [Description("125k")]
        Baud_125k = 1,

        [Description("250k")]
        Baud_250k = 2,

        [Description("500k")]
        Baud_500k = 3,

        [Description("1M")]
        Baud_1M = 4,
    }
}
