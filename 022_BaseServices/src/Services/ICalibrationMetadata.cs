/*
 * Holds calibration metadata keyed by string, readable one key at a time or all at once, and
 * tagged with a Guid type.
 */
using System;
using System.Collections.Generic;

namespace BaseServices.Services
{
    public interface ICalibrationMetadata
    {
        Guid Type { get; }

        string GetMetadata(string key);

        Dictionary<string, string>GetMetadata();
    }
}
