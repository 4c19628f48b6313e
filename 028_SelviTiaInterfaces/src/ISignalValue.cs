using System;
using System.Linq;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Represents a Signal's value.
    /// </summary>
    public interface ISignalValue
    {
        /// <summary>
        /// Contains the metadata about the signalvalue.
        /// </summary>
        ISignalInfo SignalInfo { get; }
        
        /// <summary>
        /// The value that you want to set or what was recently read from ECM.
        /// </summary>
        string Value { get; }

        /// <summary>
        /// Indicates whether or not the Number can be received from this Object.
        /// </summary>
        bool CanParseToDouble { get; }

        /// <summary>
        /// Returns a double output of the Value stored for this signal value.
        /// </summary>
        /// <returns></returns>
        double Parse();

        /// <summary>
        /// Indicates whether or not the Value stored with this signal value 
        /// can be procesed into a linear array.
        /// </summary>
        bool CanParseToArray { get; }

        /// <summary>
        /// Returns the value stored in this signal value as a linear array.
        /// </summary>
        /// <returns></returns>
        double[] ParseToArray();

        /// <summary>
        /// Indicates whether or not the was is a double[,] array that can be
        /// parsed from the signalvalue.
        /// </summary>
        bool CanParseToTable { get; }

        /// <summary>
        /// Returns the contents of this signal value as a 2d array.
        /// </summary>
        /// <returns></returns>
        double[,] ParseToTable();


        /// <summary>
        /// Create a serialized version of this ISignalValue object.
        /// </summary>
        /// <returns></returns>
        string ToXml();
    }
}
