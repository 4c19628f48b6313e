using System;
using System.Linq;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// This interface defines the methods needed to convert value object between
    /// a string and byte[] representation.
    /// </summary>
    public interface IValueConverter
    {

        /// <summary>
        /// Convert the value to bytes we can send to the ECM.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        byte[] Convert(double[] value);

        /// <summary>
        /// Convert the bytes read from the ECM into string values that can
        /// be displayed.
        /// </summary>
        /// <param name="rawValue">Bytes received from ECM</param>
        /// <param name="ungained">When true, the resulting string value will 
        /// have gains/offsets applied.</param>
        /// <returns></returns>

        double[] Convert(byte[] rawValue, bool ungained = false);

        /// <summary>
        /// This method does a string to byte[] conversion.  This is used when
        /// setting a string signal.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        byte[] ConvertString(string[] value);

        /// <summary>
        /// This method does a byte[] to string conversion.  This is used when
        /// getting a string value.
        /// </summary>
        /// <param name="rawValue"></param>
        /// <param name="ungained"></param>
        /// <returns></returns>
        string[] ConvertString(byte[] rawValue, bool ungained = false);

    }
}
