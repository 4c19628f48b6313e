using System;
using System.Collections.Generic;

namespace SelviTia.Interfaces
{
    /// <summary>
    /// Metadata for one signal as the module describes it; RowLen and ColLen give the array shape
    /// used by the array get and set calls.
    /// </summary>
    public interface ISignalInfo
    {
        string Name { get; }
        double Min { get; }
        double Max { get; }

        string Units { get; }

        string Help { get; }

        /// <summary>
        /// For 2D signals only.
        /// </summary>
        string RowPrelookup { get; }

        /// <summary>
        /// For 2D signals....
        /// </summary>
        string ColPrelookup { get; }


        string Output { get; }
        int RowLen { get; }
        int ColLen { get; }
        /// <summary>
        /// These are compared against the accessLevel given to Connect.
        /// </summary>
        int ReadAccessLevel { get; }
        int WriteAccessLevel { get; }

        /// <summary>
        /// Number of bytes required to represent this signal.
        /// </summary>
        int ByteLength { get; }

        SignalType Type { get; }
        E_CLASS Class { get; }
        E_DATA_TYPE DataType { get; }
        ConverterType ConverterType { get; }

        /// <summary>
        /// ColumnHeader[0] = ColPrelookupHeader
        /// ColumnHeader[1] = ColName
        /// ColumnHeader[2] = ColUnits
        /// </summary>
        string[] ColumnHeaders { get; }

        /// <summary>
        /// RowHeader[0] = RowPrelookupHeader
        /// RowHeader[1] = RowName
        /// RowHeader[2] = RowUnits
        /// </summary>
        string[] RowHeaders { get; }

        /// <summary>
        /// Convert the contents of this class to a serialized form.
        /// </summary>
        /// <returns></returns>
        string ToXml();

        string Group { get; }
        /// <summary>
        /// Exp, Gain and Offset are the scaling used when a value is shown with gains applied.
        /// </summary>
        double Exp { get; }
        double Gain { get; }
        double Offset { get; }
        string Format { get; }
        /// <summary>
        /// Used only when IsEnum is set; the keys are raw values and each maps to display strings.
        /// </summary>
        Dictionary<int,string[]> Enums { get;  }
        bool IsEnum { get; }

    }
}
