/*
 * Wraps the raw text of an INI value and converts it on demand to a requested type. Get<T> checks
 * T against a fixed set of scalar types and, for List<T>, against the same element types, using
 * the invariant culture for the scalar numbers and for float and double elements. Any other type
 * throws NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Common.Parsers.INI.Models
{
    public class IniValue
    {
        private readonly string _raw;
        public IniValue(string raw)
        {
            _raw = raw;
        }

        public string Raw => _raw;

        public T Get<T>()
        {
            var type = typeof(T);

            if (type == typeof(string))
                return (T)(object)_raw;
            if (type == typeof(int))
                return (T)(object)int.Parse(_raw, CultureInfo.InvariantCulture);
            if (type == typeof(float))
                return (T)(object)float.Parse(_raw, CultureInfo.InvariantCulture);
            if (type == typeof(double))
                return (T)(object)double.Parse(_raw, CultureInfo.InvariantCulture);
            if (type == typeof(bool))
                return (T)(object)bool.Parse(_raw);

            // ===============================
            // LIST TYPES
            // ===============================
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var innerType = type.GetGenericArguments()[0];
                // Items are split on commas and trimmed, so "1, 2 ,3" gives "1", "2" and "3"; an
                // empty raw string gives one empty item.
                var parts = _raw.Split(',').Select(o => o.Trim()).ToList();

                if (innerType == typeof(string))
                    return (T)(object)parts;

                if (innerType == typeof(int))
                    return (T)(object)parts.Select(int.Parse).ToList();

                if (innerType == typeof(float))
                    return (T)(object)parts.Select(o => float.Parse(o, CultureInfo.InvariantCulture)).ToList();

                if (innerType == typeof(double))
                    return (T)(object)parts.Select(o => double.Parse(o, CultureInfo.InvariantCulture)).ToList();

                if (innerType == typeof(bool))
                    return (T)(object)parts.Select(bool.Parse).ToList();
            }

            throw new NotSupportedException($"Type {typeof(T)} not supported.");
        }

    }
}
