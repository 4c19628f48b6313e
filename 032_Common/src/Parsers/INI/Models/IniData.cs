/*
 * Stores parsed INI values as a map from section name to a map from key to IniValue; Add fills it
 * and Get reads it. When the object carries an error status, Get returns null for every lookup, so
 * a failed parse behaves as an object with no data.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using Common.Parsers.INI.Models;

namespace Common.Parsers.INI.Models
{
    public partial class IniData
    {
        private readonly Dictionary<string, Dictionary<string, IniValue>> data;

        public IniData(IniParserErrors dataStatus = IniParserErrors.NoError)
        {
            data = new Dictionary<string, Dictionary<string, IniValue>>();
            Status = dataStatus;
        }

        public IniParserErrors Status { get; private set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(string section, string key, string value)
        {
            if (data.ContainsKey(section) == false)
            {
                data[section] = new Dictionary<string, IniValue>();
            }

            // A key repeated within one section replaces the earlier value, so "a=1" followed by
            // "a=2" leaves "2".
            data[section][key] = new IniValue(value);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IniValue Get(string section, string key)
        {
            if (Status != IniParserErrors.NoError)
                return null;

            // A missing section or key also yields null, so callers cannot tell it apart from an
            // error status.
            if (data.ContainsKey(section) == true && data[section].ContainsKey(key) == true)
            {
                return data[section][key];
            }
            return null;
        }

        /// <summary>
        /// The inner dictionaries are exposed directly, so callers can change a section's entries
        /// through this property.
        /// </summary>
        public IReadOnlyDictionary<string, Dictionary<string, IniValue>> Sections => data;
    }
}
