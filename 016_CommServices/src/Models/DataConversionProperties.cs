/*
 * Settings for one bit-field conversion: StartBit, BitLength and ByteOrder locate the field, with
 * DataType, Scalar, Offset and Mask alongside; the class holds no logic.
 */
using Common;
using System;

namespace CommServices.Models
{
    public class DataConversionProperties
    {
        public double Scalar { get; set; }
        public double Offset { get; set; }
        public Int64 Mask { get; set; }
        public int StartBit { get; set; }
        public int BitLength { get; set; }
        public ValueDataType DataType { get; set; }
        public ByteOrder ByteOrder { get; set; }
    }
}
