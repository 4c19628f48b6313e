/*
 * Holds a string-to-string metadata map supplied through SetMetadata and exposes it by key or as a
 * whole, under a fixed type Guid; SetMetadata must run first, since both getters read the field
 * directly.
 */
using BaseServices.Services;
using System;
using System.Collections.Generic;

namespace EltaNia.Services.ECUCalibration
{
    public class XCalibrationMetadata : ICalibrationMetadata
    {
        Dictionary<string, string> _calibrationMetadata;

        public XCalibrationMetadata()
        {
        }

        public void SetMetadata(Dictionary<string, string> calibrationMetadata)
        {
            _calibrationMetadata = calibrationMetadata;
        }

        public Guid Type => new Guid("{5DC624B4-04D2-4FE4-9B3E-A38948FEC5F2}");

        public string GetMetadata(string key)
        {
            // A missing key yields null instead of an exception.
            if (!_calibrationMetadata.TryGetValue(key, out string value))
            {
                return null;
            }
            return value;
        }

        public Dictionary<string, string> GetMetadata()
        {
            return _calibrationMetadata;
        }
    }
}
