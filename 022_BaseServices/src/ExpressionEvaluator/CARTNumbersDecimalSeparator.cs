using System.Globalization;

namespace MetadataServices
{
    /// <summary>
    /// Decimal separator of the numbers in CART identifiers: the current culture's, with the
    /// period as the fallback.
    /// </summary>
    internal static class CARTNumbersDecimalSeparator
    {
        internal const char Period = '.';

        internal static string Get() => CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator;
    }
}
