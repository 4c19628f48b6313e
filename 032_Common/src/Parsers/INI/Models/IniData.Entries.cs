/*
 * Adds to IniData a settable dictionary that maps string keys to string values.
 */
using System.Collections.Generic;

namespace Common.Parsers.INI.Models
{
    public partial class IniData
    {
        public Dictionary<string, string> Entries { get; set; }
    }
}
