/*
 * Turns a parameter's properties into the settings used to pull its value out of raw data. Ids
 * that begin with "StrVAL" carry their own bit length and start bit in the id. Those two numbers
 * are read from the id, and every other field is copied from the properties. Any other id goes to
 * the base helper unchanged.
 */
using System;
using System.Text.RegularExpressions;
using Applications.Core.DataModel;
using CommServices.Helper;
using CommServices.Models;
using Common;
using MetadataServices.Models;
using System.CodeDom.Compiler;
using System.CodeDom;

namespace BraviMex.Helper
{
    internal class BP74EParameterValueHelper : ParameterValueHelper
    {
        protected override DataConversionProperties GetDataConversionProperties(ParameterProperties properties)
        {
            if (properties.Id.StartsWith("StrVAL"))
            {
                // For example, the id "StrVAL16_B8" gives length 16 and start 8. Both groups must
                // hold digits, or the int.Parse calls below have nothing to read.
                Match match = Regex.Match(properties.Id, @"StrVAL(?<length>[0-9]*)_B(?<start>[0-9]*)");
                int length = int.Parse(match.Groups["length"].ToString());
                int start = int.Parse(match.Groups["start"].ToString());
                // Byte order is always big-endian for these ids, whatever the properties say.
                return new DataConversionProperties()
                {
                    BitLength = length,
                    ByteOrder = ByteOrder.BigEndian,
                    DataType = properties.DataType,
                    Mask = properties.Mask,
                    Offset = properties.Offset,
                    Scalar = properties.ScalarMultiplier,
                    StartBit = start,
                };
            }
            return base.GetDataConversionProperties(properties);
        }
        public BP74EParameterValueHelper() { }
    }
}
